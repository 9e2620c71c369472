/*
 * Converts measurement values between units for the business layer by forwarding to the Pressure,
 * Length, Temperature, Conductivity and Flowman converters, and tests whether a unit string names
 * a given pressure or conductivity unit. The methods keyed by ParameterType use one switch to pick
 * the converter. The application-unit methods add GetApplicationUnit to that switch.
 * GetApplicationUnit reads the current selections from the ApplicationUnitController singleton on
 * every call, so a newly chosen unit applies to the next conversion. When a parameter type has no
 * application unit, the value is returned unchanged. The class keeps no state of its own.
 */
using ZenraTor.Units.UnitConverter;
using PressureUnit = ZenraTor.Units.UnitMatrix.Pressure.UnitName;
using ConductivityUnit = ZenraTor.Units.UnitMatrix.Conductivity.UnitName;

namespace DiverOffice.BL
{
    /// <summary>
    /// Unit conversions of the business layer: wraps the unit converters (ZenraTor.Units.UnitConverter)
    /// and converts between a unit and the application unit selected for a parameter type.
    /// </summary>
    public static class UnitConvertWrapper
    {
        #region Unit names

        /// <summary>
        /// Each name property reads the matching converter constant on every access, so callers get
        /// exactly the strings those converters accept as unit arguments.
        /// </summary>
        public static string CMH2O => Pressure.CMH2O;

        public static string MH2O => Pressure.MH2O;

        public static string FEET_H2O => Pressure.FEET_H2O;

        public static string Meter => Length.Meter;

        public static string Feet => Length.Feet;

        public static string CELSIUS => Temperature.Celsius;

        #endregion

        #region Unit checks

        /// <summary>
        /// Every pressure check goes through IsPressureUnit, so a null unit gives false and
        /// surrounding spaces are ignored. UnitIsMeter and UnitIsFeet compare against the pressure
        /// unit list, not the Length converter.
        /// </summary>
        public static bool UnitIsMeter(string unit) => IsPressureUnit(unit, PressureUnit.Meter);

        public static bool UnitIsCentiMeter(string unit) => IsPressureUnit(unit, PressureUnit.Centimeter);

        public static bool UnitIsDeciMeter(string unit) => IsPressureUnit(unit, PressureUnit.Decimeter);

        public static bool UnitIsMiliMeter(string unit) => IsPressureUnit(unit, PressureUnit.Millimeter);

        public static bool UnitIsInch(string unit) => IsPressureUnit(unit, PressureUnit.Inch);

        public static bool UnitIsFeet(string unit) => IsPressureUnit(unit, PressureUnit.Feet);

        public static bool UnitIsBar(string unit) => IsPressureUnit(unit, PressureUnit.Bar);

        public static bool UnitIsMiliBar(string unit) => IsPressureUnit(unit, PressureUnit.MilliBar);

        public static bool UnitIsPascal(string unit) => IsPressureUnit(unit, PressureUnit.Pascal);

        public static bool UnitIsKiloPascal(string unit) => IsPressureUnit(unit, PressureUnit.KiloPascal);

        public static bool UnitIsHectoPascal(string unit) => IsPressureUnit(unit, PressureUnit.HectoPascal);

        public static bool UnitIsPoundPerSquareInch(string unit) => IsPressureUnit(unit, PressureUnit.PoundPerSquareInch);

        public static bool UnitIsPoundPerSquareFeet(string unit) => IsPressureUnit(unit, PressureUnit.PoundPerSquareFeet);

        public static bool UnitIsTonPerSquareFeet(string unit) => IsPressureUnit(unit, PressureUnit.TonPerSquareFeet);

        public static bool UnitIsAtmosphere(string unit) => IsPressureUnit(unit, PressureUnit.Atmosphere);

        public static bool UnitIsInch_HG(string unit) => IsPressureUnit(unit, PressureUnit.InchHg);

        public static bool UnitIsMilimeter_HG(string unit) => IsPressureUnit(unit, PressureUnit.MillimeterHg);

        /// <summary>
        /// The conductivity checks follow the same rule through IsConductivityUnit: null gives
        /// false and the string is trimmed before lookup.
        /// </summary>
        public static bool UnitIsMilliSiemensPerCentimeter(string unit) => IsConductivityUnit(unit, ConductivityUnit.MilliSiemensPerCentimeter);

        public static bool UnitIsMicroSiemensPerCentimeter(string unit) => IsConductivityUnit(unit, ConductivityUnit.MicroSiemensPerCentimeter);

        public static bool UnitIsSiemensPerMeter(string unit) => IsConductivityUnit(unit, ConductivityUnit.SiemensPerMeter);

        /// <summary>
        /// Unlike the other checks, this one passes the string to Temperature.UnitIsCelsius as
        /// given, without the null guard or Trim used by IsPressureUnit.
        /// </summary>
        public static bool UnitIsCelsius(string unit) => Temperature.UnitIsCelsius(unit);

        private static bool IsPressureUnit(string unit, PressureUnit pressureUnit)
        {
            // The null test short-circuits before Trim can throw. The trimmed string is mapped to
            // a pressure enum value and compared, so a unit with a trailing space matches the same
            // enum value as one without it.
            return unit != null && Pressure.GetPressureeNumUnitName(unit.Trim()) == pressureUnit;
        }

        private static bool IsConductivityUnit(string unit, ConductivityUnit conductivityUnit)
        {
            return unit != null && Conductivity.GetConductivityeNumUnitName(unit.Trim()) == conductivityUnit;
        }

        #endregion

        #region Conversions between two units

        public static double ConvertPressure(double value, string fromUnit, string toUnit)
        {
            return Pressure.Convert(value, fromUnit, toUnit);
        }

        public static double ConvertLength(double value, string fromUnit, string toUnit)
        {
            return Length.Convert(value, fromUnit, toUnit);
        }

        public static double? ConvertLength(double? value, string fromUnit, string toUnit)
        {
            // A null value stays null without calling the converter, so missing lengths pass
            // through a conversion unchanged.
            return value.HasValue ? Length.Convert(value.Value, fromUnit, toUnit) : (double?)null;
        }

        public static double ConvertConductivity(double value, string fromUnit, string toUnit)
        {
            return Conductivity.Convert(value, fromUnit, toUnit);
        }

        /// <summary>
        /// The CMH2O and centimetre helpers fix one side of the conversion, so a value can be
        /// brought to a common unit and then returned with the matching From method.
        /// </summary>
        public static double ConvertPressureToCMH2O(double value, string unit)
        {
            return Pressure.Convert(value, unit, CMH2O);
        }

        public static double ConvertPressureFromCMH2O(double value, string unit)
        {
            return Pressure.Convert(value, CMH2O, unit);
        }

        public static double ConvertLengthToCM(double value, string unit)
        {
            return Length.Convert(value, unit, Length.CentiMeter);
        }

        public static double ConvertLengthFromCM(double value, string unit)
        {
            return Length.Convert(value, Length.CentiMeter, unit);
        }

        public static double ConvertLengthToFT(double value, string unit)
        {
            // Feet here is the property above, which reads Length.Feet, so the target is the
            // Length converter's feet unit.
            return Length.Convert(value, unit, Feet);
        }

        public static double ConvertTemperatureToCelsius(double value, string unit)
        {
            return Temperature.Convert(value, unit, CELSIUS);
        }

        /// <summary>
        /// Converts a value between two units of the kind of unit that the parameter type measures.
        /// </summary>
        public static double ConvertValueFromSourceToDestination(double value, string fromUnit, string toUnit, ParameterType parameterType)
        {
            // The three pressure kinds share one converter, as do the two temperature kinds, and
            // Length shares one with Altitude. Any other type, Intergrator included, reaches
            // default, and the value comes back unchanged whatever the two units say.
            switch (parameterType)
            {
                case ParameterType.DiverPressure:
                case ParameterType.CompensatedPressure:
                case ParameterType.BaroPressure:
                    return Pressure.Convert(value, fromUnit, toUnit);
                case ParameterType.Temperature:
                case ParameterType.AirTemperature:
                    return Temperature.Convert(value, fromUnit, toUnit);
                case ParameterType.Conductivity:
                    return Conductivity.Convert(value, fromUnit, toUnit);
                case ParameterType.Length:
                case ParameterType.Altitude:
                    return Length.Convert(value, fromUnit, toUnit);
                case ParameterType.Flowman:
                    return Flowman.Convert(value, fromUnit, toUnit);
                default:
                    return value;
            }
        }

        #endregion

        #region Conversions to and from the application units

        /// <summary>
        /// Converts a value in the given unit into the application unit of the parameter type.
        /// </summary>
        public static ValueUnit ConvertValueUnitToApplicationUnit(double value, string unit, ParameterType parameterType)
        {
            // Without an application unit for the type, the value keeps its original unit string
            // and is not converted.
            ApplicationUnit applicationUnit = GetApplicationUnit(parameterType);
            if (applicationUnit == null)
            {
                return new ValueUnit(value, unit);
            }

            // The application unit's ExportName is the conversion target, and the result is paired
            // with the ApplicationUnit object itself rather than with a unit string.
            return new ValueUnit(ConvertValueFromSourceToDestination(value, unit, applicationUnit.ExportName, parameterType), applicationUnit);
        }

        public static ValueUnit ConvertValueUnitToApplicationUnit(ValueUnit valueUnit, ParameterType parameterType)
        {
            if (valueUnit == null)
            {
                return null;
            }

            // The ValueUnit is converted from its ExportUnit. A null input gives null instead of
            // throwing.
            return ConvertValueUnitToApplicationUnit(valueUnit.Value, valueUnit.ExportUnit, parameterType);
        }

        /// <summary>
        /// Converts a value in the application unit of the parameter type into the given unit.
        /// </summary>
        public static double ConvertValueUnitFromApplicationUnit(double value, string unit, ParameterType parameterType)
        {
            // This mirrors ConvertValueUnitToApplicationUnit: the application unit's ExportName is
            // the source, and without one the value is returned untouched.
            ApplicationUnit applicationUnit = GetApplicationUnit(parameterType);
            if (applicationUnit == null)
            {
                return value;
            }

            return ConvertValueFromSourceToDestination(value, applicationUnit.ExportName, unit, parameterType);
        }

        public static ValueUnit ConvertValueUnitFromApplicationUnit(ValueUnit valueUnit, string unit, ParameterType parameterType)
        {
            if (valueUnit == null)
            {
                return null;
            }

            // This overload never consults the application unit. It converts from the ValueUnit's
            // own ExportUnit to the given unit and labels the result with that unit string.
            return new ValueUnit(ConvertValueFromSourceToDestination(valueUnit.Value, valueUnit.ExportUnit, unit, parameterType), unit);
        }

        private static ApplicationUnit GetApplicationUnit(ParameterType parameterType)
        {
            // Flowman and Intergrator both map to FlowmanUnit. Types not listed give null, which
            // the callers treat as no conversion.
            ApplicationUnitSelections units = ApplicationUnitController.GetInstance().CurrentApplicationUnits;
            switch (parameterType)
            {
                case ParameterType.DiverPressure:
                case ParameterType.CompensatedPressure:
                case ParameterType.BaroPressure:
                    return units.DiverPressureUnit;
                case ParameterType.Temperature:
                case ParameterType.AirTemperature:
                    return units.TemperatureUnit;
                case ParameterType.Conductivity:
                    return units.ConductivityUnit;
                case ParameterType.Length:
                    return units.LengthUnit;
                case ParameterType.Altitude:
                    return units.AltitudeUnit;
                case ParameterType.Flowman:
                case ParameterType.Intergrator:
                    return units.FlowmanUnit;
                default:
                    return null;
            }
        }

        #endregion
    }
}
