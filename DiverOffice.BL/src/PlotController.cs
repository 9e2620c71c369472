// PlotController.cs

using System;
using System.Data;

namespace DiverOffice.BL
{
    /// <summary>
    /// Plot control.
    /// </summary>
    public class PlotController : IDisposable
    {
        /// <summary>
        /// Holds the single shared instance. GetInstance creates it on first use and Dispose clears
        /// it again.
        /// </summary>
        static PlotController plotController;
        /// <summary>
        /// The database interface comes from DataDBController when the instance is constructed, and
        /// is disposed and dropped in Dispose.
        /// </summary>
        DiverOffice.DB.IDataDB m_db;

        private PlotController()
        {
            // CurrentDataSeries starts as an empty DataSeries, so it is not null before either
            // Fill method has run.
            m_db = DiverOffice.DB.DataDBController.GetInstance().IDataDB;
            CurrentDataSeries= new DataSeries();
        }

        /// <summary>
        /// Lets callers tear down the shared instance without creating one when none exists.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (plotController != null)
            {
                plotController.Dispose();
                plotController = null;
            }
        }

        public void Dispose()
        {
            // Clearing the static field means the next GetInstance builds a fresh controller with
            // a new database handle. It is cleared even when Dispose is called on an instance that
            // is no longer the shared one.
            CurrentDataSeries = null;
            if (m_db != null)
            {
                m_db.Dispose();
                m_db = null;
            }
            PlotController.plotController = null;
        }

        public static PlotController GetInstance()
        {
            if (plotController == null)
            {
                plotController = new PlotController();
            }
            return plotController;
        }

        /// <summary>
        /// The setter is private, so the series changes only through the Fill methods and Dispose.
        /// </summary>
        public DataSeries CurrentDataSeries
        {
            get;
            private set;          
        }

        public void FillCurrentDataSeries(int dataSeriesID)
        {
            // Each using block disposes the DataController it obtained from GetInstance when the
            // block ends.
            using (DataController dataController = DataController.GetInstance())
            {
                // The series is loaded and then replaced by its conversion into GUI units, so
                // callers only ever see the converted form after this returns.
                CurrentDataSeries = dataController.GetDataSeries(dataSeriesID);
                DataSeries ds = dataController.ConvertDataSeriesIntoGuiUnits(CurrentDataSeries);
                CurrentDataSeries = ds;
            }
        }

        public void FillCurrentDataSeriesOnLocation(int locationID)
        {
            using (DataController dataController = DataController.GetInstance())
            {
                // Loads the series merged for a location instead of a single series, then converts
                // it into GUI units in the same way.
                this.CurrentDataSeries = dataController.GetMergedDataSeriesOnLocation(locationID);
                this.CurrentDataSeries = dataController.ConvertDataSeriesIntoGuiUnits(CurrentDataSeries);
            }
        }

        public void SavePlotSettings(bool bShowIn3D, bool bShowLegend,
            int chartTitleID1, int chartTitleID2, int chartTitleID3,
            bool setAsDefault, bool applyToAll)
        {
            using (DataController dataController = DataController.GetInstance())
            {
                CurrentDataSeries.Settings.ShowLegend = bShowLegend;
                CurrentDataSeries.Settings.ShowIn3D = bShowIn3D;
                // The int title ids are cast straight to ChartTitleOrder; C# accepts any int here,
                // including ones with no named enum value.
                CurrentDataSeries.Settings.ChartTitleID1 = (ChartTitleOrder)chartTitleID1;
                CurrentDataSeries.Settings.ChartTitleID2 = (ChartTitleOrder)chartTitleID2;
                CurrentDataSeries.Settings.ChartTitleID3 = (ChartTitleOrder)chartTitleID3;
                // Settings are changed on CurrentDataSeries first, and then the whole series is
                // passed on with the default and apply-to-all flags.
                dataController.UpdatePlotSettingsInDataSeries(CurrentDataSeries, setAsDefault, applyToAll);
            }
        }

        public void SavePlotSettings4Parameters(int parameterID,
                                        ChartAxis chartAxisID,
                                        ChartType chartTypeID,
                                        ValueUnit chartMaxValue,
                                        ValueUnit chartMinValue,
                                        bool chartAxisInverted,
                                        bool chartAxisAutoscale,
                                        int chartSeriesColor,
                                        bool setAsDefaulSettings,
                                        bool applySettingsToAllSeries)
        {
            // All the chart fields below are changed on this parameter object inside
            // CurrentDataSeries; they reach the database through the calls at the end of the
            // method.
            LoggerParameter loggerParameter = this.CurrentDataSeries.ParameterList[parameterID];
            loggerParameter.ChartTypeID = chartTypeID;
            loggerParameter.ChartAxisID = chartAxisID;
            loggerParameter.AxisAutoscale = chartAxisAutoscale;
            loggerParameter.AxisInverted = chartAxisInverted;
            loggerParameter.ChartSeriesColor = chartSeriesColor;


            // The limits are stored in the parameter's own unit (OriginalRange.ExportUnit): if the
            // unit of the incoming value differs it is converted, otherwise it is stored as given.
            if (loggerParameter.OriginalRange.ExportUnit != chartMaxValue.ExportUnit)
            {
                ValueUnit newMaxValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMaxValue, loggerParameter.OriginalRange.ExportUnit, loggerParameter.ParameterType);
                loggerParameter.ChartMaxValue = newMaxValue;
            }
            else
                loggerParameter.ChartMaxValue = chartMaxValue;

            if (loggerParameter.OriginalRange.ExportUnit != chartMinValue.ExportUnit)
            {
                ValueUnit newMinValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMinValue, loggerParameter.OriginalRange.ExportUnit, loggerParameter.ParameterType);
                loggerParameter.ChartMinValue = newMinValue;
            }
            else
                loggerParameter.ChartMinValue = chartMinValue;

            // For defaults, the current series' limits are saved first, and then the limits are
            // converted into the default unit for this parameter type. When no ApplicationUnit
            // matches that unit id, the defaults are left unchanged.
            if (setAsDefaulSettings)
            {
                SavePlotSettingsMinMax4CurrentDataSeriesParameter(CurrentDataSeries, parameterID);
                int unitId = GetUnitIdFromDefaultPlotSettingsByParameterType((int)loggerParameter.ParameterType);
                ApplicationUnit applicationUnit = ApplicationUnitController.GetInstance().GetUnitByUnitIdParameterType(unitId, loggerParameter.ParameterType);
                if (applicationUnit != null)
                {
                    string unitExportName = applicationUnit.ExportName;
                    double maxValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMaxValue.Value, unitExportName, loggerParameter.ParameterType);
                    double minValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMinValue.Value, unitExportName, loggerParameter.ParameterType);
                    UpdatedefaultMinMax4PlotSettingsByParameterType(maxValue, minValue, loggerParameter.ParameterType);
                }
            }

            // For every series, a table of the stored units for this parameter type is loaded,
            // each row gets the limits in its own unit, and the table is written back.
            if (applySettingsToAllSeries)
            {
                using (DataController dataController = DataController.GetInstance())
                {
                    DataTable maxMinTable = new DataTable();
                    dataController.GetParameterMaxMin((int)loggerParameter.ParameterType, maxMinTable);

                    for (int i = 0; i < maxMinTable.Rows.Count; i++)
                    {
                        string unitExportName = maxMinTable.Rows[i]["parameter_unit"].ToString();

                        double newMaxValue = chartMaxValue.Value;
                        double newMinValue = chartMinValue.Value;

                        // Only the unit of chartMaxValue is checked; when a row's unit differs
                        // from it, both the max and the min are converted into the row's unit.
                        if (unitExportName != chartMaxValue.ExportUnit)
                        {
                            newMaxValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMaxValue.Value, unitExportName, loggerParameter.ParameterType);
                            newMinValue = UnitConvertWrapper.ConvertValueUnitFromApplicationUnit(chartMinValue.Value, unitExportName, loggerParameter.ParameterType);
                        }
                        maxMinTable.Rows[i]["chart_max_value"] = newMaxValue;
                        maxMinTable.Rows[i]["chart_min_value"] = newMinValue;
                    }
                    dataController.UpdateParametersMaxMinForExisted(maxMinTable);
                }
            }

            // The current series' limits are saved here only when neither flag is set; with
            // setAsDefaulSettings they were already saved above.
            if ((setAsDefaulSettings == false) && (applySettingsToAllSeries == false))
            {
                SavePlotSettingsMinMax4CurrentDataSeriesParameter(CurrentDataSeries, parameterID);
            }

            // This last step always runs, whatever the flags, and persists the parameter's
            // remaining chart settings together with both flags.
            using (DataController dataController = DataController.GetInstance())
            {
                dataController.UpdatePlotSettings4ParameterInDataSeries(CurrentDataSeries,
                                                                parameterID,
                                                                setAsDefaulSettings,
                                                                applySettingsToAllSeries);
            }
        }

        /// <summary>
        /// Thin wrapper that gets a DataController, saves this series' min/max for the parameter,
        /// and disposes the controller.
        /// </summary>
        public void SavePlotSettingsMinMax4CurrentDataSeriesParameter(DataSeries dataSeries, int parameterId)
        {
            using (DataController dataController = DataController.GetInstance())
            {
                dataController.SavePlotSettingsMinMax4CurrentDataSeriesParameter(dataSeries, parameterId);
            }
        }

        /// <summary>
        /// Thin wrapper that writes new default limits, already converted by the caller, for a
        /// parameter type.
        /// </summary>
        public void UpdatedefaultMinMax4PlotSettingsByParameterType(double max, double min, ParameterType parameterType)
        {
            using (DataController dataController = DataController.GetInstance())
            {
                dataController.UpdateDefaultMinMax4PlotSettingsByParameterType(max, min, parameterType);
            }
        }

        /// <summary>
        /// returns default plot settings
        /// </summary>        
        private DataTable GetDefaultPlotSettings()
        {
            // Fills a new table from the database interface held by this instance.
            DataTable defaultPlotSettings = new DataTable();
            m_db.GetDefaultPlotSettings(defaultPlotSettings);
            return defaultPlotSettings;
        }

        private int GetUnitIdFromDefaultPlotSettingsByParameterType(int parameterTypeId)
        {
            int unitId;
            // The unit id is returned through an out parameter and passed straight back to the
            // caller.
            m_db.GetUnitIdFromDefaultPlotSettingsByParameterType(parameterTypeId, out unitId);
            return unitId;
        }
    }
}
