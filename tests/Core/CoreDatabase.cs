using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DiverField.Core.Domain;
using DiverField.Core.Repositories;
using DiverField.Core.Services;
using DiverOffice.BL;
using DiverOffice.DB;
using DataSeries = DiverField.Core.Domain.DataSeries;
using Location = DiverField.Core.Domain.Location;
using LocationLoggerSettings = DiverField.Core.Domain.LocationLoggerSettings;
using Logger = DiverField.Core.Domain.Logger;
using Parameter = DiverField.Core.Domain.Parameter;
using ParameterType = DiverOffice.BL.ParameterType;

namespace Tests.Core
{
    /// <summary>
    /// DiverField.Core's data service as the client joins it, on the DRARETOR.db the data layer makes (tests/App.config),
    /// with projects and monitoring points made through the business logic.
    /// </summary>
    internal static class CoreDatabase
    {
        public static IDbService NewDbService()
        {
            // The repositories open the file only if it is there: the data layer makes it first.
            Xunit.Assert.NotNull(DataDBController.GetInstance().IDataDB);
            return new DbService(new ApplicationRepository(), new DataSeriesRepository(), new LocationRepository(), new ProjectRepository());
        }

        public static string Scalar(string sql)
        {
            return Convert.ToString(Tests.DB.TestDatabase.Scalar(sql));
        }

        /// <summary>A project made through the business logic (it becomes the last used one), with a scratch folder.</summary>
        public static int NewProject(string name, MergeTimeSeries mergeTimeSeries = MergeTimeSeries.Manual)
        {
            // Other tests may have made the database anew: the controllers read it afresh.
            ProjectController.DisposeInstanceIfExists();
            LocationController.DisposeInstanceIfExists();
            ProjectController projects = ProjectController.Instance;
            projects.CreateProject(name + " " + Guid.NewGuid().ToString("N").Substring(0, 6));
            projects.TempProject.ProjectFolder = Path.Combine(Path.GetTempPath(), "core-tests", projects.TempProject.ProjectName);
            projects.TempProject.MergeTimeSeriesOption = mergeTimeSeries;
            projects.TempProject.FileNameFormatID1 = 0;
            projects.TempProject.FileNameFormatID2 = 2;
            projects.TempProject.FileNameFormatID3 = 3;
            Xunit.Assert.True(projects.Save());
            LocationController.GetInstance().LoadLocationList(projects.GetCurrentProjectID());
            return projects.GetCurrentProjectID();
        }

        /// <summary>
        /// Chooses the application units through the business logic (unit ids of length, pressure, temperature, conductivity,
        /// altitude) and gives back the ones it replaced: the exports and settings follow them, and other tests change them too.
        /// </summary>
        public static int[] SetApplicationUnits(params int[] unitIds)
        {
            ApplicationUnitController.DisposeInstanceIfExists();
            ApplicationUnitController units = ApplicationUnitController.GetInstance();
            ApplicationUnitSelections current = units.CurrentApplicationUnits;
            int[] replaced = { current.LengthUnit.UnitID, current.DiverPressureUnit.UnitID, current.TemperatureUnit.UnitID,
                               current.ConductivityUnit.UnitID, current.AltitudeUnit.UnitID };
            units.SaveApplicationUnits(unitIds[0], unitIds[1], unitIds[2], unitIds[3], unitIds[4]);
            return replaced;
        }

        /// <summary>A monitoring point of the current project, made through the business logic.</summary>
        public static int NewLocation(string name)
        {
            return LocationController.GetInstance().AddNewLocation(new DiverOffice.BL.Location(name, false)).ID;
        }

        /// <summary>What the client's LocationSaver sets on a point loaded in full before it saves field work.</summary>
        public static Location WithFieldWork(Location location, double manualMeasurement, DateTime time, string serial)
        {
            var measurement = location.LastManualMeasurement;
            measurement.LengthUnitId = location.LengthUnitId;
            measurement.MeasurementValue = manualMeasurement;
            measurement.DateTime = time;
            measurement.Approved = false;
            measurement.FieldWorkIsDone = false;
            measurement.RealTimeTime.ProjectTime = time;
            measurement.RealTimeTime.Serialnumber = serial;
            measurement.RealTimeTime.IsProcessed = true;
            measurement.NewRealTimeDataPoints = new List<RealTimeDataPoint>
            {
                new RealTimeDataPoint { ManualMeasurementId = measurement.Id, ParameterTime = time, ParameterValue = 1500f, Serialnumber = serial, ParameterTypeId = (int)ParameterType.Pressure, ParameterUnit = "cmH2O" },
                new RealTimeDataPoint { ManualMeasurementId = measurement.Id, ParameterTime = time, ParameterValue = 1000f, Serialnumber = serial, ParameterTypeId = (int)ParameterType.BarometricPressure, ParameterUnit = "cmH2O" }
            };
            location.LocationLoggerSettings = location.LocationLoggerSettings ?? new LocationLoggerSettings();
            location.LocationLoggerSettings.LoggerId = 21;
            location.LocationLoggerSettings.Status = LoggerStatus.Started.ToString();
            location.LocationLoggerSettings.FirmwareVersion = "1.05";
            location.LocationLoggerSettings.Altitude = 0;
            location.LocationLoggerSettings.AltitudeUnit = "m";
            location.LocationLoggerSettings.PressureRangeValue = 1000;
            location.LocationLoggerSettings.PressureRangeUnit = "cmH2O";
            location.LocationLoggerSettings.SampleMode = "T";
            location.LocationLoggerSettings.SampleRate = "M01";
            location.LocationLoggerSettings.DateTimeLastUpdate = time;
            location.LocationLoggerSettings.DateTimeLastDataDownload = new DateTime(1904, 1, 1);
            location.Logger = new Logger { LoggerTypeId = 21, SerialNumber = serial };
            location.Notes = "checked";
            location.FieldActionDiver = ActionsEnum.RestartDiver.ToString();
            location.FieldSampleRate = string.Empty;
            return location;
        }

        /// <summary>A downloaded series as the client's DataDownloader maps it: pressure and temperature, one point a minute.</summary>
        public static DataSeries Download(DateTime start, int minutes, string serial)
        {
            var parameters = new[] { ParameterType.Pressure, ParameterType.Temperature }.Select((type, i) => new Parameter
            {
                Id = i,
                ParameterTypeId = (int)type,
                Name = type == ParameterType.Pressure ? "PRESSURE" : "TEMPERATURE",
                ParameterUnit = type == ParameterType.Pressure ? "cmH2O" : "°C",
                Range = type == ParameterType.Pressure ? 1000 : 80,
                DataPoints = Enumerable.Range(0, minutes).Select(m => new DataPoint
                {
                    ParameterId = i,
                    ParameterValue = type == ParameterType.Pressure ? 1100f + m : 10f + m / 100f,
                    ParameterTime = start.AddMinutes(m),
                    IsDeleted = false,
                    Serialnumber = serial
                }).ToList()
            }).ToList();
            return new DataSeries
            {
                FieldWorkIsDone = false,
                LoggerId = 21,
                CompensationStatusId = (int)CompensationStatus.Uncompensated,
                DownloadTime = start.AddMinutes(minutes),
                StartTime = start,
                EndTime = start.AddMinutes(minutes - 1),
                TimeFirstSampleLastDownload = start,
                SampleMode = "T",
                SampleRate = "00 00:01:00 0",
                SampleRateValue = 1,
                SampleRateUnit = "M",
                SerialInformation = "0021 " + serial + " 0219 ",
                InstrumentNumber = "WELL",
                MasterLevel = 0,
                MasterUnit = "cm",
                AltitudeUnit = "m",
                DataLength = parameters.Sum(p => p.DataPoints.Count),
                Parameters = parameters,
                DataFile = new DataFile { Dat = new byte[] { 1, 2, 3 }, DatFilename = serial + ".DAT" },
                Logger = new Logger { LoggerTypeId = 21, SerialNumber = serial }
            };
        }

        /// <summary>The client's save after a download: the new series takes the id of the point's open one (LocationSaver).</summary>
        public static async Task<int> SaveDownload(IDbService db, int locationId, DataSeries download, string serial)
        {
            var location = WithFieldWork(await db.GetLocationDetails(locationId), 120.5, download.DownloadTime, serial);
            download.LocationId = locationId;
            if (location.LastDataSeries != null)
            {
                download.Id = location.LastDataSeries.Id;
            }
            location.LastDataSeries = download;
            return await db.SaveLocation(location, true);
        }
    }
}
