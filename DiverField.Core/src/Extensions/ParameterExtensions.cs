/*
 * Helpers on the domain Parameter. They find parameters by their type, pick the name written for a
 * parameter in MON file output, and build ValueUnit objects for range and reference that carry an
 * export unit chosen from ApplicationSettings by parameter type. The using aliases settle which
 * ParameterType and Parameter are meant, since both namespaces are imported.
 */
using DiverField.Core.Domain;
using DiverOffice.BL;
using System.Collections.Generic;
using System.Linq;
using ParameterType = DiverOffice.BL.ParameterType;
using Parameter = DiverField.Core.Domain.Parameter;

namespace DiverField.Core.Extensions
{
    public static class ParameterExtensions
    {
        /// <summary>
        /// This scans in list order, returns the Id of the first parameter of that type, and
        /// returns -1 when none matches; GetParameterByType returns null in that case instead.
        /// </summary>
        public static int GetParameterIdByType(this IList<Parameter> parameters, ParameterType parameterType)
        {
            foreach (var parameter in parameters)
            {
                if (parameter.ParameterTypeId == (int)parameterType)
                {
                    return parameter.Id;
                }
            }

            return -1;
        }

        /// <summary>
        /// The default argument casts -1 to the enum and is only used for BaroPressure, where it
        /// goes to BarometricCompensationHelper as given. Types not listed in the switch keep
        /// parameter.Name.
        /// </summary>
        public static string GetParameterNameToMonFile(this Parameter parameter, BarometricCompensationMethod barometricCompensationMethod = (BarometricCompensationMethod)(-1))
        {
            string parameterName = parameter.Name;

            switch ((ParameterType)parameter.ParameterTypeId)
            {
                case ParameterType.Pressure:
                    parameterName = "PRESSURE";
                    break;
                case ParameterType.BaroPressure:
                    parameterName = BarometricCompensationHelper.GetParameterGuiName(barometricCompensationMethod);
                    break;
                case ParameterType.Temperature:
                    parameterName = "TEMPERATURE";
                    break;
                case ParameterType.Conductivity:
                    // The conductivity name is matched by its first character: "1..." becomes "1:
                    // CONDUCTIVITY" and "2..." becomes "2: SPEC.COND."; any other name is kept as
                    // it is.
                    if (parameterName.StartsWith("1"))
                    {
                        parameterName = "1: CONDUCTIVITY";
                    }
                    else if (parameterName.StartsWith("2"))
                    {
                        parameterName = "2: SPEC.COND.";
                    }

                    break;
                case ParameterType.Flow:
                    parameterName = "FLOW";
                    break;
            }

            return parameterName;
        }

        public static Parameter GetParameterByType(this IList<Parameter> parameters, ParameterType parameterType)
        {
            return parameters.FirstOrDefault(loggerParameter => loggerParameter.ParameterTypeId == (int)parameterType);
        }

        /// <summary>
        /// This only delegates to GetRangeMaxValueOnGuiUnit, so both return the same range
        /// ValueUnit.
        /// </summary>
        public static ValueUnit GetRangeOnGuiUnit(this Parameter parameter, ApplicationSettings applicationSettings)
        {
            return parameter.GetRangeMaxValueOnGuiUnit(applicationSettings);
        }

        public static ValueUnit GetRangeMaxValueOnGuiUnit(this Parameter parameter, ApplicationSettings applicationSettings)
        {
            // The unit is trimmed before use, which requires a non-null ParameterUnit.
            return new ValueUnit(parameter.Range, parameter.ParameterUnit.Trim())
            {
                ExportUnit = GetExportUnit(applicationSettings, (ParameterType)parameter.ParameterTypeId)
            };
        }

        public static ValueUnit GetReferenceOnGuiUnit(this Parameter parameter, ApplicationSettings applicationSettings)
        {
            // Unlike the range version, the unit is passed untrimmed and is given twice to the
            // ValueUnit constructor.
            var valueUnit = new ValueUnit(parameter.Reference, parameter.ParameterUnit, parameter.ParameterUnit)
            {
                ExportUnit = GetExportUnit(applicationSettings, (ParameterType)parameter.ParameterTypeId)
            };

            return valueUnit;
        }

        /// <summary>
        /// Level uses the length export name. Pressure, BaroPressure and P1P2Level share the
        /// pressure export name. Temperature and Conductivity use their own export names. Every
        /// other type, Flow among them, gets an empty string.
        /// </summary>
        private static string GetExportUnit(ApplicationSettings applicationSettings, ParameterType parameterType)
        {
            switch (parameterType)
            {
                case ParameterType.Level:
                    return applicationSettings.LengthUnitExportName;
                case ParameterType.Pressure:
                case ParameterType.BaroPressure:
                case ParameterType.P1P2Level:
                    return applicationSettings.PressureUnitExportName;
                case ParameterType.Temperature:
                    return applicationSettings.TemperatureUnitExportName;
                case ParameterType.Conductivity:
                    return applicationSettings.ConductivityUnitExportName;
            }

            return string.Empty;
        }
    }
}
