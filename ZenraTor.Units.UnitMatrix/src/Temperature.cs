/*
 * Converts temperatures among Celsius, Kelvin and Fahrenheit with direct formulas rather than
 * multipliers, because the scales differ by offsets as well as by size. GetConvert picks one of
 * six pairwise methods by the source and target units, and the two Kelvin–Fahrenheit methods chain
 * through Celsius.
 */
namespace ZenraTor.Units.UnitMatrix
{
    public class Temperature
    {
        public enum UnitName { NULL, Celcius, Kelvin, Fahrenheit,
            C = Celcius, K = Kelvin, F = Fahrenheit };

        public static double Celcius2Fahrenheit(double nValue)
        {
            // Example: 100 gives 100 * 9 / 5 + 32 = 212.
            return (nValue * 9.0) / 5.0 + 32.0;
        }

        public static double Celcius2Kelvin(double nValue)
        {
            return nValue + 273.15;
        }

        public static double Fahrenheit2Celcius(double nValue)
        {
            // Subtracting 32 before scaling inverts Celcius2Fahrenheit; 212 gives 180 * 5 / 9 =
            // 100.
            return ((nValue - 32.0)) * 5.0 / 9.0;
        }

        public static double Fahrenheit2Kelvin(double nValue)
        {
            // Goes through Celsius: 32 becomes 0, then 273.15.
            return Celcius2Kelvin(Fahrenheit2Celcius(nValue));
        }

        public static double GetConvert(double nValue, UnitName eUnitNameFrom, UnitName eUnitNameTo)
        {
            if (UnitName.Celcius == eUnitNameFrom && UnitName.Fahrenheit == eUnitNameTo)
            {
                return Celcius2Fahrenheit(nValue);
            }
            else if (UnitName.Fahrenheit == eUnitNameFrom && UnitName.Celcius == eUnitNameTo)
            {
                return Fahrenheit2Celcius(nValue);
            }
            else if (UnitName.Celcius == eUnitNameFrom && UnitName.Kelvin == eUnitNameTo)
            {
                return Celcius2Kelvin(nValue);
            }
            else if (UnitName.Kelvin == eUnitNameFrom && UnitName.Celcius == eUnitNameTo)
            {
                return Kelvin2Celcius(nValue);
            }
            else if (UnitName.Fahrenheit == eUnitNameFrom && UnitName.Kelvin == eUnitNameTo)
            {
                return Fahrenheit2Kelvin(nValue);
            }
            else if (UnitName.Kelvin == eUnitNameFrom && UnitName.Fahrenheit == eUnitNameTo)
            {
                return Kelvin2Fahrenheit(nValue);
            }
            // Same-unit pairs, NULL and any other unmatched combination return the value
            // unchanged.
            return nValue;
        }

        public static double Kelvin2Celcius(double nValue)
        {
            return nValue - 273.15;
        }

        public static double Kelvin2Fahrenheit(double nValue)
        {
            // For 273.15 this gives 0 Celsius and then 32.
            return Celcius2Fahrenheit(Kelvin2Celcius(nValue));
        }
    }
}
