/*
 * Runs the screen for one monitoring point. It reads a logger over a serial cable through the
 * Logger object or over Bluetooth through a BLEDeviceMonitor, then compares the logger's pressure
 * and clock with the cable length, the manual and barometric readings and the project clock. It
 * also downloads and thins the logged series for the chart and saves the results through
 * ILocationSaver. LoadData is the entry point: it restores a stored location when IsReadOnly is
 * set, and otherwise reads the cabled logger, where some failures open a Bluetooth device picker
 * that carries on in DevicePickerModel_OnDeviceSelected. Cable downloads are awaited, while
 * Bluetooth downloads end in completion handlers that unsubscribe themselves. The shared fields
 * _logger, _locationViewModel and _bleDeviceMonitor are replaced during a session, so the order of
 * calls matters.
 */
using Caliburn.Micro;
using DiverField.BLECommunicator;
using DiverField.BLEAdapter.Events;
using DiverField.Core;
using DiverField.WpfClient.Enums;
using DiverField.WpfClient.Services;
using DiverOffice.BL;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text;
using Timer = System.Threading.Timer;
using DiverField.Core.Services;
using DiverField.Core.Extensions;
using DiverField.Core.Domain;
using System.Text.RegularExpressions;
using DateTime = System.DateTime;
using Logger = DiverOffice.BL.Logger;
using Parameter = DiverField.Core.Domain.Parameter;
using Application = System.Windows.Application;
using DataSeries = DiverField.Core.Domain.DataSeries;
using LocationLoggerSettings = DiverField.Core.Domain.LocationLoggerSettings;
using ManualMeasurement = DiverField.Core.Domain.ManualMeasurement;
using ParameterType = DiverOffice.BL.ParameterType;

namespace DiverField.WpfClient.ViewModels
{
    public class MonitoringPointViewModel : Screen
    {
        /// <summary>
        /// Class-level NLog logger for diagnostics. It is separate from the _logger field, which is
        /// the device-communication Logger from DiverOffice.BL brought in by the alias above.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Keep-alive period in milliseconds, the unit System.Threading.Timer takes, so the status
        /// poll runs every 25 seconds. The same value re-arms the timer after each pause.
        /// </summary>
        private const int DiverLinkKeepAliveInterval = 25000;

        private readonly ApplicationContext _applicationContext;

        private readonly IClockUpdater _clockUpdater;

        private readonly IDiverProgrammer _diverProgrammer;

        private readonly IDataDownloader _dataDownloader;

        private readonly IDbService _dbService;

        private readonly ILocationSaver _locationSaver;

        private readonly MonSerializationService _monSerializationService;

        private readonly ProjectTimeProvider _projectTimeProvider;

        private readonly IShell _shell;

        private readonly IWindowManager _windowManager;

        private readonly IEventAggregator _eventAggregator;

        /// <summary>
        /// Non-null only while a Bluetooth link is open. DevicePickerModel_OnDeviceSelected sets it
        /// and DisconnectDiverLink clears it. SaveData and UpdateDiverPressure test it to choose
        /// between the Bluetooth path and the cable path.
        /// </summary>
        private BLEDeviceMonitor _bleDeviceMonitor;

        private bool _actionDiverCompleted;

        private string _actualBarometricPressureUnit;

        private string _actualPressureUnit;

        private double? _barometricPressure;

        private DateTime? _barometricPressureTime;

        private double? _cableLength;

        private DateTime _cableLengthTime;

        /// <summary>
        /// Recreated at the start of every download. CancelDownload, GoBack and
        /// DataDownloadErrorMessage all cancel whichever source is current at that moment.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;

        private int? _capacity;

        private DataGraphViewModel _dataGraphViewModel;

        private DataSeries _dataSeries;

        private string _diverName;

        private double? _diverPressure;

        private DateTime? _diverPressureTime;

        private DateTime? _diverTime;

        private int _downloadPercent;

        private string _fieldNotes;

        /// <summary>
        /// Notes as they were loaded. FieldNotesChanged compares them with _fieldNotes to decide
        /// whether GoBack asks to save.
        /// </summary>
        private string _originalFieldNotes;
        
        private bool _isDataLoaded;

        /// <summary>
        /// Set when Bluetooth settings or data are in hand and no further download is pending.
        /// CanSaveData then allows saving even while IsDataLoaded is false.
        /// </summary>
        private bool _noNeedToDownloadData;

        /// <summary>
        /// True while the screen holds barometric-logger data. It hides the check tab through
        /// IsDiverCheckTabVisible and makes SaveDataMonitoringPointScreen store an empty processing
        /// error.
        /// </summary>
        private bool _isBaroLinkData;

        private bool _isDownloading;

        private bool _isDownloadStarted;

        private bool _isLocationDataChanged;

        /// <summary>
        /// Set by ProgramDiver. After the save it triggers, SaveDataMonitoringPointScreen opens the
        /// programming screen and clears the flag again.
        /// </summary>
        private bool _isProgramDiverInitiated;

        /// <summary>
        /// True when the screen shows a stored location from the database rather than a connected
        /// logger. LoadData branches on it, and several captions and navigation rules also depend
        /// on it.
        /// </summary>
        private bool _isReadOnly;
        
        private string _lengthUnit;

        /// <summary>
        /// The location being edited. It is replaced whenever a logger's location name is matched
        /// or reloaded from the database, and most computed properties read it through
        /// null-conditional access.
        /// </summary>
        private LocationViewModel _locationViewModel;

        /// <summary>
        /// Device-communication object for the connected logger. InitializeLogger creates it and
        /// the Read* methods fill its fields. InitBaroLogger swaps in a separate instance for the
        /// barometric download, so later reads of _logger see that instance.
        /// </summary>
        private Logger _logger;

        private double? _manualMeasurementAllowedDifference;
        
        private DateTime? _manualMeasurementTime;

        private double? _manualMeasurementValue;

        /// <summary>
        /// Allowed drift in minutes between project time and logger time. Null means no limit,
        /// which IsTimeDifferenceWithinAllowed treats as zero minutes.
        /// </summary>
        private decimal? _maxProjectTimeAndDiverTimeDifference;

        private string _pressureUnit;

        private string _processingError;

        private DateTime _projectTime;

        private string _samplesTaken;

        private string _serialNumber;

        private string _serialInformation;

        private bool _compareDiverToBarometricPressure;
        
        /// <summary>
        /// Comparison mode as loaded. CompareDiverToBarometricPressureChanged uses it to detect a
        /// toggle that should prompt a save.
        /// </summary>
        private bool _originalCompareDiverToBarometricPressure;

        /// <summary>
        /// Periodic status poll created after a successful Bluetooth setup. It is paused around
        /// explicit commands and during the barometric download so its poll does not interleave
        /// with them.
        /// </summary>
        private Timer _keepBluetoothAliveTimer;

        private bool _hasDiverLinkConnection;

        /// <summary>
        /// Stores the injected services unchanged. It then seeds the three clock fields with the
        /// project's current time, so the time-difference properties have a value before any
        /// reading arrives.
        /// </summary>
        public MonitoringPointViewModel(ApplicationContext applicationContext,
            IClockUpdater clockUpdater,
            IDiverProgrammer diverProgrammer,
            IShell shell,
            IDbService dbService,
            IDataDownloader dataDownloader,
            ProjectTimeProvider projectTimeProvider,
            ILocationSaver locationSaver,
            MonSerializationService monSerializationService,
            IWindowManager windowManager,
            IEventAggregator eventAggregator)
        {
            _applicationContext = applicationContext;
            _clockUpdater = clockUpdater;
            _diverProgrammer = diverProgrammer;
            _shell = shell;
            _dbService = dbService;
            _dataDownloader = dataDownloader;
            _projectTimeProvider = projectTimeProvider;
            _locationSaver = locationSaver;
            _monSerializationService = monSerializationService;
            _windowManager = windowManager;
            _eventAggregator = eventAggregator;

            // The project's ProjectTimeType selects which clock GetProjectTime reads. That single
            // value seeds cable-length time, logger time and project time alike.
            var time = DiverOffice.BL.ProjectController.GetProjectTime((ProjectTimeType)applicationContext.CurrentProject.ProjectTimeType);
            
            _cableLengthTime = time;

            _diverTime = time;

            _projectTime = time;
        }

        /// <summary>
        /// Timer callback that sends one status-read command over the Bluetooth link each period,
        /// using the monitor stored in _bleDeviceMonitor.
        /// </summary>
        private void KeepBluetoothAliveTimer(object state)
        {
            // Skipped while a download runs, so the poll does not compete with the transfer on the
            // same link.
            if (_isDownloading)
            {
                return;
            }

            try
            {
                // The timer is stopped before the command and restarted with a full period
                // afterwards. A slow command therefore cannot let a second callback begin before
                // this one has finished.
                _keepBluetoothAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _bleDeviceMonitor.SendCommandToReadE1Status();
                _keepBluetoothAliveTimer.Change(DiverLinkKeepAliveInterval, DiverLinkKeepAliveInterval);
            }
            catch (Exception e)
            {
                Log.Error(e, "KeepBluetoothAlive exception");
                try
                {
                    _keepBluetoothAliveTimer.Change(DiverLinkKeepAliveInterval, DiverLinkKeepAliveInterval);
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        public string ActualBarometricPressureUnit
        {
            get => _actualBarometricPressureUnit;
            set => Set(ref _actualBarometricPressureUnit, value);
        }

        public string ActualPressureUnit
        {
            get => _actualPressureUnit;
            set
            {
                // Also raises DiverPressure, so bindings on the pressure are read again after the
                // unit changes.
                Set(ref _actualPressureUnit, value);
                NotifyOfPropertyChange(() => DiverPressure);
            }
        }

        public bool ActionDiverCompleted
        {
            get => _actionDiverCompleted;
            set {
                // SaveDataButtonContent depends on this flag, so its caption is refreshed too.
                Set(ref _actionDiverCompleted, value);
                NotifyOfPropertyChange(() => SaveDataButtonContent);
            }
        }

        public double? BarometricPressure
        {
            get => _barometricPressure;
            set
            {
                // Each change re-evaluates the difference check and stamps BarometricPressureTime
                // with the current project time. Code that restores a stored time must therefore
                // set BarometricPressureTime after this property, as LoadDataFromLocation does.
                Set(ref _barometricPressure, value);
                NotifyOfPropertyChange(() => ManualMeasurementDifference);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => IsProgramDiver);
                BarometricPressureTime = _projectTimeProvider?.GetCurrentProjectTime();
            }
        }

        public DateTime? BarometricPressureTime
        {
            get => _barometricPressureTime;
            set => Set(ref _barometricPressureTime, value);
        }

        /// <summary>
        /// Save is enabled when data has loaded or no download is needed. It is never enabled
        /// during a download, and only while the notes fit the 4000-character limit of
        /// FieldNotesValid.
        /// </summary>
        public bool CanSaveData => (IsDataLoaded && !IsDownloading && FieldNotesValid) ||
                                   (NoNeedToDownloadData && !IsDownloading && FieldNotesValid);

        public int? Capacity
        {
            get => _capacity;
            set => Set(ref _capacity, value);
        }

        public double? CableLength
        {
            get => _cableLength;
            set
            {
                // Like BarometricPressure, this stamps its own time on every change. It falls back
                // to DateTime.Now when the provider returns no project time, so a stored
                // CableLengthTime must be assigned after this property.
                Set(ref _cableLength, value);
                NotifyOfPropertyChange(() => ManualMeasurementDifference);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => IsProgramDiver);
                CableLengthTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
            }
        }

        public DateTime CableLengthTime
        {
            get => _cableLengthTime;
            set => Set(ref _cableLengthTime, value);
        }

        /// <summary>
        /// Leaving is allowed before any download starts, in read-only mode, or once data has
        /// loaded. A cancelled download counts as loaded, because CancelDownload sets IsDataLoaded.
        /// </summary>
        public bool CanGoBack => !IsDownloadStarted ||
                                 IsReadOnly ||
                                 IsDataLoaded;

        public bool CompareDiverToBarometricPressure
        {
            get => _compareDiverToBarometricPressure;
            set
            {
                // Switches the difference from a water-level comparison to a pressure comparison.
                // Every unit, caption and check that depends on the mode is raised so the view
                // recalculates them.
                Set(ref _compareDiverToBarometricPressure, value);
                NotifyOfPropertyChange(() => DifferenceUnit);
                NotifyOfPropertyChange(() => ManualMeasurementDifferenceTextLimit);
                NotifyOfPropertyChange(() => DifferenceText);
                NotifyOfPropertyChange(() => ManualMeasurementDifference);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        public bool OriginalCompareDiverToBarometricPressure
        {
            get => _originalCompareDiverToBarometricPressure;
            set => Set(ref _originalCompareDiverToBarometricPressure, value);
        }

        /// <summary>
        /// True when the user toggled the comparison mode since it was loaded. It is one of the
        /// three conditions that make GoBack offer to save.
        /// </summary>
        public bool CompareDiverToBarometricPressureChanged => CompareDiverToBarometricPressure != _originalCompareDiverToBarometricPressure;

        public DataGraphViewModel DataGraphViewModel
        {
            get => _dataGraphViewModel;
            set => Set(ref _dataGraphViewModel, value);
        }

        public DataSeries DataSeries
        {
            get => _dataSeries;
            set => Set(ref _dataSeries, value);
        }

        public string DatFileName { get; set; }

        public string DiverName
        {
            get => _diverName;
            set => Set(ref _diverName, value);
        }

        public double? DiverPressure
        {
            get => _diverPressure;
            set {
                // The difference, its range check and the programming option all use the logger
                // pressure, so each is raised again.
                Set(ref _diverPressure, value);
                NotifyOfPropertyChange(() => ManualMeasurementDifference);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        public DateTime? DiverPressureTime
        {
            get => _diverPressureTime;
            set
            {
                // A new pressure timestamp also resets ProjectTime to now and sets DiverTime to
                // the reading's own timestamp, or to now if there is none. TimeDifference then
                // compares the logger clock at the reading with the project clock taken at the
                // same moment.
                Set(ref _diverPressureTime, value);
                ProjectTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
                DiverTime = _diverPressureTime ?? DateTime.Now;
            }
        }

        public DateTime? DiverTime
        {
            get => _diverTime;
            set
            {
                // TimeDifference and both time checks read DiverTime, so each is raised when it
                // changes.
                Set(ref _diverTime, value);
                NotifyOfPropertyChange(() => TimeDifference);
                NotifyOfPropertyChange(() => IsDiverTimeAvailable);
                NotifyOfPropertyChange(() => IsTimeDifferenceWithinAllowed);

            }
        }

        /// <summary>
        /// In pressure mode the unit is the pressure unit name followed by H2O, so a name of cm
        /// shows as cmH2O. Otherwise the length unit is used.
        /// </summary>
        public string DifferenceUnit => CompareDiverToBarometricPressure ? _pressureUnit + "H2O" : LengthUnit;

        public string DifferenceText => CompareDiverToBarometricPressure
            ? DiverField.WpfClient.Properties.Resources.DifferenceIfBaroCheck
            : DiverField.WpfClient.Properties.Resources.Difference;

        /// <summary>
        /// Builds the limit caption. For example, a limit of 0.05 with length unit m in water-level
        /// mode gives the DifferenceLimit text followed by " 0.05 m)". Without a limit the
        /// NoLimitSet text is used instead. The closing parenthesis is appended in every form.
        /// </summary>
        public string ManualMeasurementDifferenceTextLimit
        {
            get
            {
                if (ManualMeasurementAllowedDifference.HasValue) { 
                    return CompareDiverToBarometricPressure ? 
                        $"{DiverField.WpfClient.Properties.Resources.DifferenceLimit} {ManualMeasurementAllowedDifference.Value} {_pressureUnit}H2O)" 
                        : $"{DiverField.WpfClient.Properties.Resources.DifferenceLimit} {ManualMeasurementAllowedDifference.Value} {LengthUnit})";
                } 

                return DiverField.WpfClient.Properties.Resources.DifferenceLimit + " " + DiverField.WpfClient.Properties.Resources.NoLimitSet + ")";
            }
        }

        /// <summary>
        /// Same shape as ManualMeasurementDifferenceTextLimit, but in minutes. A limit of 10 ends
        /// the caption with " 10 min)".
        /// </summary>
        public string TimeDifferenceTextLimit
        {
            get
            {
                if (MaxProjectTimeAndDiverTimeDifference.HasValue)
                {
                    return $"{DiverField.WpfClient.Properties.Resources.DifferenceLimit} {MaxProjectTimeAndDiverTimeDifference.Value} min)";
                }

                return DiverField.WpfClient.Properties.Resources.DifferenceLimit + " " + DiverField.WpfClient.Properties.Resources.NoLimitSet + ")";
            }
        }

        public int DownloadPercent
        {
            get => _downloadPercent;
            set => Set(ref _downloadPercent, value);
        }

        public string FieldNotes
        {
            get => _fieldNotes;
            set {
                Set(ref _fieldNotes, value);
                NotifyOfPropertyChange(() => FieldNotesValid);
                NotifyOfPropertyChange(() => CanSaveData);
                // The character counter and the save gate both follow the notes text, so each is
                // raised on every edit.
                NotifyOfPropertyChange(() => FieldNotesCharactersCount);
            }
        }

        public string OriginalFieldNotes
        {
            get => _originalFieldNotes;
            set => Set(ref _originalFieldNotes, value);
        }

        /// <summary>
        /// Null notes count as zero characters.
        /// </summary>
        public int FieldNotesCharactersCount => FieldNotes?.Length ?? 0;

        /// <summary>
        /// Null notes count as empty, so only text longer than 4000 characters fails, and that
        /// blocks CanSaveData.
        /// </summary>
        public bool FieldNotesValid => (_fieldNotes ?? string.Empty).Length <= 4000;

        /// <summary>
        /// A plain reference and value comparison of the two strings. Loading sets
        /// OriginalFieldNotes right after FieldNotes, so this starts out false.
        /// </summary>
        public bool FieldNotesChanged => _fieldNotes != _originalFieldNotes;

        /// <summary>
        /// Needs both a non-blank DiverAction text and a pending action other than the zero value
        /// of ActionsEnum.
        /// </summary>
        public bool HasActions => !string.IsNullOrWhiteSpace(DiverAction) &&
            _locationViewModel.ActionDiver != 0;

        public bool HasManualInstructions => !string.IsNullOrWhiteSpace(Instructions);

        public string Instructions => _locationViewModel?.Location?.Instructions;
        
        public string FieldActionDiverStatus => _locationViewModel?.Location?.FieldActionDiverStatus;

        /// <summary>
        /// Splits on each newline character on its own, so both CR and LF end the first line.
        /// "Check cap\r\nReplace seal" gives "Check cap", and text that starts with a newline gives
        /// an empty header.
        /// </summary>
        public string InstructionsHeader => Instructions?.Split(Environment.NewLine.ToCharArray()).FirstOrDefault();

        /// <summary>
        /// Three outcomes. If the stored status is blank or the action is completed, a completed
        /// action shows the localized completed key, such as DiverRestarted for RestartDiver, and
        /// an uncompleted one shows the location's own DiverAction text. Otherwise the stored
        /// status, such as DiverNotRestarted, is looked up as a resource key.
        /// ResourceManager.GetString returns null for a key it does not know.
        /// </summary>
        public string DiverAction =>
            string.IsNullOrWhiteSpace(_locationViewModel?.FieldActionDiverStatus) || ActionDiverCompleted 
            ? (ActionDiverCompleted ? DiverField.WpfClient.Properties.Resources.ResourceManager.GetString(ReturnCompletedAction(_locationViewModel?.ActionDiver), DiverField.WpfClient.Properties.Resources.Culture) : _locationViewModel?.DiverAction)
            : DiverField.WpfClient.Properties.Resources.ResourceManager.GetString(_locationViewModel?.FieldActionDiverStatus, DiverField.WpfClient.Properties.Resources.Culture);

        public bool HasDiverLinkConnection
        {
            get
                => _hasDiverLinkConnection;
            set {
                Set(ref _hasDiverLinkConnection, value);
                NotifyOfPropertyChange(() => HasDiverLinkConnection);
                // A Bluetooth connection always removes the programming option, because
                // IsProgramDiver requires HasDiverLinkConnection to be false.
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        /// <summary>
        /// Maps the pending action to the resource key stored as FieldActionDiverStatus when the
        /// action was not done. NoAction, unknown values and null give an empty string.
        /// CancelDownload and SaveDataMonitoringPointScreen use it.
        /// </summary>
        private string ReturnFailedAction(ActionsEnum? actionDiver)
        {
            switch (actionDiver)
            {
                case ActionsEnum.RestartDiver:
                    return "DiverNotRestarted";
                case ActionsEnum.ReprogramExistingDiver:
                    return "DiverNotReprogrammed";
                case ActionsEnum.ReplaceExistingDiver:
                    return "DiverNotReplaced";
                case ActionsEnum.InstallNewDiver:
                    return "DiverNotInstalled";
            }

            return string.Empty;
        }

        /// <summary>
        /// The completed counterpart of ReturnFailedAction. DiverAction localizes its result, and
        /// SyncDiverClock stores the literal "DiverRestarted", which matches the RestartDiver case
        /// here.
        /// </summary>
        private string ReturnCompletedAction(ActionsEnum? actionDiver)
        {
            switch (actionDiver)
            {
                case ActionsEnum.RestartDiver:
                    return "DiverRestarted";
                case ActionsEnum.ReprogramExistingDiver:
                    return "DiverReprogrammed";
                case ActionsEnum.ReplaceExistingDiver:
                    return "DiverReplaced";
                case ActionsEnum.InstallNewDiver:
                    return "DiverInstalled";
            }

            return string.Empty;
        }

        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            set
            {
                // Loading data is the step that enables saving, the graph tab, the programming
                // option and leaving the screen, so all four are raised.
                Set(ref _isDataLoaded, value);
                NotifyOfPropertyChange(() => CanSaveData);
                NotifyOfPropertyChange(() => IsGraphTabEnabled);
                NotifyOfPropertyChange(() => IsProgramDiver);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public bool NoNeedToDownloadData
        {
            get => _noNeedToDownloadData;
            set
            {
                // Raises the same gates as IsDataLoaded except the graph tab, which depends only
                // on loaded data.
                Set(ref _noNeedToDownloadData, value);
                NotifyOfPropertyChange(() => CanSaveData);
                NotifyOfPropertyChange(() => IsProgramDiver);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. The ProgressNotify callbacks and the
        /// completion checks read it, and each download resets it to false when it starts.
        /// </summary>
        public bool IsDownloadCancelled { get; set; }

        public bool IsDownloading
        {
            get => _isDownloading;
            set
            {
                // Also read by KeepBluetoothAliveTimer, which skips its poll during a download,
                // and by SetCursorLeavingCancelDownload, which shows the wait cursor.
                Set(ref _isDownloading, value);
                NotifyOfPropertyChange(() => CanSaveData);
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        public bool IsDownloadStarted
        {
            get => _isDownloadStarted;
            set
            {
                Set(ref _isDownloadStarted, value);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        /// <summary>
        /// In read-only mode the tab follows the stored processed flag of the location, defaulting
        /// to false. Otherwise it follows IsDataLoaded.
        /// </summary>
        public bool IsGraphTabEnabled => IsReadOnly
            ? _locationViewModel?.IsProcessed ?? false
            : IsDataLoaded;

        public bool IsBaroLinkData
        {
            get => _isBaroLinkData;
            set
            {
                Set(ref _isBaroLinkData, value);
                NotifyOfPropertyChange(() => IsDiverCheckTabVisible);
            }
        }

        public bool IsDiverCheckTabVisible => !IsBaroLinkData;

        public bool IsDiverTimeAvailable => DiverTime.HasValue;

        /// <summary>
        /// The programming option appears only when the pending action is NoAction or RestartDiver,
        /// data is loaded, nothing is downloading and no Bluetooth link is open. At least one check
        /// that has a limit must also fail, and a check without a limit never counts. For example,
        /// with no difference limit and a 5-minute time limit, an 8-minute drift enables it through
        /// the time check alone.
        /// </summary>
        public bool IsProgramDiver => (_locationViewModel?.ActionDiver == ActionsEnum.None || 
                                       _locationViewModel?.ActionDiver == ActionsEnum.RestartDiver) &&
                                      !IsDownloading && 
                                      IsDataLoaded && 
                                      (
                                          (IsManualMeasurementAllowedDifferenceSet && !IsManualMeasurementWithinAllowed) ||
                                          (IsTimeDifferenceSet && !IsTimeDifferenceWithinAllowed)
                                      ) &&
                                      !HasDiverLinkConnection;

        /// <summary>
        /// Compares the absolute difference with the limit. With no limit set the limit is 0, so
        /// only an exact match passes, and a missing difference never passes. For example, a
        /// difference of -0.030 against a limit of 0.05 is within.
        /// </summary>
        public bool IsManualMeasurementWithinAllowed => ManualMeasurementDifference.HasValue &&
                                                        Math.Abs(ManualMeasurementDifference.Value) <= ManualMeasurementAllowedDifference.GetValueOrDefault(0);

        public bool IsManualMeasurementAllowedDifferenceSet => ManualMeasurementAllowedDifference.HasValue;

        public bool IsTimeDifferenceSet => MaxProjectTimeAndDiverTimeDifference.HasValue;

        public bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                Set(ref _isReadOnly, value);
                NotifyOfPropertyChange(() => CanGoBack);
            }
        }

        public bool IsLocationDataChanged
        {
            get => _isLocationDataChanged;
            set => Set(ref _isLocationDataChanged, value);
        }

        /// <summary>
        /// The decimal limit is cut to whole minutes by the int cast, so 2.9 becomes 2, and null
        /// becomes 0, which lets only identical times pass. Duration makes the drift sign-free. No
        /// logger time means not within.
        /// </summary>
        public bool IsTimeDifferenceWithinAllowed => DiverTime.HasValue && 
            (ProjectTime - DiverTime.Value).Duration() <= TimeSpan.FromMinutes((int) MaxProjectTimeAndDiverTimeDifference.GetValueOrDefault());

        public string LengthUnit
        {
            get => _lengthUnit;
            set
            {
                Set(ref _lengthUnit, value);
                NotifyOfPropertyChange(() => ManualMeasurementDifferenceTextLimit);
                NotifyOfPropertyChange(() => DifferenceUnit);
            }
        }

        public double? ManualMeasurementAllowedDifference
        {
            get => _manualMeasurementAllowedDifference;
            set
            {
                // The limit affects the range check, its caption, the "is set" flag and the
                // programming option, so all four are raised.
                Set(ref _manualMeasurementAllowedDifference, value);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => ManualMeasurementDifferenceTextLimit);
                NotifyOfPropertyChange(() => IsManualMeasurementAllowedDifferenceSet);
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        public decimal? MaxProjectTimeAndDiverTimeDifference
        {
            get => _maxProjectTimeAndDiverTimeDifference;
            set
            {
                // Mirrors ManualMeasurementAllowedDifference for the time check.
                Set(ref _maxProjectTimeAndDiverTimeDifference, value);
                NotifyOfPropertyChange(() => IsTimeDifferenceWithinAllowed);
                NotifyOfPropertyChange(() => TimeDifferenceTextLimit);
                NotifyOfPropertyChange(() => IsTimeDifferenceSet);
                NotifyOfPropertyChange(() => IsProgramDiver);
            }
        }

        /// <summary>
        /// Water-level mode needs all four values: the manual reading minus (cable length minus
        /// water column), where the water column is logger pressure minus barometric pressure. For
        /// example, manual 2.50, cable 10.00, pressure 8.20 and barometric 1.00 give 2.50 − (10.00
        /// − 7.20) = −0.30. Pressure mode needs only two values: 8.20 − 1.00 = 7.20. Both modes
        /// round to three decimals, and any missing input gives null.
        /// </summary>
        public double? ManualMeasurementDifference
        {
            get
            {
                if (!CompareDiverToBarometricPressure)
                {
                    return (ManualMeasurementValue.HasValue && CableLength.HasValue && DiverPressure.HasValue && BarometricPressure.HasValue)
                        ? (double?)Math.Round((double)ManualMeasurementValue - ((double)CableLength - ((double)DiverPressure - (double)BarometricPressure)), 3)
                        : null;
                }
                else
                {
                    return (DiverPressure.HasValue && BarometricPressure.HasValue)
                        ? (double?)Math.Round((double)DiverPressure - (double)BarometricPressure, 3)
                        : null;
                }
            }
        }

        public double? ManualMeasurementValue
        {
            get => _manualMeasurementValue;
            set {
                Set(ref _manualMeasurementValue, value);
                NotifyOfPropertyChange(() => ManualMeasurementDifference);
                NotifyOfPropertyChange(() => IsManualMeasurementWithinAllowed);
                NotifyOfPropertyChange(() => IsProgramDiver);
                // Each edit stamps the time with the current project time, so a stored
                // ManualMeasurementTime must be assigned after this property.
                ManualMeasurementTime = _projectTimeProvider?.GetCurrentProjectTime();
                // Flags the location as changed only when the new value differs from the last
                // stored measurement. The location's LastManualMeasurement must therefore exist
                // whenever this setter runs.
                if (!_locationViewModel.Location.LastManualMeasurement.MeasurementValue.Equals(ManualMeasurementValue))
                {
                    IsLocationDataChanged = true;
                }
            }
        }

        public DateTime? ManualMeasurementTime
        {
            get => _manualMeasurementTime;
            set => Set(ref _manualMeasurementTime, value);
        }

        public string PressureUnit
        {
            get => _pressureUnit;
            set
            {
                // Changing the unit name refreshes both the unit and the limit caption that embed
                // it.
                Set(ref _pressureUnit, value);
                NotifyOfPropertyChange(() => DifferenceUnit);
                NotifyOfPropertyChange(() => ManualMeasurementDifferenceTextLimit);
            }
        }

        public string ProcessingError
        {
            get => _processingError;
            set => Set(ref _processingError, value);
        }

        public DateTime ProjectTime
        {
            get => _projectTime;
            set
            {
                // TimeDifference and the time check both read ProjectTime, so both are raised.
                Set(ref _projectTime, value);
                NotifyOfPropertyChange(() => TimeDifference);
                NotifyOfPropertyChange(() => IsTimeDifferenceWithinAllowed);
            }
        }

        /// <summary>
        /// Raw bytes from the last download. They are passed to ILocationSaver together with
        /// DatFileName and DataSeries.
        /// </summary>
        public byte[] RawDiverData { get; set; }

        public string SamplesTaken
        {
            get => _samplesTaken;
            set => Set(ref _samplesTaken, value);
        }

        /// <summary>
        /// Picks the save button caption. A completed action or NoAction gives SaveAndExit.
        /// RestartDiver and ReprogramDiver give their own captions except in read-only mode, where
        /// they fall back to SaveAndExit. ReplaceDiver and InstallDiver always give theirs, and any
        /// other value gives SaveAndExit.
        /// </summary>
        public string SaveDataButtonContent =>
            ActionDiverCompleted ? DiverField.WpfClient.Properties.Resources.SaveAndExit : (
            _locationViewModel?.ActionDiver == ActionsEnum.None ? DiverField.WpfClient.Properties.Resources.SaveAndExit : (
            _locationViewModel?.ActionDiver == ActionsEnum.RestartDiver ? (IsReadOnly ? DiverField.WpfClient.Properties.Resources.SaveAndExit : DiverField.WpfClient.Properties.Resources.SaveAndRestart) : (
            _locationViewModel?.ActionDiver == ActionsEnum.ReprogramExistingDiver ? (IsReadOnly ? DiverField.WpfClient.Properties.Resources.SaveAndExit : DiverField.WpfClient.Properties.Resources.SaveAndReprogram) : (
            _locationViewModel?.ActionDiver == ActionsEnum.ReplaceExistingDiver ? DiverField.WpfClient.Properties.Resources.SaveAndReplace : (
            _locationViewModel?.ActionDiver == ActionsEnum.InstallNewDiver ? DiverField.WpfClient.Properties.Resources.SaveAndInstall : DiverField.WpfClient.Properties.Resources.SaveAndExit)))));

        public string SerialNumber
        {
            get => _serialNumber;
            set => Set(ref _serialNumber, value);
        }

        public string SerialInformation
        {
            get => _serialInformation;
            set => Set(ref _serialInformation, value);
        }

        /// <summary>
        /// Logger time minus project time, so a positive value means the logger clock is ahead.
        /// Without a logger time the result is a zero span.
        /// </summary>
        private TimeSpan DaysTimeDifference =>
            DiverTime.HasValue
                ? DiverTime.Value - ProjectTime
                : default(TimeSpan);

        /// <summary>
        /// The custom hh:mm:ss format drops the sign, so a minus is added back for spans under a
        /// day. A logger 5 minutes behind gives "-00:05:00", and one that is 1 day 2 hours ahead
        /// gives "1 02:00:00". For a negative span of a day or more, the day count carries its own
        /// minus sign, as in "-1 02:00:00".
        /// </summary>
        public string TimeDifference
        {
            get
            {
                if (DiverTime.HasValue)
                {
                    if (Math.Abs(DaysTimeDifference.Days) > 0)
                    {
                        return string.Format("{0} {1}", DaysTimeDifference.Days.ToString(), DaysTimeDifference.ToString(@"hh\:mm\:ss"));
                    }

                    return $"{(Math.Sign(DaysTimeDifference.TotalSeconds) == -1 ? "-" : "")}{DaysTimeDifference.ToString(@"hh\:mm\:ss")}";
                }

                return string.Empty;
            }
        }

        public bool IsProgramDiverInitiated
        {
            get => _isProgramDiverInitiated;
            set => Set(ref _isProgramDiverInitiated, value);
        }

        /// <summary>
        /// Awaits the Bluetooth disconnect before changing screens, so the link and its keep-alive
        /// timer are released first.
        /// </summary>
        public async void Close()
        {
            Log.Info("Closing Monitoring Point View");
            await DisconnectDiverLink();
            _shell.ActivateScreen<MainViewModel>();
        }

        /// <summary>
        /// Asks for confirmation. Only the OK action cancels anything, and declining leaves the
        /// download running.
        /// </summary>
        public void CancelDownload()
        {
            Log.Info("Canceling download data from the Diver");
            _shell.ShowMessage(new Message()
            {
                ShowCancel = true,
                CancelText = DiverField.WpfClient.Properties.Resources.No,
                OkText = DiverField.WpfClient.Properties.Resources.Yes,
                Title = DiverField.WpfClient.Properties.Resources.CancelMessage_Title,
                Text = DiverField.WpfClient.Properties.Resources.CancelMessage_Text,
                Style = MessageStyle.Normal,
                OkAction = () =>
                {
                    // On OK, the pending action is marked as failed on the in-memory location.
                    // IsDataLoaded is then set so saving and leaving become possible while the
                    // cancelled download winds down through the token.
                    var location = _locationViewModel.Location;
                    _bleDeviceMonitor?.DisconnectAsync();
                    location.FieldActionDiverStatus =
                        ReturnFailedAction(_locationViewModel?.ActionDiver);
                    IsDownloadCancelled = true;
                    IsDataLoaded = true;
                    _cancellationTokenSource.Cancel();
                    SetCursorLeavingCancelDownload();

                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// Stops a running download first, then drops any Bluetooth link. It asks to save only when
        /// the location values, the notes or the comparison mode changed. Declining goes straight
        /// back to the main screen; accepting leaves navigation to SaveDataMonitoringPointScreen.
        /// </summary>
        public async void GoBack()
        {
            Log.Info("Going back from Monitoring Point View to Main View");
            // A download that is already cancelled is not cancelled again, so only the cursor is
            // reset.
            if (IsDownloading && !IsDownloadCancelled)
            {
                IsDownloadCancelled = true;
                _cancellationTokenSource?.Cancel();
                SetCursorLeavingCancelDownload();
            } 
            else
            {
                ResetMouseOverrideCursor();
            }

            await DisconnectDiverLink();

            // These three flags are the only triggers for the save prompt; with none set, the
            // screen is left without one.
            if (IsLocationDataChanged || FieldNotesChanged || CompareDiverToBarometricPressureChanged)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Normal,
                    Title = DiverField.WpfClient.Properties.Resources.SaveDataBeforeLeavingMonitoringPoint_Title,
                    Text = DiverField.WpfClient.Properties.Resources.SaveDataBeforeLeavingMonitoringPoint_Text,
                    ShowCancel = true,
                    CancelText = DiverField.WpfClient.Properties.Resources.No,
                    OkText = DiverField.WpfClient.Properties.Resources.Yes,
                    OkAction = async () =>
                    {
                        _shell.HideMessage();
                        using(_shell.Wait((Control)this.GetView(), true))
                        {
                            await SaveDataMonitoringPointScreen();
                        }
                    },
                    CancelAction = () =>
                    {
                        _shell.ActivateScreen<MainViewModel>();
                        _shell.HideMessage();
                    }
                });
            }
            else
            {
                _shell.ActivateScreen<MainViewModel>();
            }
        }
        public async Task LoadData()
        {
            // Each load starts with no Bluetooth link. A failure on the cable path may later open
            // one through the device picker.
            HasDiverLinkConnection = false;
            try
            {
                Log.Info("Loading data for a location");
                using (_shell.Wait((Control)this.GetView(), false))
                {
                    // The logger object must exist before either branch, because
                    // LoadDataFromLogger and the Bluetooth picker path both use _logger.
                    await InitializeLogger();
                    DataSeriesGraph dataSeriesGraph;

                    if (IsReadOnly)
                    {
                        _locationViewModel = _applicationContext.CurrentLocation;
                        // Reloads the full location from the database by the id of the current
                        // context entry, so the screen shows the stored details rather than the
                        // list summary.
                        _locationViewModel = LocationViewModel.FromLocation(
                            await _dbService.GetLocationDetails(_locationViewModel.Id),
                            _applicationContext,
                            _projectTimeProvider);
                        DiverName = _locationViewModel.Name;
                        ActualPressureUnit = _locationViewModel.ParameterPressureUnit;
                        ActualBarometricPressureUnit = _locationViewModel.BarometricPressureUnit;
                        LengthUnit = _applicationContext.Settings.LengthUnitExportName;
                        PressureUnit = _applicationContext.Settings.PressureUnitExportName;
                        Capacity = _locationViewModel?.Location?.LocationLoggerSettings?.Capacity;
                        ManualMeasurementAllowedDifference = _locationViewModel.DiverManualMeasurementDifference;
                        MaxProjectTimeAndDiverTimeDifference = _locationViewModel?.Location?.MaxProjectTimeAndDiverTimeDifference;
                        SerialNumber = _locationViewModel?.Location?.Logger?.SerialNumber;
                        ActionDiverCompleted = _locationViewModel?.ActionDiverCompleted ?? false;
                        CompareDiverToBarometricPressure = _locationViewModel?.CompareDiverToBarometricPressure ?? false;
                        // Restores the stored readings and times; the limits and units assigned
                        // above are already in place when it runs.
                        await LoadDataFromLocation(_locationViewModel);
                        // A stored logger type of 23, the same number InitBaroLogger uses as
                        // TypeID, marks the location's data as barometric and hides the check tab.
                        IsBaroLinkData = _locationViewModel.Location.Logger?.LoggerTypeId == 23;
                        dataSeriesGraph = await _dbService.GetDataSeriesGraphByLocationId(_locationViewModel.Id, _applicationContext.Settings);
                        DataGraphViewModel = new DataGraphViewModel(dataSeriesGraph, _applicationContext);

                        if (dataSeriesGraph != null)
                        {
                            var lastDataSeries = _locationViewModel?.Location?.LastDataSeries;
                            // The sample count is the stored data length divided by the number of
                            // graph parameters. For example, a length of 2000 over 2 parameters
                            // with capacity 48000 shows "1000 / 48000".
                            if (lastDataSeries != null)
                                SamplesTaken = $"{(lastDataSeries.DataLength / dataSeriesGraph.Parameters.Count)} / {Capacity}";
                        }
                    }
                    else
                    {
                        // Cable path. Settings and live values are read first, and any exception
                        // thrown here lands in the catch below, which decides on the Bluetooth
                        // fallback.
                        await LoadDataFromLogger();
                        Capacity = _logger.Capacity;
                        // Samples taken are capacity minus memory left, so capacity 48000 and
                        // 46000 left show "2000 / 48000".
                        SamplesTaken = $"{(Capacity - _logger.MemoryLeft)} / {Capacity}";
                        DiverName = _locationViewModel.Name;
                        ManualMeasurementAllowedDifference = _locationViewModel.DiverManualMeasurementDifference;
                        MaxProjectTimeAndDiverTimeDifference = _locationViewModel?.Location?.MaxProjectTimeAndDiverTimeDifference;
                        ActionDiverCompleted = _locationViewModel?.ActionDiverCompleted ?? false;
                        CompareDiverToBarometricPressure = _locationViewModel?.CompareDiverToBarometricPressure ?? false;
                        // Copies the freshly read logger settings onto the location so they are
                        // saved with it. This is skipped when the location has no settings object.
                        var locationSettings = _locationViewModel?.Location?.LocationLoggerSettings;
                        if(locationSettings != null)
                        { 
                            locationSettings.DateTimeLastUpdate =
                                _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
                            locationSettings.FirmwareVersion = _logger.FirmwareVersion;
                            locationSettings.SampleMode = _logger.SampleMethod;
                            locationSettings.SampleRate = _logger.SampleRate;
                            locationSettings.AltitudeUnit = _logger.AltitudeUnit;
                            locationSettings.Altitude = _logger.AltitudeValue;
                            locationSettings.PressureRangeValue = _logger.PressureRangeValue;
                            locationSettings.PressureRangeUnit = _logger.PressureRangeUnit;
                            locationSettings.ConductivityRangeUnit = _logger.ConductivityRangeUnit;
                            locationSettings.ConductivityRangeValue = _logger.ConductivityRangeValue;
                            locationSettings.ConductivityType = _logger.ConductivityType;
                            locationSettings.Capacity = _logger.Capacity;
                            locationSettings.SamplesTaken = _logger.Capacity - _logger.MemoryLeft;
                            // Battery left is the complement of BatteryUsed, so 30 used gives 70.
                            locationSettings.BatteryLeft = 100 - _logger.BatteryUsed;
                            locationSettings.Status = _logger.Status.ToString();
                        }

                        Log.Info("Location: " + DiverName);
                        NotifyProperties();

                        // The download is awaited here. A cancel is reported through IsCancelled
                        // rather than an exception, and only results that were not cancelled are
                        // applied below.
                        var downloadResult = await DownloadData();

                        if (downloadResult.IsCancelled == false)
                        {
                            if (_applicationContext.CurrentProject.ExportOnDownload && downloadResult.DataSeries != null)
                            {
                                _monSerializationService.Export(downloadResult.DataSeries,
                                    _applicationContext.CurrentLocation.Location,
                                    _logger,
                                    _applicationContext.CurrentProject, 
                                    _applicationContext.Settings);
                            }

                            RawDiverData = downloadResult.RawData;
                            DatFileName = downloadResult.DatFileName;
                            DataSeries = downloadResult.DataSeries;
                            DataSeries.SerialInformation = SerialInformation;
                            // The time of the first sample is taken only when the first parameter
                            // has at least one data point.
                            if (downloadResult.DataSeries.Parameters.Any() && downloadResult.DataSeries.Parameters[0].DataPoints.Any())
                            {
                                DataSeries.TimeFirstSampleLastDownload = downloadResult.DataSeries.Parameters[0].DataPoints[0].ParameterTime.Value;
                            }

                            // The series is thinned before the chart model is built, so the graph
                            // gets at most the configured number of points per parameter.
                            downloadResult.Graph = await ReduceNumberOfDataPoints(downloadResult.Graph);
                            DataGraphViewModel = new DataGraphViewModel(downloadResult.Graph, _applicationContext);
                            IsLocationDataChanged = true;
                            locationSettings.DateTimeLastDataDownload =
                                _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
                        }
                    }

                    NotifyProperties();
                    // Set last, after every value is in place, because it enables saving, the
                    // graph tab and the programming option.
                    IsDataLoaded = true;
                }
            }
            catch (Exception e)
            {
                // A port error or a detected Bluetooth link means no cabled logger answered. When
                // the ConnectToDiverLink app setting is "true", the Bluetooth path is tried
                // instead and the method returns before the generic error below.
                if (e is CommunicationExceptionInvalidPort || e is CommunicationExceptionDiverLinkIsConnected)
                {
                    if (ConfigurationManager.AppSettings["ConnectToDiverLink"].ToLower() == "true")
                    {
                        Log.Info("Found Diver-Link in range");
                        if (BLEDeviceWatcher.IsBluetoothEnabled())
                        {
                            // Both handlers are attached before the dialog opens, so a selection
                            // or connection error raised from it reaches this screen.
                            var devicePicker = new BluetoothDevicePickerViewModel(_eventAggregator, _shell);
                            devicePicker.OnDeviceSelected += DevicePickerModel_OnDeviceSelected;
                            devicePicker.OnDeviceConnectionError += DevicePickerModel_OnDeviceConnectionError;

                            // start the device picker
                            _windowManager.ShowDialog(devicePicker);
                        }
                        else
                        {
                            _shell.ShowMessage(new Message()
                            {
                                Title = DiverField.WpfClient.Properties.Resources.ERROR_DiverConnection_Tile,
                                Style = MessageStyle.Error,
                                Text = DiverField.WpfClient.Properties.Resources.BluetoothErrorMessage,
                                ShowCancel = false,
                                OkAction = () =>
                                {
                                    _shell.ActivateScreen<MainViewModel>();
                                    _shell.HideMessage();
                                }
                            });
                        }

                        // Returning here skips the error messages below, because the picker or the
                        // Bluetooth-disabled message now owns the flow.
                        return;
                    }
                }

                // A defective cable gets its own message, and OK returns to the main screen.
                if (e is CommunicationExceptionCableDefect)
                {
                    _shell.ShowMessage(new Message()
                    {
                        Title = DiverField.WpfClient.Properties.Resources.ERROR_DiverConnection_Tile,
                        Style = MessageStyle.Error,
                        Text = DiverField.WpfClient.Properties.Resources.BluetoothLEDeviceDTXCableErrorMessage,
                        ShowCancel = false,
                        OkAction = () =>
                        {
                            _shell.ActivateScreen<MainViewModel>();
                            _shell.HideMessage();
                        }
                    });
                }
                else if (e is CommunicationExceptionUnlockDataRead
                         || e != null
                         || e is CommunicationExceptionDiverNotConnected)
                {
                    // Every other exception reaches this branch. Unlock-read failures add an error
                    // code line to the text.
                    string errorTextExtra = string.Empty;
                    if (e is CommunicationExceptionUnlockDataRead)
                    {
                        errorTextExtra = "\n[Error code: 2]";
                    }

                    // ProcessingError holds the resource name produced by GetNameOf, not the
                    // localized text.
                    this.ProcessingError = await GetNameOf(() => DiverField.WpfClient.Properties.Resources.ERROR_DiverConnection_Tile);
                    
                    Log.Error(e, "ReadSettingsFromLogger exception");

                    _shell.ShowMessage(new Message()
                    {
                        Style = MessageStyle.Error,
                        ShowCancel = false,
                        Title = DiverField.WpfClient.Properties.Resources.ERROR_DiverConnection_Tile,
                        Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text + errorTextExtra,
                        OkAction = () =>
                        {
                            // OK resets the cursor, drops any Bluetooth link that was opened and
                            // returns to the main screen.
                            ResetMouseOverrideCursor();
                            _bleDeviceMonitor?.DisconnectAsync();
                            _shell.ActivateScreen<MainViewModel>();
                            _shell.HideMessage();
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Continues loading after the user picks a Bluetooth device. It first reads the live
        /// values the monitor already holds, then the settings and any download. The keep-alive
        /// timer starts only when all of that succeeds. Each typed failure shows its own message,
        /// and OK disconnects the device after returning to the main screen.
        /// </summary>
        private async void DevicePickerModel_OnDeviceSelected(object sender, BLEDeviceMonitor bleDeviceMonitor)
        {
            try
            {
                // Marks the link as open before any reading, which removes the programming option
                // and shows the check tab.
                HasDiverLinkConnection = true;
                IsBaroLinkData = false;
                _bleDeviceMonitor = bleDeviceMonitor;
                // Live pressure and barometric values come first. ReadDeviceBLESettings may then
                // throw the unlock, not-connected and not-supported exceptions caught below.
                ReadDeviceBLEActualData(bleDeviceMonitor);
                await ReadDeviceBLESettings(bleDeviceMonitor);
                _keepBluetoothAliveTimer = new Timer(KeepBluetoothAliveTimer, 0, DiverLinkKeepAliveInterval,
                    DiverLinkKeepAliveInterval);
            }
            catch (CommunicationExceptionDiverNotConnected exception)
            {
                Log.Info(exception, "Diver communication error");
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = async () =>
                    {
                        _shell.ActivateScreen<MainViewModel>();
                        _shell.HideMessage();
                        await bleDeviceMonitor.DisconnectAsync();
                    }
                });
            }
            catch (DiverNotUnlockedException exception)
            {
                Log.Info(exception, "Diver not unlocked error");
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverNotUnlocked,
                    OkAction = async () =>
                    {
                        _shell.ActivateScreen<MainViewModel>();
                        _shell.HideMessage();
                        await bleDeviceMonitor.DisconnectAsync();
                    }
                });
            }
            catch (DiverNotSupportedException exception)
            {
                Log.Info(exception, "Diver not supported error");
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverNotSupported,
                    OkAction = async () =>
                    {
                        _shell.ActivateScreen<MainViewModel>();
                        _shell.HideMessage();
                        await bleDeviceMonitor.DisconnectAsync();
                    }
                });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "Diver problem, " + exception.Message);
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = async () =>
                    {
                        _shell.ActivateScreen<MainViewModel>();
                        _shell.HideMessage();
                        await bleDeviceMonitor.DisconnectAsync();
                    }
                });
            }
        }

        /// <summary>
        /// Shows a message for four E1 status codes, each with an OK that only hides the message.
        /// Navigation back to the main screen happens at once for every code, and codes not listed
        /// show no message at all.
        /// </summary>
        private void DevicePickerModel_OnDeviceConnectionError(object sender, DiverConnectedEventArgs diverConnectedEventArgs)
        {
            var e1StatusCode = diverConnectedEventArgs.E1StatusCode;
            Log.Info($"Cannot connect to Diver through Diver-Link: {e1StatusCode}");

            if (e1StatusCode == E1StatusCodes.DXTCableNotConnected)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.BluetoothLEDeviceDTXCableErrorMessage,
                    OkAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }
            else if (e1StatusCode == E1StatusCodes.DXTCableConnectedDiverNotConnected)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }
            else if (e1StatusCode == E1StatusCodes.DXTCableLeakageCurrent)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }
            else if (e1StatusCode == E1StatusCodes.ErrorResponse)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }

            _shell.ActivateScreen<MainViewModel>();
        }

        /// <summary>
        /// Releases the keep-alive timer and the Bluetooth link. A second call does nothing,
        /// because the monitor field is cleared.
        /// </summary>
        private async Task DisconnectDiverLink()
        {
            if (_bleDeviceMonitor != null)
            {
                _keepBluetoothAliveTimer.Dispose();
                await _bleDeviceMonitor.DisconnectAsync();
                _bleDeviceMonitor = null;
            }
        }

        /// <summary>
        /// Fills _logger from the Bluetooth settings, matches or creates the location, and then
        /// either starts a Bluetooth download or marks the data as loaded without one, depending on
        /// the DownloadDataDiverLink app setting.
        /// </summary>
        private async Task ReadDeviceBLESettings(BLEDeviceMonitor device)
        {
            Log.Info("Read Diver Settings through Diver-Link");

            // When type and firmware cannot be read, the exception depends on the TypeID left on
            // the logger: 21 raises DiverNotUnlockedException, -1 raises
            // CommunicationExceptionDiverNotConnected, and any other value raises
            // DiverNotSupportedException.
            if (!ReadBLEDiverTypeAndFirmwareVersion(device))
            {
                if (_logger.TypeID == 21)
                    throw new DiverNotUnlockedException();
                if (_logger.TypeID == -1)
                    throw new CommunicationExceptionDiverNotConnected();

                throw new DiverNotSupportedException();
            }
            

            // InitBLE runs on the logger before the individual readers assign its fields, so keep
            // this order.
            _logger.InitBLE();
            ReadBLESerialNumberChannelsBatteryUsed(device);
            ReadBLELowBatteryVoltageFlag(device);
            ReadBLELocation(device);
            ReadBLESampleRate(device);
            ReadBLESampleMethod(device);
            ReadBLEStatusAndMemory(device);
            ReadBLEPresureRange(device);
            ReadBLEConductivityRange(device);
            ReadBLEConductivityType(device);
            ReadBLEDiverDateTime(device);
            // The start time is read only when Bluetooth downloads are enabled, the same setting
            // that selects the download branch below.
            if (ConfigurationManager.AppSettings["DownloadDataDiverLink"].ToLower() == "true")
                ReadBLEStartDateTime(device);
            Capacity = _logger.Capacity;
            SamplesTaken = $"{(Capacity - _logger.MemoryLeft)} / {Capacity}";
            Log.Info("SamplesTaken: " + SamplesTaken);
            // The location is matched by name, ignoring case, so "mp-01" matches "MP-01". The
            // first match wins when names repeat. With no match, InitializeLocationFromLogger
            // builds a new location from the logger.
            _locationViewModel = _applicationContext.Locations.FirstOrDefault(x =>
                string.Equals(x.Name, _logger.Location, StringComparison.CurrentCultureIgnoreCase));
            await InitializeLocationFromLogger();
            // Published to the application context, because the save and export paths read
            // CurrentLocation.
            _applicationContext.CurrentLocation = _locationViewModel;
            LengthUnit = _applicationContext.Settings.LengthUnitExportName;
            PressureUnit = _applicationContext.Settings.PressureUnitExportName;
            DiverName = _locationViewModel.Name;
            ManualMeasurementAllowedDifference = _locationViewModel.DiverManualMeasurementDifference;
            MaxProjectTimeAndDiverTimeDifference = _locationViewModel?.Location?.MaxProjectTimeAndDiverTimeDifference;
            CableLengthTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
            // The CableLength setter stamps CableLengthTime again with the current time,
            // overriding the line above.
            CableLength = _locationViewModel.CableLength;
            ManualMeasurementTime = _locationViewModel.ManualMeasurementTime;
            FieldNotes = _locationViewModel.Location?.Notes ?? string.Empty;

            if (ConfigurationManager.AppSettings["DownloadDataDiverLink"].ToLower() == "true") 
            {
                // Switches the monitor to the logger channel before starting the download. The
                // download ends later in _dataDownloader_BluetoothDownloadCompleted.
                _bleDeviceMonitor.SelectDiverLogger();
                await DownloadDataBLE(device);
                NotifyProperties();
            }
            else 
            {
                // Without a download the data counts as loaded and NoNeedToDownloadData enables
                // saving. The logger settings are then copied straight onto the location.
                IsReadOnly = false;
                IsDataLoaded = true;
                NoNeedToDownloadData = true;

                _locationViewModel.Location.LocationLoggerSettings.Capacity = _logger.Capacity;
                _locationViewModel.Location.LocationLoggerSettings.LoggerId = _logger.LoggerID;
                _locationViewModel.Location.LocationLoggerSettings.SamplesTaken = _logger.Capacity - _logger.MemoryLeft;
                _locationViewModel.Location.LocationLoggerSettings.SampleMode = _logger.SampleMethod;
                _locationViewModel.Location.LocationLoggerSettings.PressureRangeUnit = _logger.PressureRangeUnit;
                _locationViewModel.Location.LocationLoggerSettings.PressureRangeValue = _logger.PressureRangeValue;
                _locationViewModel.Location.LocationLoggerSettings.StartTime = _logger.StartDateTime;
                _locationViewModel.Location.LocationLoggerSettings.Status = _logger.Status.ToString();
                _locationViewModel.Location.LocationLoggerSettings.BatteryLeft = 100 - _logger.BatteryUsed;
                _locationViewModel.Location.LocationLoggerSettings.ConductivityRangeUnit = _logger.ConductivityRangeUnit;
                _locationViewModel.Location.LocationLoggerSettings.ConductivityRangeValue = _logger.ConductivityRangeValue;
                _locationViewModel.Location.LocationLoggerSettings.ConductivityType = _logger.ConductivityType;
                _locationViewModel.Location.LocationLoggerSettings.DateTimeLastDataDownload = new DateTime(1904, 1, 1);
                _locationViewModel.Location.LocationLoggerSettings.FirmwareVersion = _logger.FirmwareVersion;
                // The location's logger record is replaced by one holding only the type and serial
                // number.
                _locationViewModel.Location.Logger = new Core.Domain.Logger()
                {
                    LoggerTypeId = _logger.TypeID,
                    SerialNumber = _logger.SerialNumber
                };
            }
        }

        private void ReadDeviceBLEActualData(BLEDeviceMonitor device)
        {
            ReadBLEActualDataFromLogger(device);
            ReadBLEBaroPressureFromDiverLink(device);
        }

        /// <summary>
        /// Slices the settings string at fixed positions: characters 5–9 are the serial number,
        /// 11–12 the channel count, 2–3 the battery-used value, 16–35 the instrument number and
        /// 0–15 the serial information. All numeric parts are parsed as decimal. A string shorter
        /// than 36 characters makes Substring throw, and that exception propagates out of
        /// ReadDeviceBLESettings.
        /// </summary>
        private void ReadBLESerialNumberChannelsBatteryUsed(BLEDeviceMonitor device)
        {
            string serialNumber = device.DiverSettings.SerialNumber;
            if (serialNumber != null)
            {
                _logger.SerialNumber = serialNumber.Substring(5, 5);
                SerialNumber = _logger.SerialNumber;
                _logger.NumberOfChannels = Convert.ToInt32(serialNumber.Substring(11, 2).Trim(), 10);
                _logger.BatteryUsed = Convert.ToInt32(serialNumber.Substring(2, 2), 10);
                _logger.InstrumentNumber = serialNumber.Substring(16, 20);
                _logger.SerialInformation = serialNumber.Substring(0, 16);
            }
        }
        
        private void ReadBLELowBatteryVoltageFlag(BLEDeviceMonitor device)
        {
            _logger.LowBattery = false;
        }
        /// <summary>
        /// The location is stored trimmed. LocationHasSpecialChars is set only when the trimmed
        /// name equals the fixed 20-character marker string compared below.
        /// </summary>
        private void ReadBLELocation(BLEDeviceMonitor device)
        {
            _logger.Location = device.DiverSettings.Location.Trim();
            _logger.LocationHasSpecialChars = false;
            if (_logger.Location != null && _logger.Location.Trim().Equals("þþþþþþþþþþþþþþþþþþþþ"))
            {
                _logger.LocationHasSpecialChars = true;
            }
        }

        private void ReadBLESampleRate(BLEDeviceMonitor device)
        {
            _logger.SampleRate = device.DiverSettings.SampleRate;
        }

        private void ReadBLESampleMethod(BLEDeviceMonitor device)
        {
            _logger.SampleMethod = device.DiverSettings.SampleMethod;
        }

        /// <summary>
        /// Characters 0–12, trimmed, hold the status word and characters 14–19 the memory left in
        /// decimal. "STARTED", "STOPPED" and "FUTURE START" map to their LoggerStatus values, and
        /// any other text maps to InvalidMemory.
        /// </summary>
        private void ReadBLEStatusAndMemory(BLEDeviceMonitor device)
        {
            string bLEStatusandMemory = device.DiverSettings.StatusAndMemory;
            if (bLEStatusandMemory != null)
            {
                _logger.MemoryLeft = Convert.ToInt32(bLEStatusandMemory.Substring(14, 6).Trim(), 10);
                switch (bLEStatusandMemory.Substring(0, 13).Trim())
                {
                    case "STARTED":
                        _logger.Status = LoggerStatus.Started;
                        break;
                    case "STOPPED":
                        _logger.Status = LoggerStatus.Stopped;
                        break;
                    case "FUTURE START":
                        _logger.Status = LoggerStatus.FutureStart;
                        break;
                    default:
                        _logger.Status = LoggerStatus.InvalidMemory;
                        break;
                }
            }
        }

        /// <summary>
        /// The first 10 characters hold the value with a dot as decimal separator, parsed the same
        /// way on any system culture, and the next 6 hold the unit. For example, "    1000.0"
        /// followed by "cmH2O " gives 1000.0 and "cmH2O". The display value is then adjusted
        /// through the logger's own method.
        /// </summary>
        private void ReadBLEPresureRange(BLEDeviceMonitor device)
        {
            var bLEPresureRange = device.DiverSettings.PresureRange;
            if (bLEPresureRange != null)
            {
                _logger.PressureRangeValue =
                    Convert.ToDouble(bLEPresureRange.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter);
                _logger.PressureRangeUnit = bLEPresureRange.Substring(10, 6).Trim();
                _logger.PressureRangeValueGUI = _logger.AdjustPressureRangeOnGUIForDiverWithAbsolutePressure(_logger.PressureRangeValue);
            }
        }

        private void ReadBLEConductivityRange(BLEDeviceMonitor device)
        {
            // Range parsing is left to the logger's GetConductivityRangeValueAndUnit; a null range
            // leaves the logger unchanged.
            string bLEConductivityRange = device.DiverSettings.ConductivityRange;

            if (bLEConductivityRange != null)
            {
                string conductivityRange = bLEConductivityRange;
                _logger.GetConductivityRangeValueAndUnit(conductivityRange);
            }
        }

        private void ReadBLEConductivityType(BLEDeviceMonitor device)
        {
            // "1:Conductivity" maps to "1", "2:Spec.cond." to "2", and any other text to an empty
            // string.
            switch (device.DiverSettings.ConductivityType.Trim())
            {
                case "1:Conductivity":
                    _logger.ConductivityType = "1";
                    break;

                case "2:Spec.cond.":
                    _logger.ConductivityType = "2";
                    break;

                default:
                    _logger.ConductivityType = "";
                    break;
            }
        }

        /// <summary>
        /// The parsed clock goes both to the logger and to DiverTime, which drives TimeDifference
        /// and the time check.
        /// </summary>
        private void ReadBLEDiverDateTime(BLEDeviceMonitor device)
        {
            string bLEDiverDateTime = device.DiverSettings.Clock;

            if (bLEDiverDateTime != null)
            {
                string loggerLastUpdate = bLEDiverDateTime;
                _logger.DiverDateTime = Utility.GetDateTimeFromString(loggerLastUpdate);
                DiverTime = _logger.DiverDateTime;
            }
        }

        /// <summary>
        /// Characters 0–1 are parsed in decimal and stored as both LoggerID and TypeID, and
        /// characters 15–19 become the firmware version. The length test only rejects null or very
        /// short input. A string under 20 characters makes Substring throw, which is logged and
        /// reported as false.
        /// </summary>
        private bool ReadBLEDiverTypeAndFirmwareVersion(BLEDeviceMonitor device)
        {
            try
            {
                var bLEDiverTypeAndFirmwareVersion = device.DiverSettings.TypeAndFirmwareVersion;
                if (bLEDiverTypeAndFirmwareVersion != null && bLEDiverTypeAndFirmwareVersion.Length >= 2)
                {
                    _logger.FirmwareVersion = bLEDiverTypeAndFirmwareVersion.Substring(15, 5);
                    _logger.LoggerID = Convert.ToInt32(bLEDiverTypeAndFirmwareVersion.Substring(0, 2), 10);
                    _logger.TypeID = Convert.ToInt32(bLEDiverTypeAndFirmwareVersion.Substring(0, 2), 10);

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, "Diver error, " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the reverse date parser, unlike the clock reader, which uses GetDateTimeFromString.
        /// </summary>
        private void ReadBLEStartDateTime(BLEDeviceMonitor device)
        {
            string bLEStartDateTime = device.DiverSettings.StartDateTime;
            _logger.StartDateTime = Utility.GetDateTimeFromStringReverse(bLEStartDateTime);
        }

        /// <summary>
        /// Refresh path used by UpdateDiverPressure. It pauses the keep-alive timer, sends the read
        /// commands, parses the values the monitor now holds and re-arms the timer. Any failure is
        /// logged and shown as a read-settings error.
        /// </summary>
        private void ReadBLEActualDataFromLogger()
        {
            try
            {
                _keepBluetoothAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
                _bleDeviceMonitor.SendCommandsToReadActualData();
                ReadDeviceBLEActualData(_bleDeviceMonitor);
            }
            catch (Exception e)
            {
                Log.Error(e, "ReadBLEActualDataFromLogger exception");
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.Bluetooth_Title,
                    Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverReadSettings_Text,
                    OkAction = () =>
                    {
                        _shell.HideMessage();
                    }
                });
            }
            finally
            {
                _keepBluetoothAliveTimer.Change(DiverLinkKeepAliveInterval, DiverLinkKeepAliveInterval);
            }
        }

        /// <summary>
        /// Parses the live-data string: characters 0–9 are pressure in cmH2O, 10–19 temperature in
        /// ºC, and the last 20 characters a timestamp. Only the first pressure entry is applied,
        /// converted from its export unit to the unit set in the settings.
        /// </summary>
        private void ReadBLEActualDataFromLogger(BLEDeviceMonitor device)
        {
            string bLEActualData = device.DiverSettings.ActualData;
            if (bLEActualData != null)
            {
                var time = Utility.GetDateTimeFromString(bLEActualData.Substring(bLEActualData.Length - 20));
                var bLEActualDataCollection = new ActualValueCollection(2);
                var parameter_pressure_actual_value = new ParameterActualValue("PRESSURE",
                    Convert.ToDouble(bLEActualData.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                    "cmH2O",
                    time,
                    ParameterType.Pressure);
                bLEActualDataCollection[0] = parameter_pressure_actual_value;
                var parameter_temperature_actual_value = new ParameterActualValue("TEMPERATURE",
                    Convert.ToDouble(bLEActualData.Substring(10, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                    "ºC",
                    time,
                    ParameterType.Temperature);
                bLEActualDataCollection[1] = parameter_temperature_actual_value;

                if(bLEActualDataCollection != null)
                { 
                    foreach(ParameterActualValue parameter_actual_value in bLEActualDataCollection)
                    { 
                        if (parameter_actual_value.ParameterType == ParameterType.Pressure)
                        {
                            DiverPressure = (double)parameter_actual_value.ParameterValueUnit.Value
                                .GetConvertedUnit(parameter_actual_value.ParameterValueUnit.ExportUnit,
                                    _applicationContext.Settings.PressureUnitExportName,
                                    ParameterType.Pressure);
                            DiverPressureTime = parameter_actual_value.MeasurementDateTime;
                            ActualPressureUnit = parameter_actual_value.ParameterValueUnit.ExportUnit;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first 10 characters are barometric pressure in cmH2O, converted to the settings
        /// unit. Its time is the current project time, not a time from the device.
        /// </summary>
        private void ReadBLEBaroPressureFromDiverLink(BLEDeviceMonitor device)
        {
            string bLEBaropressure = device.DiverSettings.ActualBaroData;
            if (bLEBaropressure != null)
            {
                var parameter_actual_value = new ParameterActualValue("BARO_PRESSURE",
                    Convert.ToDouble(bLEBaropressure.Substring(0, 10).Trim(), CultureManager.NumberFormatInfoWithDotAsDecimalDelimiter),
                    "cmH2O",
                    DateTime.Now,
                    ParameterType.Barometric_Pressure);

                BarometricPressure = (double)parameter_actual_value.ParameterValueUnit.Value
                    .GetConvertedUnit(parameter_actual_value.ParameterValueUnit.ExportUnit,
                        _applicationContext.Settings.PressureUnitExportName,
                        ParameterType.Barometric_Pressure);
                BarometricPressureTime = _projectTimeProvider?.GetCurrentProjectTime();
                ActualBarometricPressureUnit = parameter_actual_value.ParameterValueUnit.ExportUnit;
            }
        }

        /// <summary>
        /// Sets the flag that SaveDataMonitoringPointScreen checks after saving. With unsaved
        /// changes it offers to save first: Yes marks the pending action as completed and saves,
        /// which then routes to the programming screen, while No opens that screen without saving.
        /// </summary>
        public void ProgramDiver()
        {
            IsProgramDiverInitiated = true;
            if (IsLocationDataChanged)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Normal,
                    Title = DiverField.WpfClient.Properties.Resources.SaveDataBeforeProgramDiver_Title,
                    Text = DiverField.WpfClient.Properties.Resources.SaveDataBeforeProgramDiver_Text,
                    ShowCancel = true,
                    CancelText = DiverField.WpfClient.Properties.Resources.No,
                    OkText = DiverField.WpfClient.Properties.Resources.Yes,
                    OkAction = async () =>
                    {
                        _locationViewModel.Location.FieldActionDiverStatus =
                            ReturnCompletedAction(_locationViewModel?.ActionDiver);
                        _shell.HideMessage();
                        using (_shell.Wait((Control)this.GetView(), true))
                        {
                            await SaveDataMonitoringPointScreen();
                        }
                    },
                    CancelAction = () =>
                    {
                        _shell.ActivateScreen<ProgramDiverViewModel>();
                        _shell.HideMessage();
                    }
                });
            }
            else
            {
                _shell.ActivateScreen<ProgramDiverViewModel>();
            }
        }

        /// <summary>
        /// Chooses the save flow by connection. A cable session saves only. A Bluetooth session
        /// with barometric data saves and closes. A Bluetooth session with logger data either asks
        /// whether to fetch barometric data next, when Bluetooth downloads are enabled, or saves
        /// and closes.
        /// </summary>
        public async Task SaveData()
        {
            if (_bleDeviceMonitor == null)
            {
                await SaveDataMonitoringPointScreen();
            }
            else
            {
                if (IsBaroLinkData)
                {
                    await SaveDataMonitoringPointScreen();
                    Close();
                }
                else
                {
                    if (ConfigurationManager.AppSettings["DownloadDataDiverLink"].ToLower() == "true")
                    {
                        _shell.ShowMessage(new Message()
                        {
                            Style = MessageStyle.Normal,
                            Title = DiverField.WpfClient.Properties.Resources.DownloadBaroLink_DataMessage_Title,
                            Text = DiverField.WpfClient.Properties.Resources.DownloadBaroLink_DataMessage_Text,
                            OkText = DiverField.WpfClient.Properties.Resources.Yes,
                            CancelText = DiverField.WpfClient.Properties.Resources.No,
                            ShowCancel = true,
                            OkAction = async () =>
                            {
                                _shell.HideMessage();
                                await SaveDataAndDownloadBaroLinkData();
                            },
                            CancelAction = async () =>
                            {
                                _shell.HideMessage();
                                IsBaroLinkData = false;
                                await SaveDataMonitoringPointScreen();
                                Close();
                            }
                        });
                    }
                    else
                    {
                        await SaveDataMonitoringPointScreen();
                        Close();
                    }
                }
            }
        }

        /// <summary>
        /// Order matters. The chart is cleared, the logger data is saved, barometric mode is
        /// switched on and the keep-alive timer is paused, and only then is barometric data loaded.
        /// _dataDownloader_BluetoothBaroDownloadCompleted restarts the timer.
        /// </summary>
        private async Task SaveDataAndDownloadBaroLinkData()
        {
            await UpdateDataSeriesGraph(null);
            await SaveDataMonitoringPointScreen();
            IsBaroLinkData = true;
            _keepBluetoothAliveTimer.Change(Timeout.Infinite, Timeout.Infinite);
            await LoadBaroLinkData();
        }

        private async Task LoadBaroLinkData()
        {
            // InitBaroLogger must run first, because the location lookup below uses the barometric
            // location name it puts on the new _logger.
            InitBaroLogger();
            _locationViewModel = _applicationContext.Locations.FirstOrDefault(x =>
                string.Equals(x.Name, _logger.Location, StringComparison.CurrentCultureIgnoreCase));
            using (_shell.Wait((Control)this.GetView(), false))
            {
                await InitializeLocationFromLogger();
                _applicationContext.CurrentLocation = _locationViewModel;
                DiverName = _locationViewModel.Name;
            }

            NotifyProperties();
            // The chart is marked as holding no pressure data before the barometric download fills
            // it.
            DataGraphViewModel.IsPressureLoaded = false;
            await DownloadBaroDataBLE(_bleDeviceMonitor);
            IsLocationDataChanged = true;
        }

        private async Task SaveDataMonitoringPointScreen()
        {
            Log.Info("Saving data on Monitoring Point screen");

            // Published for reuse. LoadDataFromLogger copies these into the next location when the
            // cable provides no barometric reading.
            _applicationContext.CurrentBarometricPressure = BarometricPressure;
            _applicationContext.CurrentBarometricPressureTime = BarometricPressureTime;

            // A processing error is worked out only when a check fails or the download was
            // cancelled. Barometric data always saves an empty one.
            if (!IsManualMeasurementWithinAllowed ||
                !IsTimeDifferenceWithinAllowed ||
                IsDownloadCancelled)
            {
                if(!IsBaroLinkData)
                    ProcessingError = await SetProcessingError();
                else
                    ProcessingError = string.Empty;
            }
            else
            {
                ProcessingError = string.Empty;
            }

            using (_shell.Wait((Control)this.GetView(), true))
            {
                try
                {
                    var isDiverLinksActive = ConfigurationManager.AppSettings["DownloadDataDiverLink"]
                        .ToLower() == "true";

                    // TimeDifference is saved in the "d.hh:mm:ss" form, so "1 02:00:00" becomes
                    // "1.02:00:00", while spans under a day pass unchanged. The pending-action
                    // status is the completed or failed key according to ActionDiverCompleted.
                    var locationId =
                        await _locationSaver.Save(
                            new LocationSaveContext(_locationViewModel)
                            {
                                CableLength = CableLength,
                                DataSeries = DataSeries,
                                DiverPressure = DiverPressure,
                                ManualMeasurementValue = ManualMeasurementValue,
                                BarometricPressure = BarometricPressure,
                                LengthUnit = LengthUnit,
                                ManualMeasurementTime = ManualMeasurementTime,
                                ProjectTime = ProjectTime,
                                DiverPressureTime = DiverPressureTime,
                                BarometricPressureTime = BarometricPressureTime,
                                TimeDifference = TimeDifference.Split(' ').Count() > 1
                                    ? $"{TimeDifference.Split(' ')[0]}.{TimeDifference.Split(' ')[1]}"
                                    : TimeDifference,
                                SerialNumber = _logger.SerialNumber,
                                TypeId = _logger.TypeID,
                                ProcessingError = ProcessingError,
                                DatFileName = DatFileName,
                                RawDiverData = RawDiverData,
                                PressureUnit = PressureUnit,
                                ActualBarometricPressureUnit = ActualBarometricPressureUnit,
                                ActualPressureUnit = ActualPressureUnit,
                                CompareDiverToBarometricPressure = CompareDiverToBarometricPressure,
                                MaxProjectTimeAndDiverTimeDifference = _locationViewModel.Location.MaxProjectTimeAndDiverTimeDifference,
                                Instructions = _locationViewModel.Location.Instructions ?? string.Empty,
                                Notes = FieldNotes ?? string.Empty,
                                SequenceNumber = _locationViewModel.Location.SequenceNumber,
                                FieldSampleRate = _locationViewModel.Location.FieldSampleRate ?? string.Empty,
                                FieldActionDiver = _locationViewModel.Location.FieldActionDiver ?? string.Empty,
                                ActionDiverCompleted = _locationViewModel.ActionDiverCompleted,
                                FieldActionDiverStatus = _locationViewModel.ActionDiverCompleted ? ReturnCompletedAction(_locationViewModel?.ActionDiver) : ReturnFailedAction(_locationViewModel?.ActionDiver)
                            },
                            isDiverLinksActive);

                    // The saver's id is stored on the context entry. For a location built from
                    // logger settings, this is the first database id it gets.
                    _applicationContext.CurrentLocation.Id = locationId;
                    ResetMouseOverrideCursor();

                    // A completed action or a read-only view leads straight back to the main
                    // screen.
                    if (ActionDiverCompleted || IsReadOnly)
                    {
                        _shell.ActivateScreen<MainViewModel>();
                    }
                    else            // Location not completed
                    {
                        // Pending actions first check the firmware. A Bluetooth session then stays
                        // on this screen, a programming request opens the programming screen, and
                        // otherwise the pending action decides.
                        UpdateDiverFirmware();
                        if (HasDiverLinkConnection) // Used for Bluetooth
                        {
                            // Do nothing
                        }
                        else if (IsProgramDiverInitiated)
                        {
                            _shell.ActivateScreen<ProgramDiverViewModel>();
                            IsProgramDiverInitiated = false;
                        }
                        else
                        {
                            switch (_locationViewModel?.ActionDiver)
                            {
                                case ActionsEnum.None:
                                    _shell.ActivateScreen<MainViewModel>();
                                    break;
                                case ActionsEnum.RestartDiver:
                                    // For RestartDiver, the project UID is written and the clock
                                    // synchronized over the cable logger before the main screen
                                    // opens. Both helpers report their own failures, and their
                                    // results do not change the navigation.
                                    await ProgramDiverHubUid();
                                    await SyncDiverClock();
                                    _shell.ActivateScreen<MainViewModel>();
                                    break;
                                case ActionsEnum.ReprogramExistingDiver:
                                    _shell.ActivateScreen<ProgramDiverViewModel>();
                                    break;
                                case ActionsEnum.ReplaceExistingDiver:
                                    _shell.ActivateScreen<ProgramDiverViewModel>();
                                    break;
                                case ActionsEnum.InstallNewDiver:
                                    _shell.ActivateScreen<ProgramDiverViewModel>();
                                    break;
                                default:
                                    _shell.ActivateScreen<MainViewModel>();
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, DiverField.WpfClient.Properties.Resources.DatabaseSaveLocationErrorText);
                    _shell.ShowMessage(new Message()
                    {
                        Title = DiverField.WpfClient.Properties.Resources.DatabaseSaveErrorTitle,
                        Style = MessageStyle.Error,
                        Text = DiverField.WpfClient.Properties.Resources.DatabaseSaveLocationErrorText
                    });
                }
            }
        }

        /// <summary>
        /// Shows a firmware-update notice for three logger types only. TypeID 19 or 21 is compared
        /// with 124, 24 with 115, and any other type returns at once. The stored version has "V"
        /// and "." removed before parsing, so "V1.24" becomes 124. An unparsable version becomes 0
        /// and therefore always shows the notice. OK only logs and closes it.
        /// </summary>
        private void UpdateDiverFirmware()
        {
            short latestFirmwareVersion = 112;
            if (_logger.TypeID == 19 || _logger.TypeID == 21)
            {
                latestFirmwareVersion = 124;
            }
            else if (_logger.TypeID == 24)
            {
                latestFirmwareVersion = 115;
            }
            else
            {
                return;
            }

            short.TryParse(Regex.Replace(_locationViewModel?.Location?.LocationLoggerSettings.FirmwareVersion, "[V.]", ""),
                out short firmwareVersion);

            if (firmwareVersion < latestFirmwareVersion)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Normal,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.FirmwareUpdate_Title,
                    Text = DiverField.WpfClient.Properties.Resources.FirmwareUpdate_Text,
                    OkAction = async () =>
                    {
                        Log.Info($"Firmware update for Diver ({_logger.SerialNumber}) available. " +
                            $"Monitoring point: {_applicationContext.CurrentLocation.Name}.");
                        _shell.HideMessage();
                    }
                });
            }
        }

        /// <summary>
        /// Shows a hand cursor while the pointer is over the cancel control.
        /// </summary>
        public void SetCursorOverCancelDownload()
        {
            ((Control)this.GetView()).Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Restores the wait cursor if a download is still running, and the default cursor
        /// otherwise.
        /// </summary>
        public void SetCursorLeavingCancelDownload()
        {
            ((Control)this.GetView()).Cursor = IsDownloading ? Cursors.Wait : (Cursor)null;
        }

        public void ShowHelp()
        {
            _shell.ShowHelp();
        }

        public void ShowAbout()
        {
            _windowManager.ShowDialog(new AboutViewModel());
        }

        /// <summary>
        /// Refreshes the live pressure over whichever link is active, with the wait cursor shown
        /// during the read. The cable path awaits a full connect-read-disconnect cycle behind the
        /// wait overlay. The Bluetooth path sends commands synchronously.
        /// </summary>
        public async Task UpdateDiverPressure()
        {
            Mouse.OverrideCursor = Cursors.Wait;

            if (_bleDeviceMonitor == null)
            {
                Log.Info("Updating actual Diver pressure");
                using (_shell.Wait((Control)this.GetView(), true))
                {
                    await ReadActualDataFromLogger();
                }
            }
            else
            {
                ReadBLEActualDataFromLogger();
            }

            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Starts a Bluetooth download without awaiting it and returns an empty placeholder result.
        /// The real result arrives in _dataDownloader_BluetoothDownloadCompleted, which
        /// unsubscribes itself so each download handles one completion.
        /// </summary>
        private async Task<DownloadResult> DownloadDataBLE(BLEDeviceMonitor device)
        {
            Log.Info("Download Data BLE: " + device.DiverSettings.SerialNumber);
            IsDownloadStarted = true;
            IsDownloading = true;
            IsDownloadCancelled = false;

            var downloadContext = new DownloadContext()
            {
                DataSeries = new DataSeries
                {
                    FieldWorkIsDone = false, 
                    LocationId = _locationViewModel.Id,
                    LoggerId = _logger.LoggerID
                },
                ProgressNotify = progress =>
                {
                    // Progress is pushed to the UI thread, and each tick returns the current
                    // cancel flag to the downloader.
                    Execute.OnUIThread(() => { DownloadPercent = progress; });
                    return IsDownloadCancelled;
                },
                Settings = _applicationContext.Settings,
                CurrentProjectFolder = _applicationContext.CurrentProject.ProjectFolder
            };
            
            var data = new DownloadResult();

            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                _dataDownloader.DownloadBLE(_logger, downloadContext, _cancellationTokenSource.Token, device);
                _dataDownloader.BluetoothDownloadCompleted += _dataDownloader_BluetoothDownloadCompleted;
            }
            catch (IndexOutOfRangeException exception)
            {
                Log.Error(exception, "No records in the Diver - Index out of range exception");
                NoRecordsMessage();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DownloadData exception");
                IsDownloading = false;
                DataDownloadErrorMessage(IsDownloadCancelled);
            }

            return data;
        }

        /// <summary>
        /// Builds a separate logger object for the barometric download and makes it the current
        /// _logger. Memory left is estimated from the span of the last series at one sample every
        /// 900 seconds. For example, a span of 10 days is 864000 s, which gives 864000 / 900 + 1 =
        /// 961 samples and 72000 − 961 = 71039 left.
        /// </summary>
        private void InitBaroLogger()
        {
            var timeFirstSample = _locationViewModel.Location.LastDataSeries.StartTime;
            var timeLastSample = _locationViewModel.Location.LastDataSeries.EndTime;
            var timeSample = timeLastSample - timeFirstSample;
            var samplingInterval = 900;     //15 minutes
            var numberOfSamples = (int)(timeSample.TotalSeconds / samplingInterval + 1);
            var memoryLeft = 72000 - numberOfSamples;

            var baroLogger = new Logger()
            {
                BatteryUsed = 0,
                InstrumentNumber = _logger.InstrumentNumber,
                Location = ConvertBaroLocationCodeFromMonitoringPointNameAndSerialNumber(_logger.Location,
                    _bleDeviceMonitor.BaroLinkSettings.SerialNumber),
                NumberOfChannels = 2,
                PressureRangeValue = 750.0,
                PressureRangeUnit = "cmH2O",
                SampleMethod = "T  ",
                SampleRate = "M15",
                SampleRateDataSeries = "00 00:15:00 0T   ",
                SerialNumber =
                    _bleDeviceMonitor.BaroLinkSettings.SerialNumber.Substring(5, 5),
                TypeID = 23,
                MemoryLeft = memoryLeft
            };
            // InitBLE runs on the new object before it replaces _logger, matching the order in
            // ReadDeviceBLESettings.
            baroLogger.InitBLE();
            _logger = baroLogger;
        }

        /// <summary>
        /// Derives a name of at most 20 characters for the barometric logger. Names up to 18
        /// characters get "-B" appended, so "MP-01" becomes "MP-01-B". Longer names keep their
        /// first 18 − serial-length characters and then add the serial and "-B". A 19-character
        /// name with a 10-character serial keeps 8 characters, giving 8 + 10 + 2 = 20.
        /// </summary>
        private string ConvertBaroLocationCodeFromMonitoringPointNameAndSerialNumber(string mpn, string serial_number)
        {
            if (mpn.Length <= 18)
            {
                return mpn + "-B";
            }
            else
            {
                return mpn.Remove(20 - serial_number.Length - 2) + serial_number + "-B";
            }
        }

        /// <summary>
        /// Same pattern as DownloadDataBLE, but for the barometric channel. IsDataLoaded is cleared
        /// so saving stays disabled until _dataDownloader_BluetoothBaroDownloadCompleted sets it
        /// again. The series carries location id 0 and logger id 23.
        /// </summary>
        private async Task<DownloadResult> DownloadBaroDataBLE(BLEDeviceMonitor device)
        {
            Log.Info("Download Baro-Link Data BLE: ");

            device.SelectBaroLogger();
            IsDataLoaded = false;
            IsDownloadStarted = true;
            IsDownloading = true;
            IsDownloadCancelled = false;

            var downloadContext = new DownloadContext()
            {
                DataSeries = new DataSeries
                {
                    FieldWorkIsDone = false,
                    LocationId = 0,
                    LoggerId = 23
                },
                ProgressNotify = progress =>
                {
                    Execute.OnUIThread(() => { DownloadPercent = progress; });
                    return IsDownloadCancelled;
                },
                Settings = _applicationContext.Settings,
                CurrentProjectFolder = _applicationContext.CurrentProject.ProjectFolder
            };
            var data = new DownloadResult();

            try
            {
                _bleDeviceMonitor.IsDataDownload = false;
                _cancellationTokenSource = new CancellationTokenSource();
                _dataDownloader.DownloadBLE(_logger, downloadContext, _cancellationTokenSource.Token, device);
                _dataDownloader.BluetoothDownloadCompleted += _dataDownloader_BluetoothBaroDownloadCompleted;
            }
            catch (IndexOutOfRangeException exception)
            {
                Log.Error(exception, "No records in the Baro-Link - Index out of range exception");
                NoRecordsMessage();
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DownloadBaroDataBLE exception");
                DataDownloadErrorMessage(IsDownloadCancelled);
            }

            return data;
        }

        /// <summary>
        /// Finishes a Bluetooth logger download. It unsubscribes first, applies the plot settings
        /// and start time, and reports an empty or failed result. Export, the raw data and the
        /// chart follow even after an error message. The final flags enable saving.
        /// </summary>
        private async void _dataDownloader_BluetoothDownloadCompleted(object sender, BLEDownloadCompletedEventArgs e)
        {
            _dataDownloader.BluetoothDownloadCompleted -= _dataDownloader_BluetoothDownloadCompleted;

            if (e.DownloadResult?.DataSeries?.Parameters != null)
            {
                SetParametersPlotSettings(e.DownloadResult.DataSeries.Parameters);
            }

            if (_locationViewModel.Location.LocationLoggerSettings != null)
            {
                _locationViewModel.Location.LocationLoggerSettings.StartTime = _logger.StartDateTime;
            }

            int count = 0;

            if (e.DownloadResult?.DataSeries?.Parameters != null)
            {
                foreach (var dataPoints in e.DownloadResult.DataSeries.Parameters)
                {
                    count += dataPoints.DataPoints.Count;
                }
            }

            // An empty result counts as "no records" only when the download completed and was not
            // cancelled. That case returns early, before any data is applied.
            if (!IsDownloadCancelled && count.Equals(0))
            {
                if (e.DownloadResult?.IsCompleted ?? false)
                {
                    NoRecordsMessage();
                    return;
                }
            }

            if (!IsDownloadCancelled)
            {
                // A failed, unfinished or error-bearing result shows the download error, but the
                // code below still runs and stores what arrived.
                if (e.DownloadResult?.IsSuccess == false || e.DownloadResult?.IsCompleted == false ||
                    !string.IsNullOrWhiteSpace(e.DownloadResult?.Error))
                {
                    Log.Error("DownloadData error, " + e.DownloadResult.Error);
                    DataDownloadErrorMessage(IsDownloadCancelled);
                }
            }

            if (_applicationContext.CurrentProject.ExportOnDownload && e.DownloadResult.DataSeries != null)
            {
                _monSerializationService.Export(e.DownloadResult.DataSeries,
                    _applicationContext.CurrentLocation.Location,
                    _logger,
                    _applicationContext.CurrentProject,
                    _applicationContext.Settings);
            }

            RawDiverData = e.DownloadResult.RawData;
            DatFileName = e.DownloadResult.DatFileName;
            DataSeries = e.DownloadResult.DataSeries;
            await UpdateDataSeriesGraph(e.DownloadResult.Graph);
            IsDownloadStarted = false;
            IsDownloading = false;
            IsLocationDataChanged = true;
            IsDataLoaded = true;
            IsReadOnly = false;
            NoNeedToDownloadData = true;
            NotifyProperties();
        }
        
        /// <summary>
        /// Finishes the barometric download. It re-arms the keep-alive timer that
        /// SaveDataAndDownloadBaroLinkData paused, exports when configured, stores the result and
        /// chart, and enables saving.
        /// </summary>
        private async void _dataDownloader_BluetoothBaroDownloadCompleted(object sender, BLEDownloadCompletedEventArgs e)
        {
            _dataDownloader.BluetoothDownloadCompleted -= _dataDownloader_BluetoothBaroDownloadCompleted;

            _keepBluetoothAliveTimer.Change(DiverLinkKeepAliveInterval, DiverLinkKeepAliveInterval);

            if (_applicationContext.CurrentProject.ExportOnDownload && e.DownloadResult.DataSeries != null)
            {
                _monSerializationService.Export(e.DownloadResult.DataSeries,
                    _applicationContext.CurrentLocation.Location,
                    _logger,
                    _applicationContext.CurrentProject,
                    _applicationContext.Settings);
            }

            RawDiverData = e.DownloadResult.RawData;
            DatFileName = e.DownloadResult.DatFileName;
            DataSeries = e.DownloadResult.DataSeries;
            await UpdateDataSeriesGraph(e.DownloadResult.Graph);
            IsLocationDataChanged = true;
            IsDownloadStarted = false;
            IsDownloading = false;
            IsLocationDataChanged = true;
            IsDataLoaded = true;
            IsReadOnly = false;
            NoNeedToDownloadData = true;
            NotifyProperties();
        }

        /// <summary>
        /// Thins a non-null graph and then builds the chart model on the UI thread through the
        /// dispatcher, because the Bluetooth completion handlers call it. Passing null clears the
        /// chart.
        /// </summary>
        private async Task UpdateDataSeriesGraph(DataSeriesGraph dataSeriesGraph)
        {
            if (dataSeriesGraph != null)
            { 
                dataSeriesGraph = await ReduceNumberOfDataPoints(dataSeriesGraph);
            }

            Application.Current.Dispatcher.Invoke(() => {
                DataGraphViewModel = new DataGraphViewModel(dataSeriesGraph, _applicationContext);
            });
        }

        /// <summary>
        /// Runs and awaits a cable download and turns each outcome into the right message.
        /// IsDownloading is cleared on every path, because every exception is caught. On an
        /// exception the returned result is the default one created before the try.
        /// </summary>
        private async Task<DownloadResult> DownloadData()
        {
            IsDownloadStarted = true;
            IsDownloading = true;
            IsDownloadCancelled = false;

            var downloadContext = new DownloadContext()
            {
                DataSeries = new DataSeries
                {
                    FieldWorkIsDone = false, 
                    LocationId = _locationViewModel.Id, 
                    LoggerId = _logger.LoggerID
                },
                ProgressNotify = progress =>
                {
                    Execute.OnUIThread(() => { DownloadPercent = progress; });
                    return IsDownloadCancelled;
                },
                Settings = _applicationContext.Settings,
                CurrentProjectFolder = _applicationContext.CurrentProject.ProjectFolder
            };
            var data = new DownloadResult();

            try
            {
                _cancellationTokenSource = new CancellationTokenSource();
                data = await _dataDownloader.Download(_logger, downloadContext, _cancellationTokenSource.Token,  (Baudrate)_applicationContext.Settings.BaudRate);
                
                if (data.DataSeries.Parameters != null)
                {
                    SetParametersPlotSettings(data.DataSeries.Parameters);
                }
                
                if (_locationViewModel.Location.LocationLoggerSettings != null)
                {
                    _locationViewModel.Location.LocationLoggerSettings.StartTime = _logger.StartDateTime;
                }

                int count = 0;
                if (data?.DataSeries?.Parameters != null)
                {
                    foreach (var dataPoints in data.DataSeries.Parameters)
                    {
                        count += dataPoints.DataPoints.Count;
                    }
                }

                // A cancel is recorded on the result so that LoadData skips applying it.
                if (IsDownloadCancelled)
                {
                    data.IsCancelled = true;
                }

                // Zero data points after a completed download that was not cancelled means the
                // logger holds no records. The method returns before the generic error check.
                if (!IsDownloadCancelled && count.Equals(0))
                {
                    if (data?.IsCompleted ?? false)
                    {
                        NoRecordsMessage();
                        return data;
                    }
                }

                if (!IsDownloadCancelled)
                {
                    if (data?.IsSuccess == false || data?.IsCompleted == false || !string.IsNullOrWhiteSpace(data?.Error))
                    {
                        Log.Error("DownloadData error, " + data.Error);
                        DataDownloadErrorMessage(IsDownloadCancelled);
                    }
                }
            }
            catch (IndexOutOfRangeException exception)
            {
                Log.Error(exception, "No records in the Diver - Index out of range exception");
                NoRecordsMessage();
            }
            catch (UnauthorizedAccessException exception)
            {
                Log.Error(exception, DiverField.WpfClient.Properties.Resources.ERROR_AccessDenied_Title);
                _shell.ShowMessage(new Message()
                {
                    Title = DiverField.WpfClient.Properties.Resources.ERROR_ProjectFolderDoesNotExist_Title,
                    Style = MessageStyle.Error,
                    Text = string.Format(DiverField.WpfClient.Properties.Resources.ERROR_AccessDenied_Text, _applicationContext.CurrentProject.ProjectFolder)
                });
            }
            catch (Exception exception)
            {
                Log.Error(exception, "DownloadData exception");
                DataDownloadErrorMessage(IsDownloadCancelled);
            }

            IsDownloading = false;
            return data;
        }

        /// <summary>
        /// Shows the download error. After a cancel, OK only finishes the cancel and unlocks
        /// saving. Otherwise OK records the error name on the last manual measurement's real-time
        /// record, marks it processed, saves the location and returns to the main screen, which
        /// reloads the project's locations.
        /// </summary>
        private void DataDownloadErrorMessage(bool cancelDownloadError)
        {
            _shell.ShowMessage(new Message()
            {
                Style = MessageStyle.Error,
                ShowCancel = false,
                Title = DiverField.WpfClient.Properties.Resources.ERROR_DiverDataDownload_Title,
                Text = DiverField.WpfClient.Properties.Resources.ERROR_DiverDataDownload_Text,
                OkAction = async () =>
                {
                    ResetMouseOverrideCursor();
                    if (cancelDownloadError)
                    {
                        IsDataLoaded = true;
                        _cancellationTokenSource.Cancel();
                        SetCursorLeavingCancelDownload();
                        _shell.HideMessage();
                    }
                    else
                    {    
                        var location = _locationViewModel.Location;
                        var timeReadOut = location.LastManualMeasurement.RealTimeTime;

                        var processingError = await GetNameOf(() => DiverField.WpfClient.Properties.Resources.ERROR_DiverConnection_Tile);
                        timeReadOut.ProcessingError = processingError;
                        timeReadOut = null;

                        location.LastManualMeasurement.DateTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.UtcNow;
                        location.LastManualMeasurement.RealTimeTime.IsProcessed = true;
                        await _dbService.SaveLocation(_locationViewModel.Location, true);
                        
                        _shell.ActivateScreen<MainViewModel>(async m =>
                        {
                             await m.LoadLocations(_locationViewModel.Location.ProjectId);
                        }
                        );
                        location = null;
                    }

                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// Returns the member name from a property expression, so () =&gt;
        /// Resources.Warning_CableLengthMissing gives "Warning_CableLengthMissing". Processing
        /// errors are stored as these resource names.
        /// </summary>
        private static async Task<string> GetNameOf<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            return await Task.Run(() => ((System.Linq.Expressions.MemberExpression)property?.Body)?.Member.Name);
        }

        /// <summary>
        /// Creates a new cable logger with a port timeout of 800 and the connected-device type set,
        /// replacing any earlier _logger.
        /// </summary>
        private async Task InitializeLogger()
        {
            await Task.Run(() => {
                _logger = new Logger
                {
                    ComportTimeout = 800,
                    ConnectedDevice = TypeOfConnectedDevice.Diver
                };
            });
        }

        /// <summary>
        /// Restores stored values into the screen. Several setters stamp their own time, so each
        /// stored time is assigned after its value: BarometricPressureTime after
        /// BarometricPressure, and DiverTime and ProjectTime after DiverPressureTime.
        /// ManualMeasurementValue is null when there is no last measurement or its Id is 0.
        /// OriginalFieldNotes and OriginalCompareDiverToBarometricPressure are captured last, so
        /// the "changed" checks start out false.
        /// </summary>
        private async Task LoadDataFromLocation(LocationViewModel model)
        {

            await Task.Run(() => {
                BarometricPressure = _locationViewModel.BarometricPressure;
                BarometricPressureTime = _locationViewModel.BarometricPressureTime;
                CableLength = model.CableLength;
                CableLengthTime = model.CableLengthTime;
                DiverPressure = model.DiverPressure;
                DiverPressureTime = model.DiverPressureTime;
                DiverTime = model.DiverTime;

                ManualMeasurementValue = model.Location?.LastManualMeasurement?.Id.Equals(0) != false
                    ? default(double?)
                    : model.Location.LastManualMeasurement.MeasurementValue;

                ManualMeasurementTime = model.ManualMeasurementTime;
                ProcessingError = model.Location?.LastManualMeasurement?.RealTimeTime?.ProcessingError;
                // A stored project time takes the place of the one DiverPressureTime just set.
                // Without one, the current value is kept.
                ProjectTime = model.Location?.LastManualMeasurement?.RealTimeTime?.ProjectTime ?? ProjectTime;
                FieldNotes = model.Location?.Notes ?? string.Empty;
                OriginalFieldNotes = FieldNotes;
                OriginalCompareDiverToBarometricPressure = model.CompareDiverToBarometricPressure;
            });
        }

        /// <summary>
        /// Cable read sequence. Settings are read synchronously, the location is matched by the
        /// logger's name, the live values are read, and a barometric value left by the previous
        /// save fills in when the cable gave none.
        /// </summary>
        private async Task LoadDataFromLogger()
        {
            ReadSettingsFromLogger();

            string diverName = _logger.Location;
            _locationViewModel = _applicationContext.Locations.FirstOrDefault(x =>
                string.Equals(x.Name, diverName, StringComparison.CurrentCultureIgnoreCase));
            // Must run before the unit and reading assignments, which use the replaced
            // _locationViewModel.
            await InitializeLocationFromLogger();
            _applicationContext.CurrentLocation = _locationViewModel;
            LengthUnit = _applicationContext.Settings.LengthUnitExportName;
            PressureUnit = _applicationContext.Settings.PressureUnitExportName;
            await ReadActualDataFromLogger();

            if (!BarometricPressure.HasValue && _applicationContext.CurrentBarometricPressure.HasValue)
            {
                BarometricPressure = _applicationContext.CurrentBarometricPressure;
                BarometricPressureTime = _applicationContext.CurrentBarometricPressureTime;
            }

            CableLengthTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
            CableLength = _locationViewModel.CableLength;
            DiverTime = _logger.DiverDateTime;
            ManualMeasurementTime = _locationViewModel.ManualMeasurementTime;
            FieldNotes = _locationViewModel.Location?.Notes ?? string.Empty;
            SerialNumber = _logger.SerialNumber;
            SerialInformation = _logger.SerialInformation;
        }

        /// <summary>
        /// With no matching location, builds a new unsaved one from the project, the settings and
        /// the logger. Otherwise reloads the match from the database and renames it to the logger's
        /// name. A failed reload shows a message and keeps the entry from the in-memory list. A
        /// missing settings object is filled from the logger, and the manual value is restored the
        /// same way as in LoadDataFromLocation.
        /// </summary>
        private async Task InitializeLocationFromLogger()
        {
            if (_locationViewModel == null)
            {
                var location = new Core.Domain.Location()
                {
                    ProjectId = _applicationContext.CurrentProject.Id,
                    Name = _logger.Location,
                    LengthUnitId = _applicationContext.Settings.LengthUnitId,
                    LengthUnit = _applicationContext.Settings.LengthUnitExportName,
                    PressureUnitId = _applicationContext.Settings.PressureUnitId,
                    PressureUnit = _applicationContext.Settings.PressureUnitExportName,
                    IsBaro = _logger.IsBaro(),
                    UseCalculatedCableLength = false,
                    WaterLevelReferenceControlLimit = 0,
                    IsReference = false,
                    LastManualMeasurement = new ManualMeasurement
                    {
                        RealTimeTime = new RealTimeTime(),
                        RealTimeDataPoints = new List<RealTimeDataPoint>()
                    },
                    LocationLoggerSettings = new LocationLoggerSettings()
                    {
                        FirmwareVersion = _logger.FirmwareVersion,
                        StartTime = _logger.StartDateTime,
                        SampleMode = _logger.SampleMethod,
                        SampleRate = _logger.SampleRate,
                        Altitude = _logger.AltitudeValue,
                        AltitudeUnit = _logger.AltitudeUnit,
                        PressureRangeValue = _logger.PressureRangeValue,
                        PressureRangeUnit = _logger.PressureRangeUnit,
                        ConductivityRangeValue = _logger.ConductivityRangeValue,
                        ConductivityRangeUnit = _logger.ConductivityRangeUnit,
                        ConductivityType = _logger.ConductivityType,
                        DateTimeLastUpdate = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.UtcNow,
                        Capacity = _logger.Capacity,
                        Status = _logger.Status.ToString()
                    }
                };

                _locationViewModel = LocationViewModel.FromLocation(
                    location,
                    _applicationContext,
                    _projectTimeProvider);
            }
            else
            { 
                try
                {
                    var location = await _dbService.GetLocationDetails(_locationViewModel.Id);
                    _locationViewModel = LocationViewModel.FromLocation(location, _applicationContext, _projectTimeProvider);
                    _locationViewModel.Name = _logger.Location;
                }
                catch (InvalidOperationException exception)
                {
                    Log.Error(exception, "Trying to retrieve non existing location from database");
                    // Matches the message text of LINQ's empty-sequence error, so only a missing
                    // database row gets the non-existing-location message. Other
                    // InvalidOperationExceptions are only logged.
                    if (exception.Message.Equals("Sequence contains no elements"))
                    {
                        _shell.ShowMessage(new Message()
                        {
                            Style = MessageStyle.Error,
                            Title = DiverField.WpfClient.Properties.Resources.ERROR_NonExistingLocation_Title,
                            Text = DiverField.WpfClient.Properties.Resources.ERROR_NonExistingLocation_Text,
                            ShowCancel = false,
                            OkAction = () =>
                            {
                                _shell.ActivateScreen<MainViewModel>();
                                _shell.HideMessage();
                            }
                        });
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "Error while getting location details from database");
                    _shell.ShowMessage(new Message()
                    {
                    Style = MessageStyle.Error,
                        Title = DiverField.WpfClient.Properties.Resources.ERROR_AccessingLocationError_Title,
                        Text = DiverField.WpfClient.Properties.Resources.ERROR_AccessingLocationError_Text,
                        ShowCancel = false,
                        OkAction = () =>
                        {
                            _shell.ActivateScreen<MainViewModel>();
                            _shell.HideMessage();
                        }
                    });
                }

                if (_locationViewModel.Location.LocationLoggerSettings == null)
                {
                    _locationViewModel.Location.LocationLoggerSettings = new LocationLoggerSettings()
                    {
                        FirmwareVersion = _logger.FirmwareVersion,
                        StartTime = _logger.StartDateTime,
                        SampleMode = _logger.SampleMethod,
                        SampleRate = _logger.SampleRate,
                        Altitude = _logger.AltitudeValue,
                        AltitudeUnit = _logger.AltitudeUnit,
                        PressureRangeValue = _logger.PressureRangeValue,
                        PressureRangeUnit = _logger.PressureRangeUnit,
                        ConductivityRangeValue = _logger.ConductivityRangeValue,
                        ConductivityRangeUnit = _logger.ConductivityRangeUnit,
                        ConductivityType = _logger.ConductivityType,
                        DateTimeLastUpdate = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.UtcNow,
                        Capacity = _logger.Capacity
                    };
                }

                ManualMeasurementValue = _locationViewModel?.Location?.LastManualMeasurement?.Id.Equals(0) != false
                    ? default(double?)
                    : _locationViewModel.Location.LastManualMeasurement.MeasurementValue;
            }
        }
        /// <summary>
        /// Tells the user the logger holds no data. OK marks the screen as loaded and not
        /// downloading, so saving and leaving become possible.
        /// </summary>
        private void NoRecordsMessage()
        {
            _shell.ShowMessage(new Message()
            {
                Style = MessageStyle.Normal,
                ShowCancel = false,
                Title = DiverField.WpfClient.Properties.Resources.DiverDoesNotContainData_Title,
                Text = DiverField.WpfClient.Properties.Resources.DiverDoesNotContainData_Text,
                OkAction = () =>
                {
                    IsDownloading = false;
                    IsDataLoaded = true;
                    ResetMouseOverrideCursor();
                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// These properties have no setters that raise changes and read _locationViewModel
        /// directly. They must be raised by hand whenever that field is replaced.
        /// </summary>
        private void NotifyProperties()
        {
            NotifyOfPropertyChange("Instructions");
            NotifyOfPropertyChange("HasActions");
            NotifyOfPropertyChange("InstructionsHeader");
            NotifyOfPropertyChange("HasManualInstructions");
            NotifyOfPropertyChange("DiverAction");
            NotifyOfPropertyChange("IsProgramDiver");
            NotifyOfPropertyChange("FieldActionDiverStatus");
        }

        /// <summary>
        /// Reads live values over the cable on a thread-pool thread. The logger's pressure is
        /// required, while the interface-cable barometric reading is optional and its failure is
        /// only logged. The port is always disconnected in finally, and the results are applied to
        /// the properties only after the await.
        /// </summary>
        private async Task ReadActualDataFromLogger()
        {
            ActualValueCollection bLEActualData = null;
            ActualValueCollection baroPressureCableData = null;

            await Task.Run(() =>
            {
                try
                {
                    _logger.Connect();
                    _logger.GetSerialNumber();
                    bLEActualData = _logger.DownloadActualData();

                    try
                    {
                        var leakageCurrent = _logger.GetLeakageCurrentSmartInterfaceCable();
                        Log.Info($"Smart Interface Cable leakage current: {leakageCurrent} uA");
                        baroPressureCableData = _logger.GetBaroPressureInterfaceCable();
                    }
                    catch (Exception exception1)
                    {
                        Log.Info("Barometric pressure from Smart Interface Cable not present or there is a problem with it: " + exception1.Message);
                    }
                }
                catch (Exception exception)
                {
                    Log.Error(exception, "ReadActualDataFromLogger exception");
                    DataDownloadErrorMessage(IsDownloadCancelled);
                }
                finally
                {
                    _logger.Disconnect();
                }
            });

            if (bLEActualData != null)
            {
                foreach (ParameterActualValue parameterActualValue in bLEActualData)
                {
                    if (parameterActualValue.ParameterType == ParameterType.Pressure)
                    {
                        DiverPressure = (double)parameterActualValue.ParameterValueUnit.Value.GetConvertedUnit(
                            parameterActualValue.ParameterValueUnit.ExportUnit,
                            _applicationContext.Settings.PressureUnitExportName,
                            ParameterType.Pressure);
                        DiverPressureTime = parameterActualValue.MeasurementDateTime;
                        ActualPressureUnit = parameterActualValue.ParameterValueUnit.ExportUnit;
                        break;
                    }
                }
            }

            if (baroPressureCableData != null)
            {
                foreach (ParameterActualValue baroPressureValue in baroPressureCableData)
                {
                    if (baroPressureValue.ParameterType == ParameterType.Barometric_Pressure)
                    {
                        BarometricPressure = (double)baroPressureValue.ParameterValueUnit.Value.GetConvertedUnit(
                            baroPressureValue.ParameterValueUnit.ExportUnit,
                            _applicationContext.Settings.PressureUnitExportName,
                            ParameterType.Barometric_Pressure);
                        BarometricPressureTime = _projectTimeProvider?.GetCurrentProjectTime();
                        ActualBarometricPressureUnit = baroPressureValue.ParameterValueUnit.ExportUnit;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Copies chart settings onto each parameter by ParameterTypeId. A parameter without a
        /// matching setting gets axis 0, chart type 0, colour 0, no limits, and autoscale and
        /// inversion off.
        /// </summary>
        private void SetParametersPlotSettings(IEnumerable<Parameter> parameters)
        {
            var settings = _applicationContext.Settings.ParametersPlotSettings;

            foreach (var parameter in parameters)
            {
                var parameterPlotSetting = settings.FirstOrDefault(p => p.ParameterTypeId.Equals(parameter.ParameterTypeId));
                parameter.AxisId = parameterPlotSetting?.AxisId ?? 0;
                parameter.ChartTypeId = parameterPlotSetting?.ChartTypeId ?? 0;
                parameter.ChartMaxValue = (float?)parameterPlotSetting?.ChartMax;
                parameter.ChartMinValue = (float?)parameterPlotSetting?.ChartMin;
                parameter.ChartSeriesColor = parameterPlotSetting?.ChartSeriesColor ?? 0;
                parameter.ChartAxisAutoscale = parameterPlotSetting?.ChartAxisAutoscale ?? false;
                parameter.ChartAxisInverted = parameterPlotSetting?.ChartAxisInverted ?? false;
            }
        }

        /// <summary>
        /// Synchronizes the cable logger's clock. Success needs no exception, a synced clock and a
        /// future start. Success then records the action as completed with status "DiverRestarted"
        /// and, when the AutoAddFieldNotes app setting is "true", appends the start time to the
        /// field notes.
        /// </summary>
        private async Task<bool> SyncDiverClock()
        {
            var response = await _clockUpdater.Sync(_logger);
            if (response.Exception != null || !response.IsClockSynced || !response.IsLoggerFutureStarted)
            {
                SyncDiverClockErrorMessage(response);
                return false;
            }
            SyncDiverClockSuccessMessage(response);
            Log.Info($"Diver restarted: clock synchronized and future start at: {response.FutureStart}");
            await _dbService.UpdateActionDiverCompleted(this._locationViewModel.Id, true);
            await _dbService.UpdateActionDiverStatus(this._locationViewModel.Id, "DiverRestarted");
            if (ConfigurationManager.AppSettings["AutoAddFieldNotes"].ToLower() == "true") 
            {
                await _dbService.AppendToFieldNotes(this._locationViewModel.Id, $"{DiverField.WpfClient.Properties.Resources.DiverClockSyncSuccessPopup_Text} {response.FutureStart.Value:G}");
            }
            return true;
        }

        /// <summary>
        /// Writes the project's DiverHubUid to the logger. It returns false without a message on
        /// failure and logs only on success.
        /// </summary>
        private async Task<bool> ProgramDiverHubUid()
        {
            var response = await _diverProgrammer.ProgramDiverHubUid(_applicationContext.CurrentProject.DiverHubUid, _logger);
            if (!response)
            {
                return false;
            }
            Log.Info($"Diver-HUB project ID programmed: " + _applicationContext.CurrentProject.DiverHubUid);
            return true;
        }

        /// <summary>
        /// Shows the future start time. Nothing is shown when the response has none.
        /// </summary>
        private void SyncDiverClockSuccessMessage(ClockSyncResponse response)
        {
            if (response.FutureStart != null)
            {
                _shell.ShowMessage(new Message()
                {
                    Style = MessageStyle.Success,
                    ShowCancel = false,
                    Title = DiverField.WpfClient.Properties.Resources.DiverClockSyncSuccessPopup_Title,
                    Text = $"{DiverField.WpfClient.Properties.Resources.DiverClockSyncSuccessPopup_Text} {response.FutureStart.Value:G}",
                    OkAction = () =>
                    {
                        ResetMouseOverrideCursor();
                        _shell.HideMessage();
                    }
                });
            }
        }

        /// <summary>
        /// Builds the error text as one line for the logger status, with the start time added for
        /// FutureStart, and then one line on whether the clock is synced. Any other status adds no
        /// status line, so the text begins with a newline.
        /// </summary>
        private void SyncDiverClockErrorMessage(ClockSyncResponse response)
        {
            var messageBuilder = new StringBuilder();

            switch (response.LoggerStatus)
            {
                case LoggerStatus.Started:
                    messageBuilder.Append(DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSyncDiverIsRecording_Text);
                    break;
                case LoggerStatus.Stopped:
                    messageBuilder.Append(DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSyncDiverIsStopped_Text);
                    break;
                case LoggerStatus.FutureStart:
                    messageBuilder.Append(DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSyncDiverIsFutureStarted_Text);
                    messageBuilder.Append(Environment.NewLine);
                    messageBuilder.Append(response.FutureStart != null ? response.FutureStart.Value.ToString("G") : string.Empty);
                    break;
            }

            messageBuilder.Append(Environment.NewLine);
            messageBuilder.Append(!response.IsClockSynced
                ? DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSyncClockIsNotSynced_Text
                : DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSyncClockIsSynced_Text);

            _shell.ShowMessage(new Message()
            {
                Style = MessageStyle.Error,
                ShowCancel = false,
                Title = DiverField.WpfClient.Properties.Resources.ERROR_DiverClockSync_Title,
                Text = messageBuilder.ToString(),
                OkAction = () =>
                {
                    ResetMouseOverrideCursor();
                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// Sets the ReadingUnitRemoved flag on MachineInformation before connecting. The logger is
        /// always disconnected, and any exception is rethrown for LoadData to classify.
        /// </summary>
        private void ReadSettingsFromLogger()
        {
            try
            {
                MachineInformation.GetInstance().ReadingUnitRemoved = true;
                _logger.Connect();
                _logger.ReadSettings();
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                _logger.Disconnect();
            }
        }

        /// <summary>
        /// Returns the resource name of the first problem found, in a fixed order. An unfinished
        /// cancelled download comes first, then empty when both checks pass. Next come "multiple
        /// values missing" when two or more of the four inputs are absent, then the single missing
        /// value in the order manual, cable, pressure, barometric, and finally a limit that is
        /// exceeded. For example, a missing manual and barometric value gives
        /// Warning_MultipleValuesMissing.
        /// </summary>
        private async Task<string> SetProcessingError()
        {
            if (IsDownloadCancelled)
            {
                var isDeviceFinishedDownloaded = await _dbService.IsLastDataSeriesDownloaded(_locationViewModel.Id);
                if (!isDeviceFinishedDownloaded)
                {
                    return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_DownloadCanceled);
                }
            }

            if (IsManualMeasurementWithinAllowed && 
                IsTimeDifferenceWithinAllowed)
            {
                return string.Empty;
            }

            var missingValuesCount = new List<bool>() 
            { 
                ManualMeasurementValue.HasValue, 
                CableLength.HasValue, 
                DiverPressure.HasValue, 
                BarometricPressure.HasValue 
            }.FindAll(b => b.Equals(false)).Count;

            if (missingValuesCount > 1)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_MultipleValuesMissing);
            }

            if (!ManualMeasurementValue.HasValue)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_ManualMeasurementMissing);
            }

            if (!CableLength.HasValue)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_CableLengthMissing);
            }

            if (!DiverPressure.HasValue)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_DiverPressureMissing);
            }

            if (!BarometricPressure.HasValue)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_BarometricPressureMissing);
            }

            if (IsManualMeasurementAllowedDifferenceSet && !IsManualMeasurementWithinAllowed)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_OutsideOfAllowedDifference);
            }

            if (IsTimeDifferenceSet && !IsTimeDifferenceWithinAllowed)
            {
                return await GetNameOf(() => DiverField.WpfClient.Properties.Resources.Warning_OutsideOfAllowedDifference);
            }

            return string.Empty;
        }

        /// <summary>
        /// Clearing Mouse.OverrideCursor lets each WPF element show its own cursor again.
        /// </summary>
        private static void ResetMouseOverrideCursor()
        {
            Mouse.OverrideCursor = null;
        }

        /// <summary>
        /// Thins every parameter in place on a thread-pool thread. The MaxGraphDataPointCount app
        /// setting is the target count, and the same graph object is returned.
        /// </summary>
        private static async Task<DataSeriesGraph> ReduceNumberOfDataPoints(DataSeriesGraph downloadResultGraph)
        {
            return await Task.Run(() =>
            {
                foreach (var parameterGraph in downloadResultGraph.Parameters)
                {
                    parameterGraph.DataPoints = LargestTriangleThreeBuckets(parameterGraph.DataPoints.ToList(),
                        int.Parse(ConfigurationManager.AppSettings["MaxGraphDataPointCount"]));
                }

                return downloadResultGraph;
            });
        }

        /// <summary>
        /// Largest-triangle-three-buckets downsampling. It keeps the first and last points and one
        /// point per bucket between them, picking the point that forms the largest triangle with
        /// the point kept before it and the average of the next bucket. For example, 1002 points
        /// with a threshold of 102 give 10-point buckets and 102 points in the result.
        /// </summary>
        static List<DataPointGraph> LargestTriangleThreeBuckets(List<DataPointGraph> data, int threshold)
        {
            // Return straight away if the threshold is more than the data
            int dataLength = data.Count;
            // A threshold of 0, or one not smaller than the data, returns the input list
            // unchanged.
            if (threshold >= dataLength || threshold == 0)
            {
                return data; 
            }

            List<DataPointGraph> sampled = new List<DataPointGraph>();

            // Bucket size. Leave room for start and end data points
            double every = (double)(dataLength - 2) / (double)(threshold - 2);

            int iterationsCounter = 0;
            int referencePointIndex = 0;
            sampled.Add(data[0]);                                                    // Add first point

            for (int i = 0; i < (threshold - 2); i++)                                    // Skip the first and last point
            {
                // Calculate buckets
                double averageX = 0;                                                 // Calculate average for each bucket
                double averageY = 0;

                // For bucket i, the next bucket's range is used for the average. With every = 10
                // and i = 0 this is indices 11 to 20.
                int avgRangeStart = (int)Math.Floor((i + 1) * every) + 1;                    // Leave space for the first point
                int avgRangeEnd = (int)Math.Floor((i + 2) * every) + 1;                  // Leave space for the last point
                // Clamped so the last bucket's average can include the final point without going
                // past the end.
                avgRangeEnd = avgRangeEnd < dataLength ? avgRangeEnd : dataLength;

                int avgRangeLength = avgRangeEnd - avgRangeStart;

                for (; avgRangeStart < avgRangeEnd; avgRangeStart++)                     // Calculate the average based on existing available data
                {
                    averageX += Convert.ToDateTime(data[avgRangeStart].ParameterTime).ToOADate();
                    averageY += Convert.ToDouble(data[avgRangeStart].ParameterValue);
                }

                averageX /= avgRangeLength;
                averageY /= avgRangeLength;

                // Get point to compare with
                int rangeOffs = (int)Math.Floor(i * every) + 1;
                // The candidate range for bucket i. With every = 10 and i = 0 this is indices 1 to
                // 10.
                int rangeTo = (int)Math.Floor((i + 1) * every) + 1;

                DateTime nearDate = Convert.ToDateTime(data[referencePointIndex].ParameterTime);
                double pointAX = nearDate.ToOADate();
                double pointAY = Convert.ToDouble(data[referencePointIndex].ParameterValue);

                double maxArea = -1;

                for (; rangeOffs < rangeTo; rangeOffs++)
                {
                    // Half the absolute cross product is the triangle's area, with time in OLE
                    // automation days on the x axis.
                    double area = Math.Abs((pointAX - averageX) *
                                           (Convert.ToDouble(data[rangeOffs].ParameterValue) - pointAY) -
                                           (pointAX - Convert.ToDateTime(data[rangeOffs].ParameterTime)
                                               .ToOADate()) * (averageY - pointAY)
                                          )
                                  * 0.5;
                    if (area > maxArea)
                    {
                        maxArea = area;
                        iterationsCounter = rangeOffs;                                         // Next point 
                    }
                }

                sampled.Add(data[iterationsCounter]);
                // The chosen point becomes the reference for the next bucket.
                referencePointIndex = iterationsCounter;
            }

            sampled.Add(data[dataLength - 1]);                                  // Add last point

            return sampled;
        }
    }
}
