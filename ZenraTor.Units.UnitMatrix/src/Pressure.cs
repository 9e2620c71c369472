/*
 * Converts a pressure value between the units of UnitName through one multiplier per unit, each
 * giving the size of that unit in Meter (Meter 1.0, Centimeter 0.01, Bar about 10.197). GetConvert
 * returns the value unchanged for equal units, and otherwise multiplies by the source multiplier
 * and divides by the target one. A unit missing from the table, such as NULL, counts as 1.0, the
 * same as Meter.
 */
using System;

namespace ZenraTor.Units.UnitMatrix
{
    public class Pressure
    {
        public enum UnitName { NULL, Meter, Centimeter,Decimeter, Millimeter, Feet, Inch, Bar, MilliBar, Pascal ,KiloPascal , HectoPascal , PoundPerSquareInch , PoundPerSquareFeet , TonPerSquareFeet , Atmosphere , InchHg, MillimeterHg,
            M = Meter, CM = Centimeter, DM = Decimeter, MM = Millimeter, FT = Feet, In = Inch, bar = Bar, mbar = MilliBar, Pa = Pascal, kPa = KiloPascal, hPa = HectoPascal,
            psi = PoundPerSquareInch, psf = PoundPerSquareFeet, tsf = TonPerSquareFeet, atm = Atmosphere, inchHg = InchHg, mmHg = MillimeterHg };
        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            // Aliases share values with their long names, so psi against PoundPerSquareInch also
            // takes this shortcut and skips the floating-point round trip.
            if (eUnitNameFrom.Equals(eUnitNameTo))
            {
                return nValue;
            }
            double nFrom = GetMultiplier(eUnitNameFrom);
            double nTo = GetMultiplier(eUnitNameTo);
            // Worked: 2 bar to kPa is 2 × 10.197162 / 0.1019716, which is about 200.
            return (nValue * nFrom / nTo);
        }

        static double GetMultiplier(UnitName eUnitName)
        {
            // Inch comes before Feet here, unlike in the enum; only the index pairing with
            // oArrayMultiplier matters.
            UnitName[] oArrayUnit = { UnitName.Meter, UnitName.Centimeter, UnitName.Decimeter, UnitName.Millimeter, UnitName.Inch, UnitName.Feet, UnitName.Bar, UnitName.MilliBar, UnitName.Pascal, UnitName.KiloPascal, UnitName.HectoPascal, UnitName.PoundPerSquareInch, UnitName.PoundPerSquareFeet, UnitName.TonPerSquareFeet, UnitName.Atmosphere, UnitName.InchHg, UnitName.MillimeterHg };

            double[] oArrayMultiplier =
            {
                1.0,
                1.0E-2,
                0.1,
                1.0E-3,
                2.54E-2,
                0.3048,
                10.197162129779282000,
                1.0197162129779282000E-2,
                1.0197162129779283000E-4,
                0.10197162129779283000,
                1.0197162129779282000E-2,
                0.7030695796391594000,
                4.8824276363830502000E-3,
                10.763909934030000000,
                0.10332274527998859000E2,
                34.531557667501142000E-2,
                13.595101000000000000E-3,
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
