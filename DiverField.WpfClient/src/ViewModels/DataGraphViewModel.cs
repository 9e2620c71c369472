/*
 * Turns one recorded data series into three LiveCharts line graphs for pressure, temperature and
 * conductivity, each with its own SeriesCollection. The constructor runs InitializeGraph once, and
 * nothing else in the class runs afterwards. InitializeGraph first builds the shared time mapper,
 * which also sets SeparatorStep and GraphXFormatter. It then reads each parameter's points,
 * converts them to the unit chosen in the application settings, and wraps them in a styled
 * LineSeries. A parameter with no points sets its Is*GraphHidden flag. IsLoading stays true until
 * all three Is*Loaded flags are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;
using DiverOffice.BL;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Definitions.Series;
using LiveCharts.Wpf;
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using DiverField.WpfClient.Properties;
using Application = System.Windows.Application;
using ParameterType = DiverOffice.BL.ParameterType;

namespace DiverField.WpfClient.ViewModels
{
    public class DataGraphViewModel : PropertyChangedBase
    {
        #region Fields


        /// <summary>
        /// Loaded once for the type and shared by every instance, so the brush lookups in
        /// InitializeGraph need no view to be present.
        /// </summary>
        private static readonly ResourceDictionary ResourceDictionary =
            (ResourceDictionary) Application.LoadComponent(new Uri(@"\Dictionaries\Styles.xaml", UriKind.Relative));

        private readonly ApplicationContext _applicationContext;
        private SeriesCollection _conductivitySeriesCollection;

        private Func<double, string> _graphXFormatter;

        private bool _isConductivityLoaded;

        private bool _isPressureLoaded;

        private bool _isTemperatureLoaded;

        private SeriesCollection _pressureSeriesCollection;
        private decimal _separatorStep;
        private SeriesCollection _temperatureSeriesCollection;

        /// <summary>
        /// If dataSeriesGraph is null, the three collections, SeparatorStep and GraphXFormatter
        /// stay null or zero.
        /// </summary>
        public DataGraphViewModel(DataSeriesGraph dataSeriesGraph, ApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
            InitializeGraph(dataSeriesGraph);
        }

        #endregion

        #region Properties

        public SeriesCollection ConductivitySeriesCollection
        {
            get => _conductivitySeriesCollection;
            set => Set(ref _conductivitySeriesCollection, value);
        }

        /// <summary>
        /// These three flags are plain auto-properties that raise no change notification. They are
        /// only set while the constructor runs, before any binding reads them.
        /// </summary>
        public bool IsConductivityGraphHidden { get; set; }

        public bool IsPressureGraphHidden { get; set; }

        public bool IsTemperatureGraphHidden { get; set; }

        public bool IsPressureLoaded
        {
            get => _isPressureLoaded;
            set
            {
                Set(ref _isPressureLoaded, value);
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public bool IsTemperatureLoaded
        {
            get => _isTemperatureLoaded;
            set
            {
                Set(ref _isTemperatureLoaded, value);
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        public bool IsConductivityLoaded
        {
            get => _isConductivityLoaded;
            set
            {
                Set(ref _isConductivityLoaded, value);
                NotifyOfPropertyChange(() => IsLoading);
            }
        }

        /// <summary>
        /// Derived from the three flags, so each flag's setter raises a change for this property as
        /// well as for itself.
        /// </summary>
        public bool IsLoading => !IsPressureLoaded || !IsTemperatureLoaded || !IsConductivityLoaded;

        public Func<double, string> GraphXFormatter
        {
            get => _graphXFormatter;
            set => Set(ref _graphXFormatter, value);
        }

        public SeriesCollection PressureSeriesCollection
        {
            get => _pressureSeriesCollection;
            set => Set(ref _pressureSeriesCollection, value);
        }

        public decimal SeparatorStep
        {
            get => _separatorStep;
            set => Set(ref _separatorStep, value);
        }

        public SeriesCollection TemperatureSeriesCollection
        {
            get => _temperatureSeriesCollection;
            set => Set(ref _temperatureSeriesCollection, value);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Supplies the target unit for conversion and for the series titles. Any other parameter
        /// type gets an empty string.
        /// </summary>
        private string GetAppUnit(ParameterType parameterType)
        {
            switch (parameterType)
            {
                case ParameterType.Pressure: return _applicationContext.Settings.PressureUnitExportName;
                case ParameterType.Temperature: return _applicationContext.Settings.TemperatureUnitExportName;
                case ParameterType.Conductivity: return _applicationContext.Settings.ConductivityUnitExportName;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Builds the plotted points for one parameter type. It also hides that parameter's graph
        /// when the parameter is absent or has no points.
        /// </summary>
        private ChartValues<ChartDataModel> GetChartValues(DataSeriesGraph ds, ParameterType parameterType)
        {
            var res = new ChartValues<ChartDataModel>();

            // SingleOrDefault throws if the series holds two parameters with the same type id.
            var parameter = ds.Parameters.SingleOrDefault(p => p.ParameterTypeId.Equals((int) parameterType));

            if (parameter == null)
            {
                SetChartVisibility(0, parameterType);
                return res;
            }

            var parameterUnit = parameter.ParameterUnit;
            var appParameterUnit = GetAppUnit(parameterType);

            var dataPoints = parameter.DataPoints.ToArray();

            var models = new ChartDataModel[dataPoints.Length];
            // A parameter that exists but has zero points is hidden here. A missing parameter is
            // hidden in the branch above.
            SetChartVisibility(dataPoints.Length, parameterType);
            for (var i = 0; i < dataPoints.Length; i++)
            {
                // A point with no timestamp plots at DateTime.MinValue, which maps to X = 0. A
                // value that fails to convert plots as 0.
                models[i] = new ChartDataModel
                {
                    DateTime = dataPoints[i].ParameterTime ?? DateTime.MinValue,
                    Value = dataPoints[i].ParameterValue.GetConvertedUnit(parameterUnit,
                        appParameterUnit, parameterType) ?? 0.0f
                };
            }

            res.AddRange(models);

            return res;
        }

        /// <summary>
        /// The mapper must come first because it sets SeparatorStep and GraphXFormatter, and all
        /// three collections share it.
        /// </summary>
        private void InitializeGraph(DataSeriesGraph dataSeriesGraph)
        {
            if (dataSeriesGraph == null)
            {
                return;
            }

            var cartesianMapper = SetTimeConfigAndSeparatorStep(dataSeriesGraph);

            // New brushes copy only the colour from the shared resources, so setting 0.2 opacity
            // for the area fill leaves the resource brushes used for the strokes untouched.
            SolidColorBrush primary = new SolidColorBrush() {Opacity = 0.2, Color = ((SolidColorBrush)ResourceDictionary["PrimaryBrush"]).Color};
            SolidColorBrush rfp = new SolidColorBrush() { Opacity = 0.2, Color = ((SolidColorBrush)ResourceDictionary["ReadyForProcessingBrush"]).Color };
            SolidColorBrush error = new SolidColorBrush() { Opacity = 0.2, Color = ((SolidColorBrush)ResourceDictionary["ErrorBrush"]).Color };

            var pressureValues = GetChartValues(dataSeriesGraph, ParameterType.Pressure);
            var temperatureValues = GetChartValues(dataSeriesGraph, ParameterType.Temperature);
            var conductivityValues = GetChartValues(dataSeriesGraph, ParameterType.Conductivity);

            var pcs = new SeriesCollection(cartesianMapper)
            {
                new LineSeries
                {
                    // A circle marker is used only when a series has exactly one value, so a lone
                    // reading still shows as a dot instead of an empty line.
                    Title = Resources.DiverPressure +
                            $" {_applicationContext.Settings.PressureUnitExportName}H2O",
                    Values = pressureValues,
                    DataLabels = false,
                    PointGeometry = pressureValues.Count.Equals(1) ? DefaultGeometries.Circle : null,
                    Fill = primary,
                    Stroke = (Brush)ResourceDictionary["PrimaryBrush"],
                    LineSmoothness = 0.1,
                }
            };

            PressureSeriesCollection = pcs;

            var tcs = new SeriesCollection(cartesianMapper) {
                new LineSeries
                {
                    Title = Resources.Temperature +
                            $" {_applicationContext.Settings.TemperatureUnitExportName}",
                    Values = temperatureValues,
                    PointGeometry = temperatureValues.Count.Equals(1) ? DefaultGeometries.Circle : null,
                    Fill = rfp,
                    Stroke = (Brush)ResourceDictionary["ReadyForProcessingBrush"],
                    LineSmoothness = 0.1,
                }
            };

            TemperatureSeriesCollection = tcs;

            var ccs = new SeriesCollection(cartesianMapper) {
                new LineSeries
                {
                    // The unit name has "ms" replaced by "mS" only in the displayed title. The
                    // settings value is not changed.
                    Title = Resources.Conductivity +
                            $" {_applicationContext.Settings.ConductivityUnitExportName.Replace("ms", "mS")}",
                    Values = conductivityValues,
                    PointGeometry = conductivityValues.Count.Equals(1) ? DefaultGeometries.Circle : null,
                    Fill = error,
                    Stroke = (Brush)ResourceDictionary["ErrorBrush"],
                    LineSmoothness = 0.1,
                }
            };

            ConductivitySeriesCollection = ccs;
        }

        /// <summary>
        /// Only ever hides a graph. A count above zero returns without touching the flag, so a
        /// graph hidden earlier stays hidden.
        /// </summary>
        private void SetChartVisibility(int count, ParameterType parameterType)
        {
            if (count > 0)
            {
                return;
            }

            switch (parameterType)
            {
                case ParameterType.Pressure:
                    IsPressureGraphHidden = true;
                    break;
                case ParameterType.Temperature:
                    IsTemperatureGraphHidden = true;
                    break;
                case ParameterType.Conductivity:
                    IsConductivityGraphHidden = true;
                    break;
            }
        }

        /// <summary>
        /// Computes the axis separator spacing in sample intervals and returns the mapper for the
        /// series' sample-rate unit. ToUpper makes the unit letter case-insensitive.
        /// </summary>
        private CartesianMapper<ChartDataModel> SetTimeConfigAndSeparatorStep(DataSeriesGraph dataSeriesGraph)
        {
            var sampleRate = dataSeriesGraph.SampleRateValue;
            var startTime = dataSeriesGraph.StartTime;
            var totalTime = dataSeriesGraph.EndTime - startTime;

            // The first parameter's point count stands in for every parameter. Zero, or no
            // parameters at all, counts as 1, which keeps separatorsCount from being zero.
            var totalCount = dataSeriesGraph?.Parameters?.FirstOrDefault()?.DataPoints.Count ?? 1;
            totalCount = totalCount == 0 ? 1 : totalCount;

            // At most six separators, and fewer when there are fewer than six points.
            var separatorsCount = totalCount < 6 ? totalCount : 6;

            switch (dataSeriesGraph.SampleRateUnit.ToUpper())
            {
                // Each case divides the total duration by the sample rate to get the number of
                // intervals, raises it to at least separatorsCount, then splits it into
                // separatorsCount parts. For example, "M" with a rate of 5 over 10 hours gives 600
                // / 5 = 120 intervals. With 100 points there are 6 separators, so the step is 120
                // / 6 = 20.
                case "D":
                    var totalDays = totalTime.TotalDays / sampleRate < separatorsCount
                        ? separatorsCount
                        : totalTime.TotalDays / sampleRate;
                    // Math.Round on a decimal with no mode rounds midpoints to even, so 2.5
                    // becomes 2. A zero sample rate gives an infinite or NaN quotient, which the
                    // decimal cast rejects with an OverflowException.
                    SeparatorStep = Math.Round((decimal) totalDays / separatorsCount, 0);
                    return SetGraphFormatterAndMapper(TimeSpan.FromDays(sampleRate));
                // With a floor of separatorsCount, a short series such as 2 intervals over 3
                // points still gives a step of 3 / 3 = 1.
                case "H":
                    var totalHours = totalTime.TotalHours / sampleRate < separatorsCount
                        ? separatorsCount
                        : totalTime.TotalHours / sampleRate;
                    SeparatorStep = Math.Round((decimal) totalHours / separatorsCount, 0);
                    return SetGraphFormatterAndMapper(TimeSpan.FromHours(sampleRate));
                case "M":
                    var totalMinutes = totalTime.TotalMinutes / sampleRate < separatorsCount
                        ? separatorsCount
                        : totalTime.TotalMinutes / sampleRate;
                    SeparatorStep =
                        Math.Round((decimal) totalMinutes / separatorsCount, 0);
                    return SetGraphFormatterAndMapper(TimeSpan.FromMinutes(sampleRate));
                case "S":
                    var totalSeconds = totalTime.TotalSeconds / sampleRate < separatorsCount
                        ? separatorsCount
                        : totalTime.TotalSeconds / sampleRate;
                    SeparatorStep =
                        Math.Round((decimal) totalSeconds / separatorsCount, 0);

                    return SetGraphFormatterAndMapper(TimeSpan.FromSeconds(sampleRate));
                // "T" is treated as milliseconds here.
                case "T":
                    var totalMilliseconds = totalTime.TotalMilliseconds / sampleRate < separatorsCount
                        ? separatorsCount
                        : totalTime.TotalMilliseconds / sampleRate;
                    SeparatorStep = Math.Round((decimal) totalMilliseconds / separatorsCount, 0);

                    return SetGraphFormatterAndMapper(TimeSpan.FromMilliseconds(sampleRate));
                // For an unknown unit the mapper is null, and SeparatorStep and GraphXFormatter
                // keep their earlier values.
                default:
                    return null;
            }
        }

        /// <summary>
        /// X values are counts of whole sample intervals since DateTime.MinValue, and the formatter
        /// reverses that conversion. SeparatorStep is therefore measured in the same intervals.
        /// </summary>
        private CartesianMapper<ChartDataModel> SetGraphFormatterAndMapper(TimeSpan span)
        {
            GraphXFormatter = value =>
            {
                // The DateTime constructor rejects negative ticks, so a negative axis value gets
                // no label instead.
                if (value < 0)
                {
                    return string.Empty;
                }

                // Multiplying back only restores the start of an interval. For a 5-minute span,
                // 10:07 maps to an index that labels as 10:05.
                return new DateTime((long) (value * span.Ticks)).ToString("G",
                    System.Globalization.CultureInfo.CurrentCulture);
            };

            // Integer division of the long tick counts truncates each timestamp down to its
            // interval boundary, and Y is rounded to three decimals.
            return Mappers.Xy<ChartDataModel>()
                .X(dateModel => dateModel.DateTime.Ticks / span.Ticks) //use DateTime.Ticks as X
                .Y(dateModel => Math.Round((double) dateModel.Value, 3)); //use the value property as Y;
        }

        #endregion
    }
}
