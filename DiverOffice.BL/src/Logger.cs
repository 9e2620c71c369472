/*
 * Parses the logger's fixed-width text replies into its properties and carries out the device-side
 * steps that ReadSettings, Start, StartInFuture, GetDxtLocation and the write methods rely on.
 * Most replies are cut at fixed character positions, so a reply shorter than a slice end throws
 * from Substring. The serial-number read also checks the read-lock flag and, when it is set,
 * unlocks data reading at once with a token built from the serial number and the device clock.
 */
using System;
using System.Collections.Generic;

using Draretor.DiverOffice.License;

namespace DiverOffice.BL
{
    public partial class Logger
    {
        public double AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(double nLoggerPressureRangeValue)
        {
            // Instance form: it decides absolute pressure from the current TypeID.
            return AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(IsDiverWithAbsPressure(), nLoggerPressureRangeValue);
        }

        private void GetAltitudeValueAndAltitudeUnit(string strAltitude)
        {
            // A blank reply clears the unit and sets the value to 0. Otherwise characters 0-9 must
            // hold a whole decimal number and characters 10-15 hold the unit.
            if (strAltitude.Trim() == "")
            {
                AltitudeUnit = "";
                AltitudeValue = 0;

                return;
            }

            AltitudeValue = Convert.ToInt32(strAltitude.Substring(0, 10).Trim(), 10);
            AltitudeUnit = strAltitude.Substring(10, 6).Trim();
        }

        public void GetConductivityRangeValueAndUnit(string conductivityRange)
        {
            // Only CTD types carry a conductivity range; for other types the reply is ignored and
            // both properties are cleared.
            if (IsCTDDiver())
            {
                ConductivityRangeValue =
                    Convert.ToDouble(conductivityRange.Substring(0, 10).Trim(),
                        CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);

                ConductivityRangeUnit = conductivityRange.Substring(10, 6).Trim();
            }
            else
            {
                ConductivityRangeUnit = "";
                ConductivityRangeValue = 0;
            }
        }

        private string GetDxtBaroLocation()
        {
            // Only M18 reads a dedicated baro location. Its bytes become one character each, and
            // the result is trimmed and lower-cased; other types use the normal diver location
            // unchanged.
            if (m_loggerImp.TypeID == (int)LoggerType.M18)
            {
                m_loggerImp.ReadDxtBaroLocationName(out var location);

                string str = string.Empty;
                for (int i = 0; i < location.Length; i++)
                {
                    str += ((char)location[i]).ToString();
                }

                return str.Trim().ToLower();
            }
            else
            {
                return GetDxtDiverLocation();
            }
        }

        private string GetDxtDiverLocation()
        {
            string location = m_loggerImp.ReadLocation().Trim();

            // Same marker rule as ReadLocation, except the result only goes to the caller and
            // Location and LocationHasSpecialChars are left untouched.
            if (location.Trim().Equals("þþþþþþþþþþþþþþþþþþþþ"))
            {
                location = m_loggerImp.ReadSpecialLocation();
            }

            return location;
        }

        private int GetTotalisation(string totalisation)
        {
            // Text before the first point is parsed as an integer, so "12.0" gives 12. With no
            // point the result stays 1; when the part before the point is not an integer, TryParse
            // leaves 0, so "x.0" gives 0.
            int total = 1;
            int pointIndex = totalisation.IndexOf(".");

            if (pointIndex >= 0)
            {
                totalisation = totalisation.Remove(pointIndex);
                Int32.TryParse(totalisation, out total);
            }

            return total;
        }

        private void Read_SerialNumber_BatteryUsed_NumberOfChannels()
        {
            string serialNumberAndBatteryAndInstrumentNumber = m_loggerImp.ReadSerialNumberAndBatteryAndInstrumentNumber();

            // Reply layout by character position: battery 2-3, serial 5-9, lock flag 11, channel
            // count 12, serial information 0-15 and instrument number 16-35. The reply must
            // therefore have at least 36 characters.
            SerialNumber = serialNumberAndBatteryAndInstrumentNumber.Substring(5, 5);
            NumberOfChannels =
                Convert.ToInt32(
                    serialNumberAndBatteryAndInstrumentNumber
                        .Substring(12, 1)
                        .Trim(), 10);
            BatteryUsed = Convert.ToInt32(serialNumberAndBatteryAndInstrumentNumber.Substring(2, 2), 10);
            InstrumentNumber = serialNumberAndBatteryAndInstrumentNumber.Substring(16, 20);

            SerialInformation = serialNumberAndBatteryAndInstrumentNumber.Substring(0, 16);

            DataReadLockOn = serialNumberAndBatteryAndInstrumentNumber.Substring(11, 1) == "$";

            // SerialNumber is already assigned at this point, which UnlockDataRead needs to build
            // the token.
            if (DataReadLockOn)
            {
                UnlockDataRead();
            }
        }

        private void ReadAltitude()
        {
            var altitude = m_loggerImp.ReadAltitude();

            GetAltitudeValueAndAltitudeUnit(altitude);
        }

        private void ReadBackupMemoryAvailable()
        {
            BackupMemoryAvailable = m_loggerImp.ReadBackupMemoryAvailable();
        }

        private void ReadConductivityRange()
        {
            var conductivityRange = m_loggerImp.ReadConductivityRange();

            GetConductivityRangeValueAndUnit(conductivityRange);
        }

        private void ReadConductivityType()
        {
            ConductivityType = m_loggerImp.ReadConductivityType();
        }

        private void ReadDiverDateTime()
        {
            DiverDateTime = Utility.GetDateTimeFromString(GetClock());
        }

        private void ReadLowBatteryVoltageFlag()
        {
            LowBattery = m_loggerImp.LowBatterVoltage();
        }

        private void ReadSampleMethod()
        {
            SampleMethod = m_loggerImp.ReadSampleMethod();
        }

        private void ReadSampleMethodAndRateDataSeries()
        {
            SampleMethodDataSeries = string.Empty;
            SampleRateDataSeries = string.Empty;

            var sampleMethodAndRateDataSeries = m_loggerImp.ReadSampleMethodAndRateDataSeries();

            // Shorter replies leave one or both series fields empty: 13 to 16 characters give only
            // the rate series, and 17 or more give both.
            if (sampleMethodAndRateDataSeries.Length >= 13)
            {
                SampleRateDataSeries = sampleMethodAndRateDataSeries.Substring(0, 13);
            }

            if (sampleMethodAndRateDataSeries.Length >= 17)
            {
                SampleMethodDataSeries = sampleMethodAndRateDataSeries.Substring(13, 4);
            }
        }

        private bool ReadTypeIdAndFirmwareVersion()
        {
            string typeIdAndFirmwareVersion = m_loggerImp.ReadType();
            // A reply under 20 characters counts as failure and leaves FirmwareVersion, LoggerID
            // and UsbReadingUnit unchanged. Otherwise the firmware version is characters 15-19 and
            // LoggerID is the decimal value of the first two.
            if (typeIdAndFirmwareVersion.Length >= 20)
            {
                FirmwareVersion = typeIdAndFirmwareVersion.Substring(15, 5);

                LoggerID = Convert.ToInt32(typeIdAndFirmwareVersion.Substring(0, 2), 10);

                UsbReadingUnit = m_loggerImp.UsbReadingUnit;

                return true;
            }

            return false;
        }

        private void ResetLoggerWhenStarting()
        {
            // For types that support two-byte characters, the special location is copied on every
            // start when the type has backup memory, and otherwise only when the device's location
            // holds the twenty-þ marker. The partial download settings are reset in every case.
            if (LoggerSupports2BytesCharacter())
            {
                if (LoggerHasBackupMemory())
                {
                    CopySpecialLocationWhenStartingLogger();
                }
                else if (DoesLocationInclude2BytesCharacter())
                {
                    CopySpecialLocationWhenStartingLogger();
                }
            }

            ResetPartialDownloadSettings();
        }

        private void UnlockDataRead()
        {
            // The clock is read fresh, so the token uses the current minute and second, and
            // DiverDateTime is refreshed along the way.
            DiverDateTime = Utility.GetDateTimeFromString(m_loggerImp.GetClock());

            var dataUnlockToken = CreateDataUnlockToken(SerialNumber, DiverDateTime, "M0060");

            m_loggerImp.UnlockDataRead(dataUnlockToken);
        }
    }
}
