/*
 * An in-memory settings object with no mapping attributes, so it is never stored as a table. It
 * carries unit ids together with their export names. ParameterExtensions.GetExportUnit reads those
 * export names by parameter type.
 */
using System.Collections.Generic;

namespace DiverField.Core.Domain
{
    public class ApplicationSettings
    {
        public string DatabaseVersion { get; set; }

        public int PressureUnitId { get; set; }

        public int TemperatureUnitId { get; set; }

        public int ConductivityUnitId { get; set; }

        public int LengthUnitId { get; set; }

        /// <summary>
        /// ParameterExtensions.GetExportUnit copies this value as it stands into the ValueUnit
        /// export unit for Level parameters, so a null here stays null there.
        /// </summary>
        public string LengthUnitExportName { get; set; }

        public string Language { get; set; }

        public int ChartTitleId1 { get; set; }

        public int ChartTitleId2 { get; set; }

        public int ChartTitleId3 { get; set; }

        public bool ShowThreeDimension { get; set; }

        public bool ShowLegend { get; set; }

        public string PressureUnitExportName { get; set; }

        public string TemperatureUnitExportName { get; set; }

        public string ConductivityUnitExportName { get; set; }

        public IList<ParameterType> ParameterTypes { get; set; }

        public IList<ParametersPlotSetting> ParametersPlotSettings { get; set; }

        public int BaudRate { get; set; }
    }
}
