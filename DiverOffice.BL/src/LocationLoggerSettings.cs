/*
 * Holds the settings and state of one logger at one location as plain read-write properties, with
 * no logic or validation. Callers either use the parameterless constructor and fill properties one
 * by one, or pass every read value to the full constructor. Neither constructor sets the
 * DiverField properties or InstrumentNumber, so these keep their defaults until assigned.
 */
using System;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    public class LocationLoggerSettings
    {
         /// <summary>
         /// Only this constructor sets the ID to -1, so an object built this way carries -1 rather
         /// than the default 0.
         /// </summary>
         public LocationLoggerSettings()
        {
            LoggerSettingsID = -1;
        }

        /// <summary>
        /// Copies each argument into the property of the same meaning. It does not chain to the
        /// parameterless constructor, so LoggerSettingsID stays 0 here, not -1. InstrumentNumber
        /// and the DiverField strings stay null, and the DiverField numbers stay 0 or null.
        /// </summary>
        public LocationLoggerSettings(string serialNumber, int loggerType, int locationID, int loggerId, DateTime startTime,
                                      string sampleRate, string sampleMethod, int altitudeValue, string altitudeUnit,
                                      double pressureRangeValue, string pressureRangeUnit, double conductivityRangeValue,
                                      string conductivityRangeUnit, string conductivityType, string firmwareVersion, 
                                      DateTime dateTimeLastUpdate, DateTime dateTimeLastDataDownload, int capacity,
                                      LoggerStatus status, int samplesTaken, int batteryLeft, string serialInformation, byte[] datFileHeader)
        {
            this.SerialNumber = serialNumber;
            this.LoggerType = loggerType;
            this.LocationId = locationID;
            this.LoggerId = loggerId;
            this.StartTime = startTime;
            this.SampleRate = sampleRate;
            this.SampleMethod = sampleMethod;
            this.AltitudeUnit = altitudeUnit;
            this.AltitudeValue = altitudeValue;
            this.PressureRangeUnit = pressureRangeUnit;
            this.PressureRangeValue = pressureRangeValue;
            this.ConductivityRangeUnit = conductivityRangeUnit;
            this.ConductivityRangeValue = conductivityRangeValue;
            this.ConductivityType = conductivityType;
            this.FirmwareVersion = firmwareVersion;
            this.DateTimeLastUpdate = dateTimeLastUpdate;
            this.DateTimeLastDataDownload = dateTimeLastDataDownload;
            this.Capacity = capacity;
            this.Status = status;
            this.SamplesTaken = samplesTaken;
            this.BatteryLeft = batteryLeft;
            this.SerialInformation = serialInformation;
            // The array is stored by reference, so later changes to the caller's array also show
            // through DatFileHeader.
            this.DatFileHeader = datFileHeader;
        }

        /// <summary>
        /// Is -1 after the parameterless constructor and 0 after the full one, unless a caller sets
        /// it afterwards.
        /// </summary>
        public int LoggerSettingsID { get; set; }

        public string SerialNumber { get; set; }

        public int LoggerType { get; set; }

        public int Capacity { get; set; }

        public int LoggerId { get; set; }

        public int LocationId { get; set; }

        public DateTime StartTime { get; set; }

        public string SampleRate { get; set; }

        public string SampleMethod { get; set; }

        public int AltitudeValue { get; set; }

        public string AltitudeUnit { get; set; }

        public double PressureRangeValue { get; set; }

        public string PressureRangeUnit { get; set; }

        public double ConductivityRangeValue { get; set; }

        public string ConductivityRangeUnit { get; set; }

        public string ConductivityType { get; set; }

        public string FirmwareVersion { get; set; }

        public DateTime DateTimeLastUpdate { get; set; }

        public DateTime DateTimeLastDataDownload { get; set; }

        public string DiverFieldSampleRate { get; set; }

        public string DiverFieldSampleMethod { get; set; }

        public double DiverFieldSyncClockAndRestartAfterDownload { get; set; }

        public ValueUnit DiverFieldMaxManualMeasurementAndDiverDifference { get; set; }

        /// <summary>
        /// Nullable, unlike DiverFieldSyncClockAndRestartAfterDownload, so it starts as null rather
        /// than 0 and readers must handle the missing case.
        /// </summary>
        public double? DiverFieldMaxProjectTimeAndDiverTimeDifference { get; set; }   

        public string DiverFieldActionDiver { get; set; }

        public string DiverFieldInstructions { get; set; }

        public string DiverFieldNotes { get; set; }

        /// <summary>
        /// Also nullable, and left null by both constructors until a caller assigns a sequence
        /// number.
        /// </summary>
        public int? DiverFieldSequenceNumber { get; set; }

        public LoggerStatus Status { get; set; }

        public int SamplesTaken { get; set; }

        public int BatteryLeft { get; set; }

        public string InstrumentNumber { get; set; }

        public string SerialInformation { get; set; }

        public byte[] DatFileHeader { get; set; }

    }    
}
