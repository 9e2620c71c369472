/*
 * Turns a parsed DatFile into a DataSet with two tables: a one-row header table "dtHeader" and a
 * reads table "dtReads" with one row per measurement. Before any table is built, the device is
 * classified in a chain: GetDiverType works from the serial number and first channel,
 * GetLoggerType maps that result, and GetMonitoringType maps the logger type. Each helper rethrows
 * any failure as a plain Exception whose message prefixes the inner message, so a failure deep in
 * the chain surfaces as one nested message string.
 */
using log4net;
using ALTALIX.Diver.DataFormats;
using System;
using System.Linq;
using System.Reflection;
using System.Data;

namespace ALTALIX.Diver.Avocet
{
    public class DatToDataSetConverter
    {
        #region Public Methods

        /// <summary>
        /// Builds the header table, then fills the reads table. Any exception is rewrapped, so a
        /// bad serial number surfaces as a message such as "unable to populate dataset: unable to
        /// get diver type: invalid baro type.".
        /// </summary>
        public static DataSet Convert(DatFile file)
        {
            // ds is returned only after both tables are added; a failure at any step throws, so
            // the caller never gets a partial DataSet.
            DataSet ds = null;

            try
            {
                // The three calls must stay in this order because each helper takes the previous
                // helper's result as its only input.
                DiverType diverType = GetDiverType(file);
                LoggerType loggerType = GetLoggerType(diverType);
                MonitoringType monitoringType = GetMonitoringType(loggerType);

                ds = new DataSet(); 

                //Header
                DataTable dtHeader = new DataTable("dtHeader");
                // Header columns are created without a type, so they are string columns and each
                // assigned value is stored as a string.
                dtHeader.Columns.Add("StartTime");
                dtHeader.Columns.Add("LocationCode");
                dtHeader.Columns.Add("SerialNumber");
                dtHeader.Columns.Add("DiverType");
                dtHeader.Columns.Add("LoggerType");
                dtHeader.Columns.Add("MonitoringType");
                dtHeader.Columns.Add("InstrumentNumber");
                dtHeader.Columns.Add("SampleRate");
                dtHeader.Columns.Add("SampleMode");

                DataRow headerRow = dtHeader.NewRow();
                headerRow["StartTime"] = file.StartTime;
                headerRow["LocationCode"] = file.LocationCode;
                // The header and every read row use RealSerialNumber, while the diver type is
                // parsed from the separate SerialNumber property.
                headerRow["SerialNumber"] = file.RealSerialNumber;
                headerRow["DiverType"] = diverType.ToString();
                headerRow["LoggerType"] = loggerType.ToString();
                // Only the monitoring type is upper-cased, giving "BARO" or "WELL"; the diver and
                // logger types keep their enum spelling.
                headerRow["MonitoringType"] = monitoringType.ToString().ToUpper();
                headerRow["InstrumentNumber"] = file.InstrumentNumber;
                headerRow["SampleRate"] = file.SampleInterval;
                headerRow["SampleMode"] = file.SampleMethod;
                dtHeader.Rows.Add(headerRow);
                
                ds.Tables.Add(dtHeader);

                //Data
                DataTable dtData = new DataTable("dtReads");

                // ReadTime, SerialNumber, IsCompressed and LoggerType are required, while the
                // three channel columns are nullable floats defaulting to DBNull, so a measurement
                // with fewer than three values leaves the missing channels null.
                DataColumn dcReadTime = new DataColumn("ReadTime", typeof(DateTime));
                dcReadTime.AllowDBNull = false;
                dtData.Columns.Add(dcReadTime);

                DataColumn dcSerialNum = new DataColumn("SerialNumber", typeof(string));
                dcSerialNum.AllowDBNull = false;
                dtData.Columns.Add(dcSerialNum);

                //pressure
                DataColumn dcPressure = new DataColumn("Pressure", typeof(float));
                dcPressure.AllowDBNull = true;
                dcPressure.DefaultValue = DBNull.Value;
                dtData.Columns.Add(dcPressure);

                //temp
                DataColumn dcTemp = new DataColumn("Temperature", typeof(float));
                dcTemp.AllowDBNull = true;
                dcTemp.DefaultValue = DBNull.Value;
                dtData.Columns.Add(dcTemp);

                //cond
                DataColumn dcCond = new DataColumn("Conductivity", typeof(float));
                dcCond.AllowDBNull = true;
                dcCond.DefaultValue = DBNull.Value;
                dtData.Columns.Add(dcCond);

                DataColumn dcIsCompressed = new DataColumn("IsCompressed", typeof(bool));
                dcIsCompressed.AllowDBNull = false;
                dtData.Columns.Add(dcIsCompressed);

                DataColumn dcLoggerType = new DataColumn("LoggerType", typeof(string));
                dcLoggerType.AllowDBNull = false;
                dtData.Columns.Add(dcLoggerType);

                // Rows are added in measurement order, which the IsCompressed comparison relies on
                // because it looks back at index i-1.
                for (int i = 0; i < file.Measurements.Count; i++)
                {
                    Measurement measurement = file.Measurements[i];

                    DataRow dataRow = dtData.NewRow();
                    dataRow[dcReadTime] = measurement.DateTime;
                    dataRow[dcSerialNum] = file.RealSerialNumber;
                    dataRow[dcLoggerType] = loggerType.ToString();

                    // IsCompressed is true only when every channel value equals the previous
                    // measurement's value at the same index, and it is always false for the first
                    // row. For example, (10.5, 12.0) followed by (10.5, 12.0) gives true, and
                    // followed by (10.5, 12.1) gives false.
                    bool isSameAsPreviousOne = true;
                    Measurement previousMeasurment = null;
                    if(i != 0)
                        previousMeasurment = file.Measurements[i-1];
                    else
                        isSameAsPreviousOne = false;

                    for (int j = 0; j < measurement.Values.Count; j++)
                    {
                        Decimal value = measurement.Values[j];

                        // The previous measurement is read at the current channel index, so it
                        // must hold at least as many values as the current one. If the current one
                        // has fewer values, the previous measurement's extra values are not
                        // compared.
                        if (previousMeasurment != null)
                        {
                            Decimal prevValue = previousMeasurment.Values[j];

                            //if one channel is not the same the entire measure is false
                            if (value != prevValue)
                                isSameAsPreviousOne = false;
                        }
                        
                        // Channels map by position: 0 is pressure, 1 is temperature and 2 is
                        // conductivity. A fourth or later channel is only logged and not stored,
                        // but it still counts in the IsCompressed comparison above.
                        switch (j)
                        {
                            case 0: //pressure
                                dataRow[dcPressure] = (float)value; //float cast to avoid DecimalConverstion in XML
                                break;
                            case 1: //temp
                                dataRow[dcTemp] = (float)value; //float cast to avoid DecimalConverstion in XML
                                break;
                            case 2: //cond
                                dataRow[dcCond] = (float)value; //float cast to avoid DecimalConverstion in XML
                                break;
                            default:
                                log.Warn(string.Format("Unkown channel {0}", j));
                                break;
                        }
                    }

                    // A later measurement with no values keeps the initial true, so it is marked
                    // compressed.
                    dataRow[dcIsCompressed] = isSameAsPreviousOne;

                    dtData.Rows.Add(dataRow);
                }
                ds.Tables.Add(dtData);              
            }
            catch (Exception ex)
            {
                // Only the inner message text is carried into the new exception.
                throw new Exception(string.Format("unable to populate dataset: {0}", ex.Message));
            }
            return ds;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Finds the model from three inputs: two serial-number characters at index 13 that pick
        /// the group, a type number derived from the first channel's range, and the prefix of the
        /// first channel's identification code. Any unmatched combination throws.
        /// </summary>
        private static DiverType GetDiverType(DatFile file)
        {
            // Every successful path below assigns diverType, so this initial value is never the
            // reason for a result.
            DiverType diverType = DiverType.DXT;
            try
            {
                string sn = file.SerialNumber;
                // Range is divided by 1000 and the decimal-to-int cast truncates, so a range of
                // 10000 gives 10 and a range of 1500 gives 1.
                int tuid = (int)(file.Channels[0].Range / 1000M);
                string idCode = file.Channels[0].IdentificationCode;
                // This local logger type only splits group "14" with type number 0 into DI500 or
                // DXT. An identification code without one of the three accepted prefixes throws
                // for every group.
                LoggerType loggerType = LoggerType.Unknown;

                if (idCode.StartsWith("LEVEL"))
                    loggerType = LoggerType.Baro;
                else if (idCode.StartsWith("DXT-BARO") || idCode.StartsWith("PRESSURE"))
                    loggerType = LoggerType.DXT;
                else
                    throw new Exception("invalid baro type.");


                // The serial number must have at least 15 characters; a shorter one makes
                // Substring throw, and the catch below wraps that exception.
                switch (sn.Substring(13, 2))
                {
                    //DI500
                    case "14":
                        // Within group "14", type numbers 1, 2, 5 and 10 pick DI501, DI502, DI505
                        // and DI510; for example, a range of 5000 gives DI505.
                        switch (tuid)
                        {
                            // Type number 0 is valid only in group "14": a code starting with
                            // "LEVEL" gives DI500, and "DXT-BARO" or "PRESSURE" gives DXT.
                            case 0:
                                switch (loggerType)
                                {
                                    case LoggerType.Baro:
                                        diverType = DiverType.DI500;
                                        break;
                                    case LoggerType.DXT:
                                        diverType = DiverType.DXT;
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            case 1:
                                diverType = DiverType.DI501;
                                break;
                            case 2:
                                diverType = DiverType.DI502;
                                break;
                            case 5:
                                diverType = DiverType.DI505;
                                break;
                            case 10:
                                diverType = DiverType.DI510;
                                break;
                            default:
                                throw new Exception(string.Format("invalid type number '{0}'.", tuid));
                        }
                        break;
                    case "15":
                        // Groups "15" and "16" follow the same pattern as group "14", mapping 1,
                        // 2, 5 and 10 to the DI6xx and DI7xx models, but they reject 0.
                        switch (tuid)
                        {
                            case 0:
                                throw new Exception("invalid diver type.");
                            case 1:
                                diverType = DiverType.DI601;
                                break;
                            case 2:
                                diverType = DiverType.DI602;
                                break;
                            case 5:
                                diverType = DiverType.DI605;
                                break;
                            case 10:
                                diverType = DiverType.DI610;
                                break;
                            default:
                                throw new Exception(string.Format("invalid type number '{0}'.", tuid));
                        }
                        break;
                    //16 -> for cera
                    case "16":
                        switch (tuid)
                        {
                            case 0:
                                throw new Exception("invalid diver type.");
                            case 1:
                                diverType = DiverType.DI701;
                                break;
                            case 2:
                                diverType = DiverType.DI702;
                                break;
                            case 5:
                                diverType = DiverType.DI705;
                                break;
                            case 10:
                                diverType = DiverType.DI710;
                                break;
                            default:
                                throw new Exception(string.Format("invalid type number '{0}'.", tuid));
                        }
                        break;
                    //17 -> for CTD
                    case "17":
                        // Group "17" accepts only 1, 5 and 10, mapping them to DI271, DI272 and
                        // DI273; 0 and 2 throw.
                        switch (tuid)
                        {
                            case 0:
                                throw new Exception("invalid diver type.");
                            case 1:
                                diverType = DiverType.DI271;
                                break;
                            case 2:
                                throw new Exception("invalid diver type.");
                            case 5:
                                diverType = DiverType.DI272;
                                break;
                            case 10:
                                diverType = DiverType.DI273;
                                break;
                            default:
                                throw new Exception(string.Format("invalid type number '{0}'.", tuid));
                        }
                        break;
                    default:
                        throw new Exception(string.Format("unable to get diver type group from serial number '{0}'.", sn));
                }
            }
            catch (Exception ex)
            {
                // The prefix added here sits between the inner reason and the prefix that Convert
                // adds.
                throw new Exception(string.Format("unable to get diver type: {0}", ex.Message));
            }
            return diverType;
        }

        /// <summary>
        /// Every model from DI501 to DI273 in the list maps to Diver, DI500 maps to Baro and DXT
        /// maps to DXT. Unknown is the only DiverType value that reaches the throw.
        /// </summary>
        private static LoggerType GetLoggerType(DiverType diverType)
        {
            LoggerType loggerType = LoggerType.Unknown;
            try
            {
                if (diverType == DiverType.DI501
                    || diverType == DiverType.DI502
                    || diverType == DiverType.DI505
                    || diverType == DiverType.DI510
                    || diverType == DiverType.DI601
                    || diverType == DiverType.DI602
                    || diverType == DiverType.DI605
                    || diverType == DiverType.DI610
                    || diverType == DiverType.DI701
                    || diverType == DiverType.DI702
                    || diverType == DiverType.DI705
                    || diverType == DiverType.DI710
                    || diverType == DiverType.DI271
                    || diverType == DiverType.DI272
                    || diverType == DiverType.DI273)
                {
                    loggerType = LoggerType.Diver;
                }
                else if (diverType == DiverType.DI500)
                {
                    loggerType = LoggerType.Baro;
                }
                else if (diverType == DiverType.DXT)
                {
                    loggerType = LoggerType.DXT;
                }
                else
                {
                    throw new Exception("invalid logger type.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("unable to get logger type: {0}", ex.Message));
            }
            return loggerType;
        }

        /// <summary>
        /// Baro and DXT loggers are both treated as barometric, Diver loggers as well monitoring,
        /// and Unknown throws.
        /// </summary>
        private static MonitoringType GetMonitoringType(LoggerType loggerType)
        {
            MonitoringType monitoringType = MonitoringType.Unknown;
            try
            {
                if (loggerType == LoggerType.Baro
                    || loggerType == LoggerType.DXT)
                {
                    monitoringType = MonitoringType.Baro;
                }
                else if (loggerType == LoggerType.Diver)
                {
                    monitoringType = MonitoringType.Well;
                }
                else
                {
                    throw new Exception("invalid monitoring type.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("unable to get monitoring type: {0}", ex.Message));
            }
            return monitoringType;
        }

        #endregion

        #region Declarations

        /// <summary>
        /// One logger is shared by the class; it is obtained through reflection on the declaring
        /// type, and the only shown use is the unknown-channel warning.
        /// </summary>
        private static readonly ILog log = LogManager
            .GetLogger(MethodBase.GetCurrentMethod()
            .DeclaringType);

        #endregion
    }
}
