/*
 * Converts concentrations between milligrams and micrograms per liter by scaling through
 * milligrams per liter, using factors that GetMultiplier looks up by unit.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Oxygen
    {
        public enum UnitName { NULL, Milligram_Liter, Microgram_Liter };
        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 2 mg/L to µg/L: 2 * 1.0 / 0.001 = 2000; NULL gets factor 1.0 and so behaves like
            // mg/L.
            return (nValue * nFrom / nTo);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            UnitName[] oArrayUnit = { UnitName.Milligram_Liter, UnitName.Microgram_Liter };

            double[] oArrayMultiplier =
            {
                1.0, 0.001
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
