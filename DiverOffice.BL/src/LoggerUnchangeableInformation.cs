/*
 * Holds a logger's identity: database ID, type ID, serial number and parameter count, with -1
 * marking a value not yet known. Serial number and parameter count are fixed at construction,
 * while ID and type ID can be set later.
 */
using System;

namespace DiverOffice.BL
{
    public class LoggerUnchangeableInformation
    {
        public LoggerUnchangeableInformation()
        {
            ID = -1;
            TypeID = -1;
            SerialNumber = "";
            NumberOfParameters = -1;
        }
        public LoggerUnchangeableInformation(int typeID, string serialNumber, int numberOfParameters)
        {
            ID = -1;
            TypeID = typeID;
            SerialNumber = serialNumber;
            NumberOfParameters = numberOfParameters;
        }

        /// <summary>
        /// Reads fixed positions: characters 5–9 are the serial number, 11–12 the parameter count
        /// and 13–14 the type ID. A field that fails to parse stays 0, not -1. A string under 15
        /// characters throws ArgumentOutOfRangeException.
        /// </summary>
        public LoggerUnchangeableInformation(string loggerSerialInformation)
        {
            ID = -1;

            int i;
            if(int.TryParse(loggerSerialInformation.Substring(13, 2).Trim(), out i))
                TypeID = Convert.ToInt32(loggerSerialInformation.Substring(13, 2).Trim(), 10);
            SerialNumber = loggerSerialInformation.Substring(5, 5);
            if(int.TryParse(loggerSerialInformation.Substring(11, 2).Trim(), out i))
                NumberOfParameters = Convert.ToInt32(loggerSerialInformation.Substring(11, 2).Trim(), 10);
        }

        public LoggerUnchangeableInformation(int id, int typeID, string serialNumber, int numberOfParameters)
        {
            ID = id;
            TypeID = typeID;
            SerialNumber = serialNumber;
            NumberOfParameters = numberOfParameters;
        }

        public LoggerUnchangeableInformation(LoggerUnchangeableInformation loggerUnchangeableInformation)
        {
            ID = loggerUnchangeableInformation.ID;
            TypeID = loggerUnchangeableInformation.TypeID;
            SerialNumber = loggerUnchangeableInformation.SerialNumber;
            NumberOfParameters = loggerUnchangeableInformation.NumberOfParameters;
        }
        public int ID { get; set; }
        public int NumberOfParameters { get; }
        public string SerialNumber { get; }
        public int TypeID { get; set; }
    }
}
