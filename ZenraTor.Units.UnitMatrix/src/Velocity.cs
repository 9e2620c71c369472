/*
 * Converts rates of millimeters, centimeters or inches per second, minute, hour, day, month or
 * year. GetMultiplier returns how many of a unit equal one inch per day. GetConvert divides the
 * value by the source factor to reach that base and multiplies by the target factor.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Velocity
    {
        public enum UnitName
        {
            NULL,
            MilimetersPerDay,
            MilimetersPerMonth,
            MilimetersPerYear,

            CentimetersPerDay,
            CentimetersPerMonth,
            CentimetersPerYear,

            InchesPerDay,
            InchesPerMonth,
            InchesPerYear,

            MilimetersPerHour,
            MilimetersPerMinute,
            MilimetersPerSecond,

            CentimetersPerHour,
            CentimetersPerMinute,
            CentimetersPerSecond,

            InchesPerHour,
            InchesPerMinute,
            InchesPerSecond
        };

        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 2 inches per day to millimeters per day: 2 * 25.4 / 1.0 = 50.8.
            return (nValue * nTo / nFrom);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // Units and factors are matched by array index, so both arrays must keep the same
            // order when a unit is added.
            UnitName[] oArrayUnit = { UnitName.MilimetersPerDay,
                                    UnitName.MilimetersPerMonth,
                                    UnitName.MilimetersPerYear,

                                    UnitName.CentimetersPerDay,
                                    UnitName.CentimetersPerMonth,
                                    UnitName.CentimetersPerYear,

                                    UnitName.InchesPerDay,
                                    UnitName.InchesPerMonth,
                                    UnitName.InchesPerYear,


                                    UnitName.MilimetersPerHour,
                                    UnitName.MilimetersPerMinute,
                                    UnitName.MilimetersPerSecond,

                                    UnitName.CentimetersPerHour,
                                    UnitName.CentimetersPerMinute,
                                    UnitName.CentimetersPerSecond,

                                    UnitName.InchesPerHour,
                                    UnitName.InchesPerMinute,
                                    UnitName.InchesPerSecond,   };

            // Factors derive from one inch per day: millimeters multiply by 25.4 and centimeters
            // by 2.54, a month counts as 30 days (25.4 * 30 = 762) and a year as 365.25 days (25.4
            // * 365.25 ≈ 9277.35). Sub-day rates divide the per-day factor by 24, 1440 or 86400,
            // so millimeters per hour is 25.4 / 24 ≈ 1.0583.
            double[] oArrayMultiplier =
            {
                25.4,
                762,
                9277.351,

                2.54,
                76.2,
                927.735,

                1.0,
                30,
                365.25,

                1.058333333,
                0.0176388888,
                0.00029398148148,

                0.1058333333,
                0.00176388888,
                0.000029398148148,

                0.041666666,
                0.000694444444,
                0.00001157407407,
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

            // NULL and unlisted values get 1.0, so they behave as inches per day.
            return 1.0;
        }

    }
}
