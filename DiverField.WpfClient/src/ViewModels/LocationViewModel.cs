using System;
using System.Linq;
using System.Text;
using Caliburn.Micro;
using DiverField.Core.Domain;
using DiverField.Core.Extensions;
using DiverField.WpfClient.Properties;
using DiverField.WpfClient.Services;
using DiverOffice.BL;
using Location = DiverField.Core.Domain.Location;
using ParameterType = DiverOffice.BL.ParameterType;

namespace DiverField.WpfClient.ViewModels
{
    /// <summary>
    /// LocationViewModel class.
    /// </summary>
    /// <seealso cref="Caliburn.Micro.PropertyChangedBase" />
    public class LocationViewModel : PropertyChangedBase
    {
        private double? _barometricPressure;
        private double? _cableLength;
        private double? _diverManualMeasurementDifference;
        private double? _diverPressure;
        private DateTime? _diverPressureTime;
        private bool _isProcessed;
        private string _locationLengthUnit;
        private string _locationPressureUnit;
        private string _parameterLengthUnit;
        private string _parameterPressureUnit;
        private string _processingError;
        private string _statusText;
        private DateTime? _diverTime;
        private string _barometricPressureUnit;
        private bool _actionDiverCompleted;
        private ActionsEnum _actionDiver;
        private bool _compareDiverToBarometricPressure;
        private string _fieldActionDiverStatus;

        /// <summary>
        /// Gets or sets the barometric pressure.
        /// </summary>
        /// <value>
        /// The barometric pressure.
        /// </value>
        public double? BarometricPressure
        {
            get => _barometricPressure;

            set
            {
                Set(ref _barometricPressure, value);
            }
        }

        /// <summary>
        /// Gets or sets the barometric pressure time.
        /// </summary>
        /// <value>
        /// The barometric pressure time.
        /// </value>
        public DateTime? BarometricPressureTime { get; set; }

        /// <summary>
        /// Gets or sets the length of the cable.
        /// </summary>
        /// <value>
        /// The length of the cable.
        /// </value>
        public double? CableLength
        {
            get => _cableLength;

            set
            {
                Set(ref _cableLength, value);
            }
        }

        /// <summary>
        /// Gets or sets the barometric pressure unit.
        /// </summary>
        /// <value>
        /// The barometric pressure unit.
        /// </value>
        public string BarometricPressureUnit
        {
            get => _barometricPressureUnit;

            set
            {
                Set(ref _barometricPressureUnit, value);
            }
        }

        /// <summary>
        /// Gets or sets the cable length time.
        /// </summary>
        /// <value>
        /// The cable length time.
        /// </value>
        public DateTime CableLengthTime { get; set; }

        /// <summary>
        /// Gets or sets the diver manual measurement difference.
        /// </summary>
        /// <value>
        /// The diver manual measurement difference.
        /// </value>
        public double? DiverManualMeasurementDifference
        {
            get => _diverManualMeasurementDifference;

            set
            {
                Set(ref _diverManualMeasurementDifference, value);
            }
        }

        /// <summary>
        /// Gets or sets the diver pressure.
        /// </summary>
        /// <value>
        /// The diver pressure.
        /// </value>
        public double? DiverPressure
        {
            get => _diverPressure.HasValue ? Math.Round(_diverPressure.Value, 3) : (double?)null;

            set
            {
                Set(ref _diverPressure, value);
            }
        }

        /// <summary>
        /// Gets or sets the diver pressure time.
        /// </summary>
        /// <value>
        /// The diver pressure time.
        /// </value>
        public DateTime? DiverPressureTime
        {
            get => _diverPressureTime;

            set
            {
                Set(ref _diverPressureTime, value);
            }
        }

        /// <summary>
        /// Gets or sets the diver time.
        /// </summary>
        /// <value>
        /// The diver time.
        /// </value>
        public DateTime? DiverTime
        {
            get => _diverTime;

            set
            {
                Set(ref _diverTime, value);
            }
        }

        /// <summary>
        /// Gets or sets the location identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public int Id { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is cable length missing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is cable length missing; otherwise, <c>false</c>.
        /// </value>
        private bool IsCableLengthMissing => !CableLength.HasValue;

        /// <summary>
        /// Gets a value indicating whether this instance is manual diver difference missing.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is manual diver difference missing; otherwise, <c>false</c>.
        /// </value>
        private bool IsDiverManualMeasurementDifferenceMissing => !DiverManualMeasurementDifference.HasValue;

        /// <summary>
        /// Gets a value indicating whether this instance is location information does not match threshold.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is location information does not match threshold; otherwise, <c>false</c>.
        /// </value>
        public bool IsInformationMissing => IsCableLengthMissing
            || IsDiverManualMeasurementDifferenceMissing;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is processed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is processed; otherwise, <c>false</c>.
        /// </value>
        public bool IsProcessed
        {
            get => _isProcessed;

            set
            {
                Set(ref _isProcessed, value);
            }
        }

        /// <summary>
        /// Gets or sets the location length unit.
        /// </summary>
        /// <value>
        /// The location length unit.
        /// </value>
        public string LocationLengthUnit
        {
            get => _locationLengthUnit;

            set
            {
                Set(ref _locationLengthUnit, value);
            }
        }

        /// <summary>
        /// Gets or sets the location length unit identifier.
        /// </summary>
        /// <value>
        /// The location length unit identifier.
        /// </value>
        public int? LocationLengthUnitId { get; set; }

        /// <summary>
        /// Gets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        public Location Location { get; private set; }

        /// <summary>
        /// Gets or sets the location measured time.
        /// </summary>
        /// <value>
        /// The location measured time.
        /// </value>
        public DateTime? ManualMeasurementTime { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the name with sequence.
        /// </summary>
        /// <value>
        /// The name with sequence.
        /// </value>
        public string NameWithSequence { get; set; }

        /// <summary>
        /// Gets or sets the location pressure unit.
        /// </summary>
        /// <value>
        /// The location pressure unit.
        /// </value>
        public string LocationPressureUnit
        {
            get => _locationPressureUnit;

            set
            {
                Set(ref _locationPressureUnit, value);
            }
        }

        /// <summary>
        /// Gets or sets the location pressure unit identifier.
        /// </summary>
        /// <value>
        /// The location pressure unit identifier.
        /// </value>
        public int? LocationPressureUnitId { get; set; }

        /// <summary>
        /// Gets or sets the processing error.
        /// </summary>
        /// <value>
        /// The processing error.
        /// </value>
        public string ProcessingError
        {
            get => _processingError;

            set
            {
                Set(ref _processingError, value);
            }
        }

        /// <summary>
        /// Gets the diver action.
        /// </summary>
        /// <value>
        /// The diver action.
        /// </value>
        public string DiverAction
        {
            get
            {
                switch (ActionDiver)
                {
                    case ActionsEnum.None:
                        return string.Empty;
                    case ActionsEnum.RestartDiver:
                        return Resources.RestartDiver;
                    case ActionsEnum.ReplaceExistingDiver:
                        return Resources.ReplaceExistingDiver;
                    case ActionsEnum.ReprogramExistingDiver:
                        return Resources.ReprogramExistingDiver;
                    case ActionsEnum.InstallNewDiver:
                        return Resources.InstallNewDiver;
                    default:
                        return string.Empty;
                }
            }
        }

        /// <summary>
        /// Gets or sets the status text.
        /// </summary>
        /// <value>
        /// The status text.
        /// </value>
        public string StatusText
        {
            get
            {
                if (IsProcessed
                    && string.IsNullOrWhiteSpace(ProcessingError)
                    && ActionDiverCompleted)
                {
                    return string.Empty;
                }
                else if (IsProcessed && !string.IsNullOrWhiteSpace(ProcessingError))
                {
                    return Resources.ResourceManager.GetString(ProcessingError, Resources.Culture);
                }

                if (IsCableLengthMissing)
                {
                    return Resources.MissingInformationCableLength;
                }

                if (IsDiverManualMeasurementDifferenceMissing)
                {
                    return Resources.MissingValidationLimit;
                }

                if (!ActionDiverCompleted)
                {
                    if (FieldActionDiverStatus == "DiverNotRestarted"
                        || FieldActionDiverStatus == "DiverNotReplaced"
                        || FieldActionDiverStatus == "DiverNotReprogrammed"
                        || FieldActionDiverStatus == "DiverNotInstalled")
                    {
                        return Resources.ResourceManager.GetString(FieldActionDiverStatus, Resources.Culture);
                    }
                }

                if (!ActionDiverCompleted && string.IsNullOrWhiteSpace(FieldActionDiverStatus))
                {
                    return DiverAction;
                }

                return _statusText;
            }

            set
            {
                Set(ref _statusText, value);
            }
        }

        /// <summary>
        /// Gets or sets the parameter pressure unit.
        /// </summary>
        /// <value>
        /// The parameter pressure unit.
        /// </value>
        public string ParameterPressureUnit
        {
            get => _parameterPressureUnit;

            set
            {
                Set(ref _parameterPressureUnit, value);
            }
        }

        /// <summary>
        /// Gets or sets the parameter length unit.
        /// </summary>
        /// <value>
        /// The parameter length unit.
        /// </value>
        public string ParameterLengthUnit
        {
            get => _parameterLengthUnit;

            set
            {
                Set(ref _parameterLengthUnit, value);
            }
        }

        /// <summary>
        /// Gets or sets the sequence number.
        /// </summary>
        /// <value>
        /// The sequence number.
        /// </value>
        public int? SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the action that needs to be done with driver (restart, replace, reprogram).
        /// </summary>
        /// <value>
        /// The action driver.
        /// </value>
        public ActionsEnum ActionDiver
        {
            get
            {
                return _actionDiver;
            }

            set
            {
                Set(ref _actionDiver, value);
                NotifyOfPropertyChange(() => DiverAction);
                NotifyOfPropertyChange(() => FieldActionDiverStatus);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [action driver completed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [action driver completed]; otherwise, <c>false</c>.
        /// </value>
        public bool ActionDiverCompleted
        {
            get
            {
                return _actionDiverCompleted;
            }

            set
            {
                Set(ref _actionDiverCompleted, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [compare driver to barometric pressure].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [compare driver to barometric pressure]; otherwise, <c>false</c>.
        /// </value>
        public bool CompareDiverToBarometricPressure
        {
            get
            {
                return _compareDiverToBarometricPressure;
            }

            set
            {
                Set(ref _compareDiverToBarometricPressure, value);
            }
        }

        /// <summary>
        /// Gets or sets the field action driver status.
        /// </summary>
        /// <value>
        /// The field action driver status.
        /// </value>
        public string FieldActionDiverStatus
        {
            get
            {
                return _fieldActionDiverStatus;
            }

            set
            {
                Set(ref _fieldActionDiverStatus, value);
            }
        }

        /// <summary>
        /// Converts the location to the view model.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="applicationContext">The application context.</param>
        /// <param name="projectTimeProvider">The project time provider.</param>
        /// <returns>
        /// The view model.
        /// </returns>
        public static LocationViewModel FromLocation(
            Location location,
            ApplicationContext applicationContext,
            ProjectTimeProvider projectTimeProvider)
        {
            var realTimeDataPoints = location?.LastManualMeasurement?.RealTimeDataPoints;
            var pressureDataPoint = realTimeDataPoints?.Count > 0 ?
                realTimeDataPoints.Single(dp => dp.ParameterTypeId.Equals((int)ParameterType.Pressure)) :
                null;
            var barometricPressureDataPoint = realTimeDataPoints?.Count > 0 ?
                realTimeDataPoints.Single(dp => dp.ParameterTypeId.Equals((int)ParameterType.AirPressure)) :
                null;
            var pressureUnit = pressureDataPoint?.ParameterUnit;
            var barometricPressureUnit = barometricPressureDataPoint?.ParameterUnit;

            var locationModel = new LocationViewModel
            {
                Id = location == null ? 0 : location.Id,
                Name = location?.Name,
                NameWithSequence = GetNameWithSequence(location),
                BarometricPressure = barometricPressureDataPoint?.ParameterValue,
                BarometricPressureTime = barometricPressureDataPoint?.ParameterTime,
                BarometricPressureUnit = barometricPressureUnit,
                CableLength = (location?.UseCalculatedCableLength == true) ?
                    location.CalculatedCableLength : location?.CableLength,
                DiverManualMeasurementDifference = location?.DiverManualMeasurementDifference,
                DiverPressure = pressureDataPoint?.ParameterValue,
                DiverPressureTime = pressureDataPoint?.ParameterTime,
                DiverTime = pressureDataPoint?.ParameterTime,
                IsProcessed = location?.LastManualMeasurement?.RealTimeTime?.IsProcessed ?? false,
                LocationLengthUnit = location?.LengthUnit,
                LocationLengthUnitId = location?.LengthUnitId,
                ManualMeasurementTime = location?.LastManualMeasurement?.DateTime,
                LocationPressureUnit = location?.PressureUnit,
                LocationPressureUnitId = location?.PressureUnitId,
                ProcessingError = location?.LastManualMeasurement?.RealTimeTime?.ProcessingError,
                ParameterPressureUnit = pressureUnit,
                ParameterLengthUnit = (pressureUnit?.ToLower().Replace("h2o", "")),
                SequenceNumber = GetSequenceNumber(location),
                ActionDiver = location?.ActionDiver ?? ActionsEnum.None,
                ActionDiverCompleted = location?.ActionDiverCompleted ?? false,
                CompareDiverToBarometricPressure = location?.CompareDiverToBarometricPressure ?? false,
                FieldActionDiverStatus = location.FieldActionDiverStatus,
                Location = location
            };

            if (locationModel.Location.LastManualMeasurement != null)
            {
                locationModel.Location.LastManualMeasurement.MeasurementValue =
                    locationModel.Location.LastManualMeasurement.MeasurementValue?.GetConvertedUnit(
                    location?.LengthUnit,
                    applicationContext.Settings.LengthUnitExportName,
                    ParameterType.Depth);
            }

            locationModel.CableLength = locationModel.CableLength?.GetConvertedUnit(
                location?.LengthUnit,
                applicationContext.Settings.LengthUnitExportName,
                ParameterType.Depth);
            locationModel.BarometricPressure = locationModel.BarometricPressure?.GetConvertedUnit(
                barometricPressureDataPoint?.ParameterUnit,
                applicationContext.Settings.PressureUnitExportName,
                ParameterType.AirPressure);
            locationModel.DiverPressure = locationModel.DiverPressure?.GetConvertedUnit(
                pressureDataPoint?.ParameterUnit,
                applicationContext.Settings.PressureUnitExportName,
                ParameterType.Pressure);

            return locationModel;
        }

        /// <summary>
        /// Converts to location.
        /// </summary>
        /// <returns>
        /// The location.
        /// </returns>
        public Location ToLocation()
        {
            Location.Id = Id;
            Location.Name = Name;
            Location.CableLength = Location.UseCalculatedCableLength ? Location.CableLength : CableLength;
            Location.CalculatedCableLength = Location.UseCalculatedCableLength ? CableLength : Location.CalculatedCableLength;
            Location.DiverManualMeasurementDifference = DiverManualMeasurementDifference;
            if (Location.LastManualMeasurement?.RealTimeTime != null)
            {
                Location.LastManualMeasurement.RealTimeTime.ProcessingError = ProcessingError;
            }

            Location.CompareDiverToBarometricPressure = CompareDiverToBarometricPressure;
            Location.FieldActionDiverStatus = FieldActionDiverStatus;

            return Location;
        }

        /// <summary>
        /// Gets the name with sequence.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns>
        /// The name.
        /// </returns>
        private static string GetNameWithSequence(Location location)
        {
            var nameStringBuilder = new StringBuilder();

            if (location?.SequenceNumber != 0)
            {
                nameStringBuilder.Append("[");
                nameStringBuilder.Append(location?.SequenceNumber);
                nameStringBuilder.Append("]");
                nameStringBuilder.Append("\u2002");
            }

            nameStringBuilder.Append(location?.Name);

            return nameStringBuilder.ToString();
        }

        /// <summary>
        /// Gets the sequence number.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <returns>
        /// The sequence number.
        /// </returns>
        private static int? GetSequenceNumber(Location location)
        {
            var sequenceNumber = location?.SequenceNumber;
            sequenceNumber = (!sequenceNumber.HasValue || sequenceNumber == 0) ? int.MaxValue : sequenceNumber;

            return sequenceNumber;
        }
    }
}
