/*
 * Converts volumetric flow rates among cubic meters, US gallons, liters and cubic feet per second,
 * minute, hour or day. GetMultiplier returns how many of a unit equal one cubic meter per second.
 * GetConvert divides the value by the source factor to reach that base and multiplies by the
 * target factor.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class VolumePerTime
    {
        public enum UnitName
        {
            NULL,
            CubicMetersPerSecond,
            CubicMetersPerMinute,
            CubicMetersPerHour,
            CubicMetersPerDay,

            USGallonsPerSecond,
            USGallonsPerMinute,
            USGallonsPerHour,
            USGallonsPerDay,

            LitersPerSecond,
            LitersPerMinute,
            LiterPerHour,
            LitersPerDay,

            CubicFeetPerSecond,
            CubicFeetPerMinute,
            CubicFeetPerHour,
            CubicFeetPerDay
        };

        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 2 liters per second to cubic meters per second: 2 * 1.0 / 1000.0 = 0.002.
            return (nValue * nTo / nFrom);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // The two arrays are parallel by index, so adding a unit means inserting its factor at
            // the matching position.
            UnitName[] oArrayUnit = { UnitName.CubicMetersPerSecond,
                                          UnitName.CubicMetersPerMinute,
                                          UnitName.CubicMetersPerHour,
                                          UnitName.CubicMetersPerDay,

                                          UnitName.USGallonsPerSecond,
                                          UnitName.USGallonsPerMinute,
                                          UnitName.USGallonsPerHour,
                                          UnitName.USGallonsPerDay,

                                          UnitName.LitersPerSecond,
                                          UnitName.LitersPerMinute,
                                          UnitName.LiterPerHour,
                                          UnitName.LitersPerDay,

                                          UnitName.CubicFeetPerSecond,
                                          UnitName.CubicFeetPerMinute,
                                          UnitName.CubicFeetPerHour,
                                          UnitName.CubicFeetPerDay   };

            // Each group takes its per-second factor and multiplies by 60, 3600 or 86400 for
            // minute, hour and day; for liters 1000.0 becomes 60000.0, 3600000.0 and 86400000.0.
            double[] oArrayMultiplier =
            {
                1.0,
                60.0,
                3600.0,
                86400.0,

                264.17204,
                15850.322,
                951019.33,
                22824464.0213536,

                1000.0,
                60000.0,
                3600000.0,
                86400000.0,

                35.314667,
                2118.88,
                127132.8,
                3051187.2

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

            // NULL and unlisted values get 1.0 and behave as cubic meters per second.
            return 1.0;
        }
    }
}
