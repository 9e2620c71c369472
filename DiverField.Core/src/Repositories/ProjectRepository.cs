/*
 * Adds project-specific queries to the generic repository. GetAll loads every project and flags
 * the one whose Id equals Application.LastProjectId. SetFieldWorkIsDone marks the latest manual
 * measurement and latest data series of each location as done and saves them in one transaction.
 */
using DiverField.Core.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DiverField.Core.Repositories
{
    public class ProjectRepository : Repository<Project, int>, IProjectRepository
    {
        public override async Task<IList<Project>> GetAll()
        {
            var projects = await this.ConnectionAsync.Table<Project>().ToListAsync();
            // This expects at least one Application row and uses only the first one.
            var application = await this.ConnectionAsync.Table<Application>().FirstAsync();

            foreach (var project in projects)
            {
                if (application.LastProjectId.HasValue)
                {
                    // At most one project is flagged, because project ids are primary keys and
                    // only the one equal to LastProjectId matches.
                    if (project.Id.Equals(application.LastProjectId))
                    {
                        project.IsSelectedProject = true;
                    }
                }
            }

            return projects;
        }

        public async Task SetFieldWorkIsDone(Project project)
        {
            var location = project.Locations;
            // Locations without a latest measurement or series are dropped by the null filters, so
            // they are skipped rather than failing.
            var manualMeasurements = location.Select(l => l.LastManualMeasurement).Where(l => l != null).ToList();
            var lastDataSeries = location.Select(l => l.LastDataSeries).Where(l => l != null).ToList();

            foreach (var ms in manualMeasurements)
            {
                // The flags are set on the in-memory objects before the transaction, so they stay
                // true even if the save below fails.
                ms.FieldWorkIsDone = true;
            }

            foreach (var mr in lastDataSeries)
            {
                mr.FieldWorkIsDone = true;
            }

            await ConnectionAsync.RunInTransactionAsync(connection =>
            {
                // The busy timeout comes from the DatabaseSaveTimeoutInSeconds app setting, and
                // int.Parse throws if that setting is missing or not a number.
                connection.BusyTimeout = System.TimeSpan.FromSeconds(int.Parse(System.Configuration.ConfigurationManager.AppSettings["DatabaseSaveTimeoutInSeconds"]));
                connection.UpdateAll(manualMeasurements);
                connection.UpdateAll(lastDataSeries);
            });
        }
    }
}
