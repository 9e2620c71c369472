/*
 * Resolves pressure and temperature unit names to the unit text held in the application's unit
 * tables. Both lookup tables are static fields, taken once from the ApplicationUnitController
 * singleton when the class is first used. Callers set PressureType or TemperatureType; reading
 * PressureValue or TemperatureValue then scans the matching table and throws when no row matches.
 */
using System;
using System.Data;

namespace DiverOffice.BL
{
    public class BaroImportSetting
    {
        private static ApplicationUnitController m_applicationUnitController = ApplicationUnitController.GetInstance();

        private static DataTable pressureTable = m_applicationUnitController.BarometricPressureUnits.AllUnits;

        private static DataTable tempTable = m_applicationUnitController.TemperatureUnits.AllUnits;

        public string PressureType { get; set; }

        /// <summary>
        /// A row matches on column 0 or on column 2, and the getter always returns column 2, so
        /// either form of the name gives the same result; the first matching row wins.
        /// </summary>
        public string PressureValue
        {
            get
            {
                foreach (DataRow dataRow in pressureTable.Rows)
                {
                    if (dataRow[0].ToString() == PressureType || dataRow[2].ToString() == PressureType)
                    {
                        return dataRow[2].ToString();
                    }
                }
                throw new Exception(string.Format("Invalid pressure type '{0}' found.", PressureType));
            }
        }

        public string TemperatureType { get; set; }

        public string TemperatureValue
        {
            get
            {
                foreach (DataRow dataRow in tempTable.Rows)
                {
                    // The third test also accepts the name without its degree sign:
                    // TemperatureType "C" would match a row whose column 2 is "°C".
                    if (dataRow[0].ToString() == TemperatureType || dataRow[2].ToString() == TemperatureType || dataRow[2].ToString() == "°" + TemperatureType)
                    {
                        return dataRow[2].ToString();
                    }
                }
                throw new Exception(string.Format("Invalid temperature type '{0}' found.", TemperatureType));
            }
        }
    }
}
