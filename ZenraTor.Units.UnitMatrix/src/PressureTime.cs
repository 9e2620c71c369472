/*
 * Converts rates of centimeters, meters, inches or feet per day, hour, minute or second.
 * GetMultiplier returns how many of a unit make up one centimeter per hour. GetConvert divides the
 * value by the source factor to reach that base and multiplies by the target factor, because the
 * factors count units per base rather than base per unit.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class PressureTime
    {
        public enum UnitName
        {
            NULL,
            MetersPerDay,
            CentimetersPerDay,
            InchesPerDay,
            FeetPerDay,

            MetersPerHour,
            MetersPerMinute,
            MetersPerSecond,

            CentimetersPerHour,
            CentimetersPerMinute,
            CentimetersPerSecond,

            InchesPerHour,
            InchesPerMinute,
            InchesPerSecond,

            FeetPerHour,
            FeetPerMinute,
            FeetPerSecond,
        };

        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 3 centimeters per hour to centimeters per day: 3 * 24.0 / 1.0 = 72.
            return (nValue * nTo / nFrom);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // The arrays are parallel by index; each group of four runs day, hour, minute, second
            // for one length unit, while the enum declares its members in another order, so units
            // are matched by value, not by enum position.
            UnitName[] oArrayUnit = { UnitName.CentimetersPerDay,
                                          UnitName.CentimetersPerHour,
                                          UnitName.CentimetersPerMinute,
                                          UnitName.CentimetersPerSecond,

                                          UnitName.MetersPerDay,
                                          UnitName.MetersPerHour,
                                          UnitName.MetersPerMinute,
                                          UnitName.MetersPerSecond,

                                          UnitName.InchesPerDay,
                                          UnitName.InchesPerHour,
                                          UnitName.InchesPerMinute,
                                          UnitName.InchesPerSecond,

                                          UnitName.FeetPerDay,
                                          UnitName.FeetPerHour,
                                          UnitName.FeetPerMinute,
                                          UnitName.FeetPerSecond,    };

            // Each group scales its per-hour factor by time: 24 for a day, 1/60 for a minute,
            // 1/3600 for a second; meters per hour is 0.01, so meters per day is 0.24.
            double[] oArrayMultiplier =
            {
                24.0,
                1.0,
                0.01666666667,
                0.0002777777778,

                0.24,
                0.01,
                0.0001666666667,
                2.777777778e-06,

                9.4488188976,
                0.3937007874,
                0.00656167979,
                0.000109361329834,

                0.787401580073,
                0.0328083991697,
                0.0005468066528286,
                0.00000911344421380972,

            };
            int nCount;

            nCount = oArrayUnit.Length;

            for (int i = 0; i < nCount; i++)
            {
                if (eUnitName == oArrayUnit[i])
                {
                    return oArrayMultiplier[i];
                }
            }

            // NULL and unlisted values get 1.0 and are treated as centimeters per hour.
            return 1.0;
        }

    }
}
