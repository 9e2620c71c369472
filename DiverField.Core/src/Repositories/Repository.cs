/*
 * Generic async create, read, update and delete over one SQLite database file whose location comes
 * from app settings. The constructor expands %NAME% tokens in the folder path and creates the
 * folder if needed. It opens a connection only when the database file already exists. Without the
 * file, ConnectionAsync stays null until something sets it, and the methods below need it.
 */
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using SQLite.Net.Async;
using System;

namespace DiverField.Core.Repositories
{
    public class Repository<T, TId> : IRepository<T, TId> where T : Entity<TId>
    {
        public Repository()
        {
            var directoryPath = System.Configuration.ConfigurationManager.AppSettings["SQLite_DatabaseFolder"].DatabaseFolderPath().Trim();
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            var dbname = System.Configuration.ConfigurationManager.AppSettings["SQLite_DatabaseName"];
            // The file name is the configured name plus ".db". For example, folder "%AppData%\X"
            // and name "field" give the AppData path followed by "\X\field.db".
            var dbPath = Path.Combine(directoryPath, dbname + ".db");

            if (!File.Exists(dbPath))
            {
                // Returning here leaves ConnectionAsync null, because the database is never
                // created by this class.
                return;
            }

            this.ConnectionAsync = new SQLiteAsyncConnection(() => new SQLite.Net.SQLiteConnectionWithLock(new SQLite.Net.Platform.Generic.SQLitePlatformGeneric(), new SQLite.Net.SQLiteConnectionString(dbPath, false)));
        }

        public SQLiteAsyncConnection ConnectionAsync { get; set; }

        public async Task<T> Get(TId id)
        {
            return await this.ConnectionAsync.GetAsync<T>(id);
        }

        public virtual async Task<IList<T>> GetAll()
        {
            return await this.ConnectionAsync.Table<T>().ToListAsync();
        }

        public async Task Add(T entity)
        {
            if (entity != null)
            {
                // The insert runs inside a transaction. A null entity is ignored silently, as in
                // Update and Remove.
                await this.ConnectionAsync.RunInTransactionAsync(connection =>
                {
                    connection.Insert(entity);
                });
            }
        }

        public async Task Update(T entity)
        {
            if (entity != null)
            {
                // InsertOrReplace inserts the entity when no row has its key, so Update also adds
                // rows.
                await this.ConnectionAsync.InsertOrReplaceAsync(entity);
            }
        }

        public async Task Remove(T entity)
        {
            if (entity != null)
            {
                // The delete finds the row by the entity's primary key.
                await this.ConnectionAsync.DeleteAsync(entity);
            }
        }
    }
}
