using System.Linq;
using System.Threading.Tasks;
using DiverField.Core.Services;
using DiverField.WpfClient.Services;
using DiverField.WpfClient.ViewModels;
using Xunit;

namespace Tests.Wpf
{
    public class MainViewModelTests
    {
        // MainViewModel.LoadLocations also keeps the chosen filter in WPF's Application resources, which Mono lacks:
        // the points are loaded here the way LoadLocations loads them, then searched as on the main screen.
        [Fact]
        public async Task SearchShowsTheProjectsPointsThatHoldTheTextBySequenceNumberingTheRest()
        {
            var dbService = Client.NewDbService();
            int projectId = Client.NewProject("Search points");
            Client.NewLocation(projectId, "Well B", 2);
            Client.NewLocation(projectId, "Pond", 1);
            Client.NewLocation(projectId, "Well A", 1);
            Client.NewLocation(projectId, "Well C");
            // A point added after its Diver was reprogrammed under another name stays off the main screen, also in a search.
            int hidden = Client.NewLocation(projectId, "Well D");
            Tests.DB.TestDatabase.Scalar("UPDATE Locations SET field_action_diver_status='LocationAddedAfterDiverReprogrammed' WHERE location_id=" + hidden);
            var context = await Client.NewContext(dbService, projectId);
            // The shell (IShell) and the window manager only serve screens and dialogs, which need WPF.
            var main = new MainViewModel(context, dbService, null, new XmlSerializationService(),
                new ProjectTimeProvider(context), null);

            main.Locations = (await dbService.GetAllLocationsByProjectId(projectId))
                .Select(l => LocationViewModel.FromLocation(l, context, null)).ToList();
            main.Search = "Well";

            Assert.Equal(new[] { "Well A", "Well B", "Well C" }, main.FilteredLocations.Select(l => l.Name));
            Assert.Equal("[3]\u2002Well C", main.FilteredLocations.Last().NameWithSequence);
            Assert.Equal(main.FilteredLocations, main.Tiles.Select(t => t.Location));
        }
    }
}
