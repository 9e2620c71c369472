/*
 * Converts values between the units of UnitName through one multiplier per unit: GetConvert
 * fetches both multipliers from GetMultiplier, multiplies by the source one and divides by the
 * target one. Meter3_Day has multiplier 1.0, so each multiplier is how many m³/day one unit is. A
 * unit missing from the table, such as NULL, counts as 1.0.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Flowman
    {
        public enum UnitName
        {
            NULL,
            Meter3,
            Meter3_Day,
            Feet3_Day,
            Meter3_Second,
            Feet3_Second,
            Liter_Day,
            Liter_Minute,
            Liter_Second,
            Meter3_Minute,
            Feet3_Minute,
            Gallon_Minute,
            Gallon_Day,
            /// <summary>
            /// The short names are aliases with the same underlying values as the long names, so
            /// GetMultiplier finds them through the long-name entries.
            /// </summary>
            M3 = Meter3, M3d = Meter3_Day, FT3d = Feet3_Day, M3s = Meter3_Second, FT3s = Feet3_Second, LPD = Liter_Day, LPM = Liter_Minute, LPS = Liter_Second,
            M3min = Meter3_Minute, FT3min = Feet3_Minute, GPM = Gallon_Minute, GPD = Gallon_Day
        };
        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // Worked: 1 L/s to m³/d gives 1 × 86.4 / 1.0 = 86.4, and the reverse divides by 86.4.
            return (nValue * nFrom / nTo);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // oArrayUnit and oArrayMultiplier are parallel: entry i of one pairs with entry i of
            // the other, so their order and lengths must change together.
            UnitName[] oArrayUnit = { UnitName.Meter3_Day, UnitName.Meter3 , 
                                          UnitName.Feet3_Day , UnitName.Meter3_Second ,
                                          UnitName.Feet3_Second , UnitName.Liter_Day ,
                                          UnitName.Liter_Minute , UnitName.Liter_Second ,
                                          UnitName.Meter3_Minute, UnitName.Feet3_Minute,
                                          UnitName.Gallon_Minute ,UnitName.Gallon_Day};

            double[] oArrayMultiplier =
            {
                1.0,
                0.04166666667,
                0.02831684659,
                86400,
                2446.575546,
                0.001,
                1.44,
                86.4,
                1440,
                40.77625909,
                5.450035243,
                0.003784746697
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

            return 1.0;
        }
    }
}
