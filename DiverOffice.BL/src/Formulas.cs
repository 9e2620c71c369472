/*
 * Static water-related formulas: gravity from latitude and altitude, fresh and saline water
 * density from temperature, altitude correction of pressure, conversion between conductivity and
 * specific conductivity, and salinity from specific conductivity by table interpolation.
 * ConvertConductivityToSalinity chains these steps. It converts its inputs to °C and mS/cm and
 * compensates Normal conductivity to a reference of 25 using coefficient 1.91. It then
 * interpolates salinity from the table.
 */
using System;

namespace DiverOffice.BL
{
    public static class Formulas
    {
        /// <summary>
        /// GetPressureAtAltitude writes this same factor as a literal, so changing the constant
        /// does not change that method.
        /// </summary>
        public const double glbBaroPressureElevationCorrection = 0.00011857591;

        public static double ConvertConductivityToSalinity(ValueUnit conductivity, ValueUnit temperature, ConductivityType conductivityType)
        {
            // Any conductivity type other than Normal is passed to GetSalinity without temperature
            // compensation.
            ValueUnit valueUnit = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(temperature, "°C", ParameterType.Temperature);
            ValueUnit valueUnit1 = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(conductivity, "mS/cm", ParameterType.Conductivity);
            double value = valueUnit1.Value;
            if (conductivityType == ConductivityType.Normal)
            {
                value = Formulas.GetSpecificConductivityFromConductivity(valueUnit1.Value, valueUnit.Value, 25, 1.91);
            }
            return Formulas.GetSalinity(value);
        }

        public static double GetGravity(double latitude, double altitudeInMeter)
        {
            // Converts degrees to radians (pi/180). Example: latitude 0 and altitude 0 give
            // 9.780318, and each 1000 m of altitude lowers the result by 0.003085.
            double latitudeInRadians = 0.017453292519943295 * latitude;
            double sinLatitudeSquared = Math.Sin(latitudeInRadians) * Math.Sin(latitudeInRadians);
            double sinTwiceLatitudeSquared = Math.Sin(2 * latitudeInRadians) * Math.Sin(2 * latitudeInRadians);
            return 9.780318 * (1 + 0.0053024 * sinLatitudeSquared - 0.0000058 * sinTwiceLatitudeSquared) - 0.000003085 * altitudeInMeter;
        }

        public static double GetWaterDensity(double temperature)
        {
            // A fifth-order polynomial in temperature; at temperature 0 it returns 999.842594.
            return 999.842594 + (0.06793952 * temperature) - (0.00909529 * Math.Pow(temperature, 2)) + (0.0001001685 * Math.Pow(temperature, 3)) - (0.000001120083 * Math.Pow(temperature, 4)) + (0.000000006536332 * Math.Pow(temperature, 5));
        }

        /// <summary>
        /// Extension method on the temperature. The salinity terms are added to the fresh-water
        /// density, and every term is multiplied by a power of salinity, so salinity 0 returns the
        /// same value as the one-argument overload.
        /// </summary>
        public static double GetWaterDensity(this double temperature, double salinity)
        {
            return Formulas.GetWaterDensity(temperature) + (0.824493 + (temperature * (-0.0040899 + (temperature * (0.000076438 + (temperature * (-0.00000082467 + 0.0000000053675 * temperature))))))) * salinity + (-0.00572466 + temperature * (0.00010227 + -0.0000016546 * temperature)) * Math.Pow(salinity, 1.5) + 0.00048314 * salinity * salinity;
        }

        public static double GetPressureAtAltitude(double pressureSeaLevel, double altitude)
        {
            // Linear correction: altitude 1000 gives (1 - 0.11857591) * p, about 0.8814 of the
            // sea-level pressure.
            return (1 - 0.00011857591 * altitude) * pressureSeaLevel;
        }

        public static double GetSpecificConductivityFromConductivity(double conductivity, double temperature, double referenceTemperature, double temperatureCorrectionCoefficient)
        {
            // At the reference temperature this returns the conductivity unchanged. Example: 10 at
            // 35 with reference 25 and coefficient 1.91 gives 1000 / 119.1, about 8.396.
            return 100 * conductivity / (100 + temperatureCorrectionCoefficient * (temperature - referenceTemperature));
        }

        public static double GetConductivityFromSpecificConductivity(double specificConductivity, double temperature, double referenceTemperature, double temperatureCorrectionCoefficient)
        {
            // Inverse of GetSpecificConductivityFromConductivity: 8.396 at 35 with the same
            // reference and coefficient gives back about 10.
            return specificConductivity * (100 + temperatureCorrectionCoefficient * (temperature - referenceTemperature)) / 100;
        }

        public static double GetSalinity(double specConductivity)
        {
            // Rows are (specific conductivity, salinity) pairs sorted by conductivity, and
            // interpolation relies on that order.
            double[,] salinityTable = new double[,] { { 0, 0 }, { 0.1, 0.046 }, { 0.3, 0.142 }, { 0.5, 0.24 }, { 0.7, 0.34 }, { 1, 0.492 }, { 2, 1.016 }, { 3.8, 2.001 }, { 5, 2.679 }, { 7, 3.836 }, { 9, 5.022 }, { 11, 6.233 }, { 13, 7.464 }, { 15, 8.714 }, { 17, 9.981 }, { 20, 11.911 }, { 23, 13.873 }, { 26, 15.865 }, { 29, 17.885 }, { 32, 19.931 }, { 35, 22.003 }, { 38, 24.099 }, { 41, 26.22 }, { 44, 28.364 }, { 47, 30.532 }, { 50, 32.722 }, { 53, 34.935 }, { 56, 37.172 }, { 59, 39.43 }, { 62, 41.712 }, { 65, 44.016 }, { 300, 295.718 } };
            int index = 1;
            // Length counts every element of the 2-D array, so Length / 2 is the row count. The
            // loop stops at the first row whose conductivity exceeds the input, or at the last
            // row.
            while ((index < salinityTable.Length / 2 - 1) && salinityTable[index, 0] <= specConductivity)
            {
                index++;
            }
            double salinity;
            // Inputs above 300 return 295.718, the last salinity in the table; inputs between 65
            // and 300 interpolate on the final segment. Example with input 0.2: index stops at 2,
            // slope = (0.142 - 0.046) / (0.3 - 0.1) = 0.48, and the result is (0.2 - 0.3) * 0.48 +
            // 0.142 = 0.094.
            if ((salinityTable[index - 1, 0] != salinityTable[index, 0]) && !(specConductivity > 300))
            {
                double slope = ((salinityTable[index, 1] - salinityTable[index - 1, 1]) / (salinityTable[index, 0] - salinityTable[index - 1, 0]));
                salinity = (specConductivity - salinityTable[index, 0]) * slope + salinityTable[index, 1];
            }
            else
            {
                salinity = 295.718;
            }
            return salinity;
        }
    }
}
