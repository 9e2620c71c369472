/*
 * Supplies the WPF client tests with a database service and fixtures. Db exposes the data layer's
 * IDataDB, and NewDbService builds the client's DbService from its four repositories. NewProject
 * and NewLocation write rows through Db, and NewContext builds an ApplicationContext with the
 * given project as current. NewDbService touches DataDBController before building the service, so
 * it must run before the client reads the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DiverField.Core.Domain;
using DiverField.Core.Repositories;
using DiverField.Core.Services;
using DiverField.WpfClient;
using DiverOffice.DB;

namespace Tests.Wpf
{
    /// <summary>The client's database service as AppBootstrapper joins it, over the test database (tests/App.config).</summary>
    internal static class Client
    {
        public static IDataDB Db
        {
            get { return DataDBController.GetInstance().IDataDB; }
        }

        public static IDbService NewDbService()
        {
            // The data layer creates the database file on first use; DiverField.Core opens it only if it exists.
            DataDBController.GetInstance();
            return new DbService(new ApplicationRepository(), new DataSeriesRepository(), new LocationRepository(), new ProjectRepository());
        }

        public static int NewProject(string name)
        {
            // The project folder is a temp path named after the project; the other arguments are
            // fixed.
            Db.SaveNewProject(out int projectId, name, System.IO.Path.Combine(System.IO.Path.GetTempPath(), name), 0, 1, 2,
                false, false, true, true, false, false, new List<string>(), 5100, 0, "Auto");
            return projectId;
        }

        public static int NewLocation(int projectId, string name, int? sequenceNumber = null)
        {
            Db.AddLocation(out int locationId, projectId, name, false, null, null, null, null, null);
            // The sequence number, which may be null, is written in a second call once the new
            // location id is known.
            Db.UpdateDiverFieldSequenceNumber(sequenceNumber, locationId);
            return locationId;
        }

        public static async Task<ApplicationContext> NewContext(IDbService dbService, int projectId)
        {
            var projects = await dbService.GetAllProjects();
            return new ApplicationContext
            {
                Settings = await dbService.GetApplicationSettings(),
                Projects = projects.ToArray(),
                CurrentProject = projects.Single(p => p.Id == projectId)
            };
        }
    }
}
