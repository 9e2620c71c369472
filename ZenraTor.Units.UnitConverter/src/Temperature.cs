namespace ZenraTor.Units.UnitConverter
{
    /// <summary>
    /// Handles all the Temperature unit conversions
    /// </summary>
    public class Temperature
    {
        /// <summary>
        /// Gets the Celsius unit
        /// </summary>
        public static string Celsius
        {
            get
            {
                return "deg C";
            }
        }

        /// <summary>
        /// Converts a value from one Temperature unit to another Temperature unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double Convert(double nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sUnitNameFrom) || string.IsNullOrWhiteSpace(sUnitNameTo))
                {
                    return nValue;
                }

                if (IsValidUnit(sUnitNameFrom) && IsValidUnit(sUnitNameTo))
                {
                    return UnitMatrix.Temperature.GetConvert(
                        nValue,
                        GetTemperatureeNumUnitName(sUnitNameFrom),
                        GetTemperatureeNumUnitName(sUnitNameTo));
                }

                // If we come here, error!
                throw new UnitConvertException("Could not find unit!");
            }
            catch
            {
                throw new UnitConvertException("Temperature unit [" + sUnitNameFrom + "] is not supported!");
            }
        }

        /// <summary>
        /// Converts a value from one Temperature unit to another Temperature unit
        /// </summary>
        /// <param name="nValue">Value that needs to be converted</param>
        /// <param name="sUnitNameFrom">Unit to convert from</param>
        /// <param name="sUnitNameTo">Unit to convert to</param>
        /// <returns>Converted number</returns>
        public static double[] Convert(double[] nValue, string sUnitNameFrom, string sUnitNameTo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(sUnitNameFrom) || string.IsNullOrWhiteSpace(sUnitNameTo))
                {
                    return nValue;
                }

                if (!IsValidUnit(sUnitNameFrom) || !IsValidUnit(sUnitNameTo))
                {
                    // If we come here, error!
                    throw new UnitConvertException("Could not find unit!");
                }

                if (nValue == null)
                {
                    return null;
                }

                int count = nValue.Length;
                double[] result = new double[count];
                UnitMatrix.Temperature.UnitName unitNameFrom = GetTemperatureeNumUnitName(sUnitNameFrom);
                UnitMatrix.Temperature.UnitName unitNameTo = GetTemperatureeNumUnitName(sUnitNameTo);
                for (int i = 0; i < count; i++)
                {
                    result[i] = UnitMatrix.Temperature.GetConvert(nValue[i], unitNameFrom, unitNameTo);
                }

                return result;
            }
            catch
            {
                throw new UnitConvertException("Temperature unit [" + sUnitNameFrom + "] is not supported");
            }
        }

        /// <summary>
        /// Gets whether the unit is a valid temperature unit
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if temperature unit, else false</returns>
        public static bool IsValidUnit(string sUnitName)
        {
            return GetTemperatureeNumUnitName(sUnitName) != 0;
        }

        /// <summary>
        /// Gets whether the unit is Celsius
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if celsius, else false</returns>
        public static bool UnitIsCelsius(string sUnitName)
        {
            return GetTemperatureeNumUnitName(sUnitName) == UnitMatrix.Temperature.UnitName.C;
        }

        /// <summary>
        /// Converts the unit name to UnitName enum
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>Unit name in enum or 0 if not an enum</returns>
        public static UnitMatrix.Temperature.UnitName GetTemperatureeNumUnitName(string sUnitName)
        {
            if (string.Compare(sUnitName, "ºC", true) == 0 ||
                string.Compare(sUnitName, "DEGREE", true) == 0 ||
                string.Compare(sUnitName, "°C", true) == 0 ||
                string.Compare(sUnitName, "deg C", true) == 0 ||
                string.Compare(sUnitName, "^oC", true) == 0 ||
                string.Compare(sUnitName, "C", true) == 0 ||
                string.Compare(sUnitName, "Â°C", true) == 0)
            {
                return UnitMatrix.Temperature.UnitName.C;
            }

            if (string.Compare(sUnitName, "ºF", true) == 0 ||
                string.Compare(sUnitName, "°F", true) == 0 ||
                string.Compare(sUnitName, "^oF", true) == 0 ||
                string.Compare(sUnitName, "F", true) == 0 ||
                string.Compare(sUnitName, "Â°F", true) == 0)
            {
                return UnitMatrix.Temperature.UnitName.F;
            }

            if (string.Compare(sUnitName, "ºK", true) == 0 ||
                string.Compare(sUnitName, "°K", true) == 0 ||
                string.Compare(sUnitName, "^oK", true) == 0 ||
                string.Compare(sUnitName, "K", true) == 0 ||
                string.Compare(sUnitName, "Â°K", true) == 0)
            {
                return UnitMatrix.Temperature.UnitName.K;
            }

            return 0;
        }

        /// <summary>
        /// Compare if two units are same
        /// </summary>
        /// <param name="unitA">First unit</param>
        /// <param name="unitB">Second unit</param>
        /// <returns>True if units are same else false</returns>
        public static bool IsSameUnit(string unitA, string unitB)
        {
            return GetTemperatureeNumUnitName(unitA) == GetTemperatureeNumUnitName(unitB);
        }
    }
}
