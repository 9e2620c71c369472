namespace ZenraTor.Units.UnitConverter
{
    /// <summary>
    /// Handles all the flowman unit conversions
    /// </summary>
    public class Flowman
    {
        /// <summary>
        /// Converts a value from one Flowman unit to another Flowman unit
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
                    return UnitMatrix.Flowman.GetConvert(
                        nValue,
                        GetFlowmaneNumUnitName(sUnitNameFrom),
                        GetFlowmaneNumUnitName(sUnitNameTo));
                }

                // If we come here, error!
                throw new UnitConvertException("Could not find unit!");
            }
            catch
            {
                throw new UnitConvertException("Flowman unit [" + sUnitNameFrom + "] is not supported");
            }
        }

        /// <summary>
        /// Converts a value from one Flowman unit to another Flowman unit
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
                UnitMatrix.Flowman.UnitName unitNameFrom = GetFlowmaneNumUnitName(sUnitNameFrom);
                UnitMatrix.Flowman.UnitName unitNameTo = GetFlowmaneNumUnitName(sUnitNameTo);
                for (int i = 0; i < count; i++)
                {
                    result[i] = UnitMatrix.Flowman.GetConvert(nValue[i], unitNameFrom, unitNameTo);
                }

                return result;
            }
            catch
            {
                throw new UnitConvertException("Flowman unit [" + sUnitNameFrom + "] is not supported");
            }
        }

        /// <summary>
        /// Gets whether the unit is a valid Flowman unit
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>True if Flowman unit, else false</returns>
        public static bool IsValidUnit(string sUnitName)
        {
            return GetFlowmaneNumUnitName(sUnitName) != 0;
        }

        /// <summary>
        /// Converts the unit name to UnitName enum
        /// </summary>
        /// <param name="sUnitName">Unit name</param>
        /// <returns>Unit name in enum or 0 if not an enum</returns>
        public static UnitMatrix.Flowman.UnitName GetFlowmaneNumUnitName(string sUnitName)
        {
            if (string.Compare(sUnitName, "m3", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.M3;
            }

            if (string.Compare(sUnitName, "m^3/d", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.M3d;
            }

            if (string.Compare(sUnitName, "ft^3/d", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.FT3d;
            }

            if (string.Compare(sUnitName, "ft^3/s", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.FT3s;
            }

            if (string.Compare(sUnitName, "m^3/s", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.M3s;
            }

            if (string.Compare(sUnitName, "L/day", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.LPD;
            }

            if (string.Compare(sUnitName, "L/min", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.LPM;
            }

            if (string.Compare(sUnitName, "L/s", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.LPS;
            }

            if (string.Compare(sUnitName, "m^3/min", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.M3min;
            }

            if (string.Compare(sUnitName, "ft^3/min", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.FT3min;
            }

            if (string.Compare(sUnitName, "GPM", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.GPM;
            }

            if (string.Compare(sUnitName, "GPD", true) == 0)
            {
                return UnitMatrix.Flowman.UnitName.GPD;
            }

            return 0;
        }
    }
}
