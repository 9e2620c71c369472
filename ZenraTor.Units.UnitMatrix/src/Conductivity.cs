/*
 * Converts conductivity values by scaling through siemens per meter: GetConvert gets a factor for
 * each unit from GetMultiplier, multiplies the value into the base unit and then divides by the
 * target unit's factor.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Conductivity
    {
        public enum UnitName { NULL, MilliSiemensPerCentimeter, MicroSiemensPerCentimeter, SiemensPerMeter,
            mScm = MilliSiemensPerCentimeter, µScm = MicroSiemensPerCentimeter, Sm = SiemensPerMeter };
        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);

            // For 1 mS/cm to µS/cm this gives 1 * 0.1 / 0.0001 = 1000.
            return (nValue * nFrom / nTo);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            UnitName[] oArrayUnit = { UnitName.SiemensPerMeter,
                                          UnitName.MilliSiemensPerCentimeter,
                                          UnitName.MicroSiemensPerCentimeter };

            double[] oArrayMultiplier =
            {
                1.0,
                0.1,
                0.0001,
            };
            int nCount = oArrayUnit.Length;

            for (int i = 0; i < nCount; i++)
            {
                if (eUnitName == oArrayUnit[i])
                {
                    return oArrayMultiplier[i];
                }
            }
            // NULL and any unit not in the table fall back to 1.0, so they act as siemens per
            // meter.
            return 1.0;
        }

    }
}
