/*
 * Converts a sample interval between a TimeSpan and a three-character data field made of a unit
 * letter followed by two digits. CreateRequest picks the unit: tens of milliseconds up to 990 ms,
 * otherwise whole seconds, minutes or hours, whichever first fits in 1–99. GetResponseData parses
 * the same three-character form from a response frame back into a TimeSpan.
 */
using ALTALIX.Diver.Communication;
using ALTALIX.Diver.Utilities;
using System;
using System.Text;

namespace ALTALIX.Diver.Communication.DataLoggerCommands
{
    /// <summary>
    /// Set sample rate
    /// formated as XYZ
    /// X = unit
    /// Y = 2 char
    /// example:S50 sample rate en secondes 50
    /// example:S03 --> sample rate en secondes 03
    /// example:M10 --> sample rate en 10 Minutes
    /// example:H85 --> sample rate en 85 heures
    /// </summary>
    public class SetSampleRateCommand : DataLoggerCommandBase
    {
        #region IDataLoggerCommand Members

        public override string Name
        {
            get { return "Set Sample Rate"; }
        }

        public override Char CommandCode
        {
            get { return 'S'; }
        }

        public override byte DataFieldSize
        {
            get { return 3; }
        }       

        public override DataLoggerType SupportedDataLoggerType
        {
            get { return DataLoggerType.Diver; }
        }

        public override RequestType RequestType
        {
            get { return RequestType.Set; }
        }

        /// <summary>
        /// Accepts only a non-null TimeSpan of at least 500 ms; any other parameter throws before a
        /// frame is built.
        /// </summary>
        public override DiverFrame CreateRequest(object parameter)
        {
            if (parameter == null)
                throw new ArgumentNullException("Parameter");

            if (!(parameter is TimeSpan) && !(parameter is TimeSpan?))
                throw new ArgumentException("Parameter should be off type TimeSpan");

            TimeSpan parameterTimeSpan = (TimeSpan)parameter;

            if (parameterTimeSpan.TotalMilliseconds < 500)
                throw new ArgumentException("Parameter should be more atleast 500 MS");


            /*
                * Data Field is 'YXX'.
                * 'Y' is the sample rate time unit:
                *   Y = 'M' (minutes)
                *   Y = 'H' (hours)
                *   Y = 'S' (seconds)
                *   Y = 'T' (values in steps of 10 ms)
                */
            string VL60Value = string.Empty;
            // Each branch truncates to whole units. For example, 500 ms gives "T50", 45 s gives
            // "S45", 150 s is 2.5 minutes and gives "M02", and 100 minutes is about 1.67 hours and
            // gives "H01".
            if (parameterTimeSpan.TotalMilliseconds <= 990)
                VL60Value = "T" + ((int)(parameterTimeSpan.TotalMilliseconds / 10)).ToString().PadLeft(2,'0');
            else if (parameterTimeSpan.TotalSeconds >= 1 && parameterTimeSpan.TotalSeconds <= 99)
                VL60Value = string.Format("S{0}", ((int)parameterTimeSpan.TotalSeconds).ToString().PadLeft(2, '0'));
            else if (parameterTimeSpan.TotalMinutes >= 1 && parameterTimeSpan.TotalMinutes <= 99)
                VL60Value = string.Format("M{0}", ((int)parameterTimeSpan.TotalMinutes).ToString().PadLeft(2, '0'));
            else if (parameterTimeSpan.TotalHours >= 1 && parameterTimeSpan.TotalHours <= 99)
                VL60Value = string.Format("H{0}", ((int)parameterTimeSpan.TotalHours).ToString().PadLeft(2, '0'));
            else
                throw new ArgumentException("Parameter should be less then 99 hours");

            // The frame pairs this command's DiverCommand with the bytes of the three-character
            // value.
            return new DiverFrame(this.DiverCommand,
                                  EndianBitConverter.Little.GetBytes(VL60Value));
        }

        /// <summary>
        /// The base implementation runs first, and then the first DataFieldSize (3) characters of
        /// the data field are decoded.
        /// </summary>
        public override object GetResponseData(DiverFrame diverFrame)
        {
            base.GetResponseData(diverFrame);

            string dataFieldStr = EndianBitConverter.Little.ToString(diverFrame.DataField, 0, DataFieldSize);

            if (dataFieldStr.Length != 3)
                throw new Exception("TimeSpan should be formated as YXX and therefor of size 3");

            char unitType = dataFieldStr[0];
            string strValue = dataFieldStr.Substring(1);
            byte value = 0;

            // The two digits after the unit letter must parse as a byte; a non-numeric pair such
            // as "M1x" throws.
            if (!byte.TryParse(strValue, out value))
                throw new Exception(string.Format("Unable to parse {0} to byte value", strValue));

            if (value >= 100)
                throw new Exception(string.Format("The value {0} is not in range of TimeSpan (0-99 not)", value));

            TimeSpan timeSpan;

            // The units mirror CreateRequest, so "M15" gives 15 minutes and "T50" gives 50 × 10 =
            // 500 ms. Any other letter throws.
            switch (unitType)
            {
                case 'H':
                    timeSpan = new TimeSpan(value, 0, 0);
                    break;
                case 'M':
                    timeSpan = new TimeSpan(0, value, 0);
                    break;
                case 'S':
                    timeSpan = new TimeSpan(0, 0, value);
                    break;                
                 case 'T':
                    timeSpan = new TimeSpan(0,0,0,0,value*10);
                    break;
                default:
                    throw new Exception(string.Format("Unit type {0} is unkown", unitType));
            }

            return timeSpan;
        }

        #endregion
    }
}
