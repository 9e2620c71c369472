/*
 * Converts lengths by scaling through meters: GetMultiplier maps each unit to its size in meters,
 * and GetConvert multiplies the value into meters and divides by the target unit's size.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Length
    {
        public enum UnitName { NULL, Meter, Centimeter, Decimeter, Millimeter, Feet, Inch, Mile, Kilometer,
            M = Meter, CM = Centimeter, DM = Decimeter, mm = Millimeter, ft = Feet, In = Inch, mi = Mile, km = Kilometer };
        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 5 km to meters: 5 * 1000.0 / 1.0 = 5000.
            return (nValue * nFrom / nTo);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // The unit and multiplier arrays are parallel, so a unit added to one needs its factor
            // at the same index in the other; unlisted values, NULL included, get 1.0 and act as
            // meters.
            UnitName[] oArrayUnit = { UnitName.Meter, UnitName.Centimeter, UnitName.Decimeter, 
                                          UnitName.Millimeter, UnitName.Inch, UnitName.Feet ,
                                          UnitName.Kilometer, UnitName.Mile};

            double[] oArrayMultiplier =
            {
                1.0, 0.01, 0.1, 0.001, 0.0254, 0.30479999796, 1000.0 , 1609.344
            };
            int nCount = oArrayUnit.Length;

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
