using System;

namespace DiverOffice.BL
{
    class DynamicDensityCompensation
    {
        public enum ConductivityType
        {
            True = 1,
            Specific = 2
        }

        const double GRAVITY = 9.80665;    // m/s2
        const double DENSITY = 1000.0;     // kg/m3

        static readonly double a0 = 999.8434;
        static readonly double a1 = 0.06740015;
        static readonly double a2 = -0.00901825;
        static readonly double a3 = 9.653555e-05;
        static readonly double a4 = -1.087056e-06;
        static readonly double a5 = 8.035684e-09;
        static readonly double a6 = -2.655749e-11;
        static readonly double b0 = 0.824493;
        static readonly double b1 = -4.08990e-3;
        static readonly double b2 = 7.64380e-5;
        static readonly double b3 = -8.24670e-7;
        static readonly double b4 = 5.38750e-9;
        static readonly double c0 = -5.72466e-3;
        static readonly double c1 = 1.02270e-4;
        static readonly double c2 = -1.65460e-6;
        static readonly double d0 = 4.83140e-4;
        static readonly double m = 1.91; //Uniform slope in conductivity/temperature (%/C)

        /// <summary>
        /// Calculates Hydrostatic Water Level from pressure, temperature and conductivity
        /// </summary>
        public static double CalculateWaterLevelDynamicDensityCompensated(double pressure, double temperature, double conductivity, double elevation, double latitude)
        {
            double waterLevel = 9.9e+100;
            double temperatureC = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(temperature, "°C", ParameterType.Temperature);
            double conductivityMscm = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(conductivity, "mS/cm", ParameterType.Conductivity);
            if (temperatureC >= -2 && temperatureC <= 35 && conductivityMscm <= 65)
            {
                double salinity = ConvertConductivityToSalinity(conductivityMscm, temperatureC, ConductivityType.Specific);
                // In PSU : Practical Salinity Scale (1978)
                double gravity = CaculateGravityWithLatitudeElevation(latitude, elevation);
                double density = CalculateWaterDensity(temperatureC, salinity);
                waterLevel = 9806.65 * pressure / (density * gravity);
            }
            return waterLevel;
        }

        /// <summary>
        /// Calculates Water Density from salinity (psu) and temperature (degrees Celcius)
        /// Reference: TEOS-10 & the Practical Salinity Scale (1978)
        /// </summary>
        public static double CalculateWaterDensity(double temperatureInCelsius, double salinity)
        {
            if (salinity == 0)
            {
                return CaculateTemperatureDependentDensity(temperatureInCelsius);
            }
            else
            {
                return CaculateTemperatureDependentDensity(temperatureInCelsius) + CaculateTemperatureSalinityDependentDensity(temperatureInCelsius, salinity);
            }
        }

        /// <summary>
        /// Convert True to Specific Conductance
        /// </summary>
        public static double ConvertConductivityToSpecificConductivity(double conductivity, double temperatureInCelsius, double referenceTemperature)
        {
            return 100 * conductivity / (100 + m * (temperatureInCelsius - referenceTemperature));
        }

        /// <summary>
        /// Convert Specific to True Conductance
        /// </summary>
        public static double ConvertSpecificConductivityToConductivity(double specificConductivity, double temperatureInCelsius, double referenceTemperature)
        {
            return specificConductivity * (100 + m * (temperatureInCelsius - referenceTemperature)) / 100;
        }

        /// <summary>
        /// Converts electrical conductivity values in mS/cm to Salinity in PSU
        /// </summary>
        public static double ConvertConductivityToSalinity(ValueUnit conductivity, ValueUnit temperature, ConductivityType conductivityType)
        {
            ValueUnit temperatureC = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(temperature, "°C", ParameterType.Temperature);
            ValueUnit conductivityMscm = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(conductivity, "mS/cm", ParameterType.Conductivity);
            return ConvertConductivityToSalinity(conductivityMscm.Value, temperatureC.Value, conductivityType);
        }

        private static double ConvertConductivityToSalinity(double conductivity, double temperature, ConductivityType conductivityType)
        {
            if (conductivityType == ConductivityType.True)
            {
                conductivity = DynamicDensityCompensation.ConvertConductivityToSpecificConductivity(conductivity, temperature, 25);   //Calculate Specific Conductance From True Conductivity
            }
            return ConductivityToSalinity(conductivity);
        }

        private static double ConductivityToSalinity(double specConductivity)
        {
            double[,] conductivityListData ={{0,0}, //Data from the Practical Salinity Scale 1978.
                {0.1,0.046}, //The conductivity ratio is the ratio of specific conductivity to the constant KPS, the specific conductivity of a Standard Potassium Chloride solution.
                {0.3,0.142}, //The EOS-80 conductivity ratio is defined so that Salinity=35 at conductivity ratio=1, which is the definition of KPS.
                {0.5,0.24},
                {0.7,0.34},
                {1,0.492},
                {2,1.016},
                {3.8,2.001},
                {5,2.679},
                {7,3.836},
                {9,5.022},
                {11,6.233},
                {13,7.464},
                {15,8.714},
                {17,9.981},
                {20,11.911},
                {23,13.873},
                {26,15.865},
                {29,17.885},
                {32,19.931},
                {35,22.003},
                {38,24.099},
                {41,26.22},
                {44,28.364},
                {47,30.532},
                {50,32.722},
                {53,34.935},
                {56,37.172},
                {59,39.43},
                {62,41.712},
                {65,44.016},
                {300,295.718}
            };
            int index = 0;
            specConductivity = Math.Max(specConductivity, 0);
            while (index < (conductivityListData.Length / 2 - 2) && (conductivityListData[index, 0] <= specConductivity))
            {
                index = index + 1;
            }
            if (conductivityListData[index + 1, 0] == conductivityListData[index, 0] || specConductivity > 65)
            { //Can't do a linear regression if they are equal!
                return 9.9e+100;
            }
            else
            {
                //  Linear Regression
                double slope = (conductivityListData[index, 1] - conductivityListData[index - 1, 1]) / (conductivityListData[index, 0] - conductivityListData[index - 1, 0]);
                return ((specConductivity - conductivityListData[index, 0]) * slope) + conductivityListData[index, 1];
            }
        }

        /// <summary>
        /// Calculates Gravity (m/s2) from latitude (degrees) and elevation/depth (meters)
        /// Reference: TEOS-10
        /// </summary>
        public static double CaculateGravityWithLatitudeElevation(double latitude, double elevation)
        {
            double elevationMeter = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(elevation, "m", ParameterType.Length);
            if (latitude == 0)
                latitude = 45.50684482056634; //According to TEOS10,45.5 lat should be used when no lat is given, this is what this value is here.
            double latitudeRads = latitude * Math.PI / 180;
            return 9.7803184 * (1 + 5.3024 * Math.Pow(10, -3) * Math.Pow(Math.Sin(latitudeRads), 2) - 5.8 * Math.Pow(10, -6) * Math.Pow(Math.Sin(2 * latitudeRads), 2)) - 3.086 * Math.Pow(10, -6) * elevationMeter;
        }

        private static double CaculateTemperatureDependentDensity(double T)
        {
            return a0 + (a1 + (a2 + (a3 + (a4 + (a5 + a6 * T) * T) * T) * T) * T) * T;
        }

        private static double CaculateTemperatureSalinityDependentDensity(double T, double S)
        {
            return (b0 + (b1 + (b2 + (b3 + b4 * T) * T) * T) * T) * S + (c0 + (c1 + c2 * T) * T) * S * Math.Sqrt(S) + d0 * S * S;
        }

    }
}
