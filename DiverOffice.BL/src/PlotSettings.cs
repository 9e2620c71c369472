/*
 * Holds in-memory chart settings: a collection keyed by PlotPosition maps to PlotSettings objects,
 * and each of those holds a legend flag and ParameterPlotSetting entries, again keyed by
 * PlotPosition. Constructing the collection fills two defaults. The top plot is a blue
 * DiverPressure line from 0 to 10000 in the CMH2O unit on the left axis. The bottom plot is an
 * orange Conductivity line from 0 to 120 in MScm.
 */
using System.Collections.Generic;
using ZenraTor.Units;

namespace DiverOffice.BL
{
    public class PlotSettingsCollection
    {
        /// <summary>
        /// Collection returns this same dictionary, so replacing it through the setter also changes
        /// what Collection returns.
        /// </summary>
        public Dictionary<PlotPosition, PlotSettings> PlotSettings { get; set; } =
            new Dictionary<PlotPosition, PlotSettings>();

        public PlotSettingsCollection()
        {
            this.Init();
        }

        /// <summary>
        /// Uses Dictionary.Add, so calling Init again on the same collection throws
        /// ArgumentException because the Top and Bottom keys already exist.
        /// </summary>
        public void Init()
        {
            PlotSettings topPlotSettings = new PlotSettings();
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top] = new ParameterPlotSetting();
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].ColorOfSeries = System.Drawing.Color.Blue;
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].Max = 10000;
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].Min = 0;
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].Unit = UnitConvertWrapper.CMH2O; //"cmH2O";
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].VerticalAxis = PlotVerticalAxis.Left;
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].Style = PlotStyle.Line;
            topPlotSettings.ParameterPlotSettings[PlotPosition.Top].TypeOfParameter = ParameterType.DiverPressure;
            this.PlotSettings.Add(PlotPosition.Top, topPlotSettings);

            PlotSettings bottomPlotSettings = new PlotSettings();
            // Inside each PlotSettings the single parameter entry is stored under the Top key, the
            // bottom plot included; the outer key selects the plot.
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top] = new ParameterPlotSetting();
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].ColorOfSeries = System.Drawing.Color.Orange;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].Max = 120;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].Min = 0;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].Unit = ZenraTor.Units.UnitConverter.Conductivity.MScm;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].VerticalAxis = PlotVerticalAxis.Left;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].Style = PlotStyle.Line;
            bottomPlotSettings.ParameterPlotSettings[PlotPosition.Top].TypeOfParameter = ParameterType.Conductivity;
            this.PlotSettings.Add(PlotPosition.Bottom, bottomPlotSettings);
        }

        public Dictionary<PlotPosition, PlotSettings> Collection
        {
            get
            {
                return this.PlotSettings;
            }
        }
    }

    public class PlotSettings
    {
        public bool LegendVisible { get; set; } = true;

        /// <summary>
        /// The dictionary has no setter, so entries are added or replaced through its indexer, as
        /// Init does.
        /// </summary>
        public Dictionary<PlotPosition, ParameterPlotSetting> ParameterPlotSettings { get; } =
            new Dictionary<PlotPosition, ParameterPlotSetting>();


        public PlotSettings()
        {

        }
    }

    public class ParameterPlotSetting
    {
        public int ParameterId { get; set; } = -1;

        public ParameterType TypeOfParameter { get; set; }

        public PlotVerticalAxis VerticalAxis { get; set; }

        public double Max { get; set; }

        public double Min { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null.
        /// </summary>
        public string Unit { get; set; } = string.Empty;

        public System.Drawing.Color ColorOfSeries { get; set; } = System.Drawing.Color.Blue;

        public PlotStyle Style { get; set; }

        public PlotPosition Position { get; set; }

        public bool Autoscale { get; set; }

        public ParameterPlotSetting()
        {

        }
    }
}
