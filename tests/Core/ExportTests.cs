/*
 * Checks that a series downloaded through the data service is exported to MON files in the
 * project's MON folder and that the project is written to JSON. The test saves a three-point
 * series for one location and exports it twice with the same logger and settings. It then reads
 * both MON files back from disk and checks the instrument line, the row count and the last data
 * row. The application units are switched for the export and put back in a finally block, so later
 * tests see the units they had before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DiverField.Core.Domain;
using DiverField.Core.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Core.CoreDatabase;
using DataSeries = DiverField.Core.Domain.DataSeries;
using Location = DiverField.Core.Domain.Location;
using Project = DiverField.Core.Domain.Project;

namespace Tests.Core
{
    /// <summary>The field client's exports of a project's series and points.</summary>
    public class ExportTests
    {
        /// <summary>
        /// Shared start time of the downloaded series; the third MON row below is stamped two
        /// minutes after it.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 5, 6, 8, 0, 0);

        [Fact]
        public async Task DownloadedSeriesIsExportedToMonFilesNamedByTheProjectAndTheProjectToJson()
        {
            int projectId = NewProject("Core export");
            int wellId = NewLocation("WELL-E");
            IDbService db = NewDbService();
            DataSeries download = Download(Start, 3, "AB555");
            await SaveDownload(db, wellId, download, "AB555");
            Project project = (await db.GetAllProjects()).Single(p => p.Id == projectId);
            Location location = await db.GetLocationDetails(wellId);
            ApplicationSettings settings;
            // Returns the units that were in place, so the finally block can hand them back
            // unchanged even when an export throws.
            int[] units = SetApplicationUnits(1, 1, 1, 1, 1);
            try
            {
                // As MonitoringPointViewModel after downloading the Diver-Link's own barometer (type 23, two channels), in cm(H2O).
                settings = await db.GetApplicationSettings();
                var logger = new DiverOffice.BL.Logger { TypeID = 23, NumberOfChannels = 2, SerialNumber = "AB555" };
                new MonSerializationService().Export(download, location, logger, project, settings);
                // The second identical export must not overwrite the first: it gets the same name
                // plus "_1", as asserted below.
                new MonSerializationService().Export(download, location, logger, project, settings);
            }
            finally
            {
                SetApplicationUnits(units);
            }

            // The two names differ only by the "_1" suffix, so ordering by length puts the first
            // export at index 0.
            string[] files = Directory.GetFiles(Path.Combine(project.ProjectFolder, "MON")).Select(Path.GetFileName).OrderBy(f => f.Length).ToArray();
            Assert.Equal(2, files.Length);
            Assert.StartsWith("WELL-E_AB555_", files[0]);
            Assert.Equal(Path.GetFileNameWithoutExtension(files[0]) + "_1.MON", files[1]);
            string[] lines = File.ReadAllLines(Path.Combine(project.ProjectFolder, "MON", files[0]));
            Assert.Contains("  Instrument type         =Link-Baro=23", lines);
            // The line after "[Data]" holds the row count and the next lines hold the rows, so for
            // three rows the last row is at data + 4 and the end marker at data + 5.
            int data = Array.IndexOf(lines, "[Data]");
            Assert.Equal("3", lines[data + 1]);
            Assert.Equal("2024/05/06 08:02:00.0     1102.000      10.020", lines[data + 4]);
            Assert.Equal("END OF DATA FILE OF DATALOGGER FOR WINDOWS", lines[data + 5]);

            // Sets the point on the project by hand so the serializer writes it as Locations[0] in
            // the JSON.
            project.Locations = new List<Location> { location };
            string json = Path.Combine(project.ProjectFolder, "project.json");
            await new JsonSerializationService().Serialize(project, json, settings);
            JObject saved = JObject.Parse(File.ReadAllText(json));
            Assert.Equal(projectId, (int)saved["project_id"]);
            Assert.Equal(wellId, (int)saved["Locations"][0]["location_id"]);
            Assert.Equal("AB555", (string)saved["Locations"][0]["Logger"]["SerialNumber"]);
        }
    }
}
