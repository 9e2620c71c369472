/*
 * Runs a three-step screen that connects to a diver over BLE, programs its sample rate, unit and
 * monitoring point name, starts it at a future time and records the result. OnInitialize loads the
 * location from the database and fills in the rate, unit and name fields. ProgramDiverConnect
 * reads the diver and moves to step two. ProgramAndStartDiver then syncs the clock, programs the
 * diver, sets the future start and reads the diver back, in that order, and stops at the first
 * step that fails. One Logger instance is shared by every step, and error dialogs reset the
 * workflow flags through InitializeProgramDiverWorkflow. ProgramDiverFinish writes the completion
 * state and the processing error to the database and returns to the main screen.
 */
namespace DiverField.WpfClient.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Configuration;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using Caliburn.Micro;
    using Core.Domain;
    using Core.Services;
    using Enums;
    using Extensions;
    using DiverOffice.BL;
    using Properties;
    using Services;
    using Control = System.Windows.Controls.Control;
    using Screen = DiverField.WpfClient.Screen;
    using Location = DiverField.Core.Domain.Location;
    using LocationLoggerSettings = DiverField.Core.Domain.LocationLoggerSettings;
    using Logger = DiverOffice.BL.Logger;

    /// <summary>
    /// Implements IDataErrorInfo so bound editors for SampleRateValue, FutureStartDate and
    /// FutureStartTime can show messages for each field. Error is always null, so there is never a
    /// message for the object as a whole.
    /// </summary>
    public class ProgramDiverViewModel : Screen, IDataErrorInfo
    {
        #region Injected Notes

        private readonly ApplicationContext _applicationContext;
        private readonly IDbService _dbService;
        private readonly IWindowManager _windowManager;
        private readonly IDiverProgrammer _diverProgrammer;
        /// <summary>
        /// Source of the project clock. GetCurrentProjectTime can return null; callers then fall
        /// back to DateTime.Now, or compare against null, which in C# makes the comparison false.
        /// </summary>
        private readonly ProjectTimeProvider _projectTimeProvider;
        private readonly IShell _shell;

        #endregion

        #region Objects
        private bool _canSmartFutureStart;
        /// <summary>
        /// Keeps the location's name as it was loaded. Code below compares it with _locationName to
        /// tell whether the diver is being given a new name.
        /// </summary>
        private string _diverName;
        private DateTime _futureStartDate;
        private DateTime _futureStartTime;
        private bool _isDiverConnected;
        private bool _isEditSettings;
        private bool _isProgramAndStartDiver;
        private bool _isProgramAndStartDiverInProgress;
        private bool _isProgramDiverConnect;
        private bool _isProgramDiverFinish;
        private bool _isProgrammingDiver;
        private bool _isProgrammingSettingsEditable;
        private bool _locationNameInvalid;
        private bool _isSmartFutureStart;
        private LocationViewModel _locationViewModel;
        /// <summary>
        /// The single device object created in InitializeLogger and passed to every diver
        /// programmer call. It also holds the settings read back from the diver, which
        /// UpdateLocation copies into the location record.
        /// </summary>
        private Logger _logger;
        /// <summary>
        /// Set to a resource key name when reading the diver fails. It is separate from
        /// _existingProcessingError, which holds the error already stored on the last manual
        /// measurement's real-time record when the screen opened.
        /// </summary>
        private string _processingError;
        /// <summary>
        /// Progress shown while programming: 33 after the clock sync, 66 after the settings are
        /// written and 100 when finished.
        /// </summary>
        private int _programDiverPercent;
        private string _programDiverProgressStatus;
        private string _programDiverStatus;
        private DateTime _projectTime;
        private LoggerSampleRateUnit? _sampleRateUnit;
        private int? _sampleRateValue;
        private string _locationName;
        private KeyValuePair<LoggerSampleRateUnit, string> _selectedRateUnit;
        /// <summary>
        /// Filled from the ProgramDiverStepOf3 resource with "#" replaced by 1, 2 or 3.
        /// </summary>
        private string _stepNumber;
        private string _programSettingsError;
        private string _existingProcessingError;

        /// <summary>
        /// Id of that real-time record. It is null when the location has none, and then no
        /// processing error is written to the database.
        /// </summary>
        private int? _realTimeTimeId;

        /// <summary>
        /// Only stores the injected services; no work happens until OnInitialize.
        /// </summary>
        public ProgramDiverViewModel(
            IShell shell,
            ProjectTimeProvider projectTimeProvider,
            IDiverProgrammer diverProgrammer,
            ApplicationContext applicationContext,
            IDbService dbService,
            IWindowManager windowManager)
        {
            this._shell = shell;
            this._projectTimeProvider = projectTimeProvider;
            this._diverProgrammer = diverProgrammer;
            this._applicationContext = applicationContext;
            this._dbService = dbService;
            this._windowManager = windowManager;
        }
        #endregion

        #region Properties

        // Program and Start Diver Button Enabled
        public bool CanProgramAndStart
        {
            // Applies the same rules as IsFieldSettingsValid but writes no error text. Because
            // comparing with a null project time is false, the past-date check passes when no
            // project time is available.
            get
            {
                if (IsProgramAndStartDiverInProgress)
                {
                    return false;
                }

                if (!IsSmartFutureStart)
                {
                    if (FutureStartDateTime < _projectTimeProvider.GetCurrentProjectTime())
                    {
                        return false;
                    }
                }

                // The half-second unit carries no count, so a positive value is required only for
                // the other units.
                if (!SelectedRateUnit.Key.Equals(LoggerSampleRateUnit.HalfSecond))
                {
                    if (!SampleRateValue.HasValue || SampleRateValue.Value <= 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public bool CanSmartFutureStart
        {
            get => _canSmartFutureStart;
            set => this.Set(ref _canSmartFutureStart, value);
        }

        public string DiverName
        {
            get => _diverName;
            set => this.Set(ref _diverName, value);
        }

        public DateTime FutureStartDateTime
        {
            get
            {

                // In manual mode the day comes from FutureStartDate and the clock time from
                // FutureStartTime. For example, FutureStartTime 14:30:45 gives that day at
                // 14:30:45, and anything below whole seconds is dropped.
                if (!IsSmartFutureStart)
                {
                    return new DateTime(FutureStartDate.Year, FutureStartDate.Month, FutureStartDate.Day, FutureStartTime.Hour, FutureStartTime.Minute, FutureStartTime.Second);
                }
                else
                {
                    // In smart mode the start time comes from the diver programmer for the current
                    // logger. The code waits on that task each time the property is read.
                    var date = _diverProgrammer.GetSmartFutureStartTimeAsync(_logger).Result;

                    return date;
                }
            }
        }

        public DateTime FutureStartDate
        {
            get => _futureStartDate;
            set
            {
                // Each part of the start time feeds FutureStartDateTime and both validity flags,
                // so all three are raised again after a change.
                this.Set(ref _futureStartDate, value);
                this.NotifyOfPropertyChange(() => FutureStartDateTime);
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
                this.NotifyOfPropertyChange(() => IsFieldSettingsValid);
            }
        }

        public DateTime FutureStartTime
        {
            get => _futureStartTime;
            set
            {
                this.Set(ref _futureStartTime, value);
                this.NotifyOfPropertyChange(() => FutureStartDateTime);
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
                this.NotifyOfPropertyChange(() => IsFieldSettingsValid);

            }
        }

        public bool IsDiverConnected
        {
            get => _isDiverConnected;
            set => this.Set(ref _isDiverConnected, value);
        }

        public bool IsEditSettings
        {
            get => _isEditSettings;
            set
            {
                // IsNotEditSettings is derived from this flag, so it has to be raised here for
                // bindings to see the change.
                this.Set(ref _isEditSettings, value);
                this.NotifyOfPropertyChange(() => IsNotEditSettings);
            }
        }

        public bool IsFieldSettingsValid
        {
            get
            {
                // Once programming has finished the inputs are no longer checked, so the finish
                // view shows no settings error.
                if (IsProgramDiverFinish)
                {
                    return true;
                }

                if (!IsSmartFutureStart)
                {
                    if (FutureStartDateTime < _projectTimeProvider.GetCurrentProjectTime())
                    {
                        // Besides returning false, the getter sets ProgramSettingsError so the
                        // view can show the reason.
                        ProgramSettingsError = Resources.ProgramDiverErrorNote_CantFutureStartInPast;
                        return false;
                    }
                }

                if (!SelectedRateUnit.Key.Equals(LoggerSampleRateUnit.HalfSecond))
                {
                    if (!SampleRateValue.HasValue || SampleRateValue.Value <= 0.0)
                    {
                        ProgramSettingsError = Resources.ProgramDiverErrorNote_RateMustBeSet;
                        return false;
                    }
                }

                return true;
            }
        }

        public bool LocationNameInvalid
        {
            get => _locationNameInvalid;
            set => this.Set(ref _locationNameInvalid, value);
        }

        public bool IsNotEditSettings => !IsEditSettings;

        public bool IsNotHalfSecond => !SelectedRateUnit.Key.Equals(LoggerSampleRateUnit.HalfSecond);

        public bool IsProgrammingDiver
        {
            get => _isProgrammingDiver;
            set
            {
                this.Set(ref _isProgrammingDiver, value);
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
            }
        }

        public bool IsProgramAndStartDiverInProgress
        {
            get => _isProgramAndStartDiverInProgress;
            set
            {
                this.Set(ref _isProgramAndStartDiverInProgress, value);
                // CanProgramAndStart returns false while a run is in progress, so it is raised
                // again whenever this flag changes.
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
            }
        }

        public bool IsProgramDiverConnect
        {
            get => _isProgramDiverConnect;
            set => this.Set(ref _isProgramDiverConnect, value);
        }

        public bool IsProgramAndStartDiver
        {
            get => _isProgramAndStartDiver;
            set => this.Set(ref _isProgramAndStartDiver, value);
        }

        public bool IsProgramDiverFinish
        {
            get => _isProgramDiverFinish;
            set
            {
                // Finishing makes IsFieldSettingsValid return true whatever the inputs are, so its
                // binding is refreshed.
                this.Set(ref _isProgramDiverFinish, value);
                this.NotifyOfPropertyChange(() => IsFieldSettingsValid);
            }
        }

        public bool IsProgrammingSettingsEditable
        {
            get => _isProgrammingSettingsEditable;
            set => this.Set(ref _isProgrammingSettingsEditable, value);
        }

        public bool IsSmartFutureStart
        {
            get => _isSmartFutureStart;
            set
            {
                // The notifications below make anything bound to FutureStartDateTime read it
                // again, which in smart mode queries the diver programmer. The view shows the
                // shell's wait state while they run.
                using (_shell.Wait(GetView(null) as Control))
                {
                    this.Set(ref _isSmartFutureStart, value);
                    this.NotifyOfPropertyChange(() => FutureStartDateTime);
                    this.NotifyOfPropertyChange(() => IsNotSmartFutureStart);
                    this.NotifyOfPropertyChange(() => CanProgramAndStart);
                    this.NotifyOfPropertyChange(() => IsFieldSettingsValid);
                }
            }
        }

        public bool IsNotSmartFutureStart => !IsSmartFutureStart;

        public string ExistingProcessingError
        {
            get => _existingProcessingError;
            set => this.Set(ref _existingProcessingError, value);
        }

        public string ProgramSettingsError
        {
            get => _programSettingsError;
            set => this.Set(ref _programSettingsError, value);
        }

        public string ProgramDiverStatus
        {
            get => _programDiverStatus;
            set => this.Set(ref _programDiverStatus, value);
        }

        public string ProgramDiverProgressStatus
        {
            get => _programDiverProgressStatus;
            set => this.Set(ref _programDiverProgressStatus, value);
        }

        public string ProcessingError
        {
            get => _processingError;
            set => this.Set(ref _processingError, value);
        }

        public int ProgramDiverPercent
        {
            get => _programDiverPercent;
            set => this.Set(ref _programDiverPercent, value);
        }

        public DateTime ProjectTime
        {
            get => _projectTime;
            set => this.Set(ref _projectTime, value);
        }

        public int? RealTimeTimeId
        {
            get => _realTimeTimeId;
            set => this.Set(ref _realTimeTimeId, value);
        }

        public LoggerSampleRateUnit? SampleRateUnit
        {
            get => _sampleRateUnit;
            set
            {
                this.Set(ref _sampleRateUnit, value);

                // Keeps SelectedRateUnit in step with the unit. Looking the unit up in
                // SampleRateUnits gives the matching pair, or a default pair when the unit is not
                // one of the three listed there.
                if ((SampleRateUnit != null) && SampleRateUnit.HasValue)
                {
                    SelectedRateUnit = SampleRateUnits
                        .SingleOrDefault(s => s.Key == SampleRateUnit.Value);
                }
            }
        }

        public int? SampleRateValue
        {
            get => _sampleRateValue;
            set
            {
                this.Set(ref _sampleRateValue, value);
                // A changed value can switch CanProgramAndStart and IsFieldSettingsValid, so both
                // are raised again.
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
                this.NotifyOfPropertyChange(() => IsFieldSettingsValid);
            }
        }

        public string LocationName
        {
            get => _locationName;
            set
            {
                // The flag is cleared first and set again by either rule below. A name longer than
                // 20 characters is refused whole, and the stored name keeps its previous value.
                LocationNameInvalid = false;

                if (value.Length > 20)
                {
                    LocationNameInvalid = true;
                    return;
                }

                // Forbidden characters are removed in place. After each removal i steps back, so
                // the character that moves into position i is tested too. For example, "A/B?"
                // becomes "AB" and sets LocationNameInvalid. The length check runs before any
                // removal, so a 21-character name is refused even if stripping would shorten it.
                for (var i = 0; i < value.Length; i++)
                {
                    if (IsSpecialCharacter(value.Substring(i, 1)) || IsNotAllowedCharacter(value.Substring(i, 1)))
                    {
                        value = value.Remove(i, 1);
                        i--;
                        LocationNameInvalid = true;
                    }
                }

                this.Set(ref _locationName, value);
            }
        }

        private static bool IsSpecialCharacter(string charToTest)
        {
            // Encodes the character as ISO-8859-1 and decodes it again. A character the encoding
            // cannot represent comes back replaced, so any difference marks it as special, while
            // accented Latin letters in that set pass.
            var iso = Encoding.GetEncoding("iso-8859-1");
            var utfBytes = iso.GetBytes(charToTest);
            var isoBytes = iso.GetString(utfBytes);

            if (charToTest != isoBytes)
            {
                return true;
            }

            return false;
        }
        private static bool IsNotAllowedCharacter(string charToTest)
        {
            // Refuses the listed path and wildcard characters and the two others shown, even
            // though they can pass the ISO-8859-1 test above.
            if (charToTest == "/" || charToTest == @"\" || charToTest == ":" || charToTest == "*" || charToTest == "?" ||
                charToTest == "\"" || charToTest == "<" || charToTest == ">" || charToTest == "ÿ" || charToTest == "|")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// A new dictionary is built on every read, holding Hour, Minute and Second with their
        /// localized labels. Half-second is not among them, so looking it up with SingleOrDefault
        /// gives a default pair.
        /// </summary>
        public IDictionary<LoggerSampleRateUnit, string> SampleRateUnits
            => new Dictionary<LoggerSampleRateUnit, string>
            {
                {LoggerSampleRateUnit.Hour, Resources.Hour},
                {LoggerSampleRateUnit.Minute, Resources.Minute},
                {LoggerSampleRateUnit.Second, Resources.Second},
            };

        public KeyValuePair<LoggerSampleRateUnit, string> SelectedRateUnit
        {
            get => _selectedRateUnit;
            set
            {
                // Changing the unit can switch the rate requirement, so every flag that depends on
                // it is raised again.
                this.Set(ref _selectedRateUnit, value);
                this.NotifyOfPropertyChange(() => CanProgramAndStart);
                this.NotifyOfPropertyChange(() => IsNotHalfSecond);
                this.NotifyOfPropertyChange(() => IsFieldSettingsValid);
            }
        }

        public string StepNumber
        {
            get => _stepNumber;
            set => this.Set(ref _stepNumber, value);
        }

        #endregion

        #region Screen Methods

        public string Error => null;

        /// <summary>
        /// Each case checks one bound property by name, and returning null means the value is
        /// valid. The message texts here are written out directly rather than taken from resources.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case "SampleRateValue":
                        {
                            // Same rule as in CanProgramAndStart: a value of 1 or more is required
                            // unless the unit is half-second.
                            if (!SelectedRateUnit.Key.Equals(LoggerSampleRateUnit.HalfSecond) &&
                                (!SampleRateValue.HasValue || SampleRateValue.Value <= 0))
                            {
                                return "Sample rate value is required";
                            }
                            break;
                        }
                    case "FutureStartDate":
                        {
                            // Compares calendar days only, so today is accepted even if the chosen
                            // hour has passed. The FutureStartTime case catches that.
                            var projectTime = _projectTimeProvider.GetCurrentProjectTime();

                            if (projectTime != null)
                            {
                                if (FutureStartDateTime.Date < projectTime.Value.Date)
                                {
                                    return "cant set in the past";
                                }
                            }

                            break;
                        }
                    case "FutureStartTime":
                        {
                            // Compares the full start time. When the project time is null the
                            // comparison is false and no message is returned.
                            var minimumFutureStart = _projectTimeProvider.GetCurrentProjectTime();

                            if (FutureStartDateTime < minimumFutureStart)
                            {
                                return "cant set in the past";
                            }

                            break;
                        }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns to the monitoring point screen, which opens read-only.
        /// </summary>
        public void GoBack()
        {
            Log.Info("Going back from Monitoring Point View to Main View");
            _shell.ActivateScreen<MonitoringPointViewModel>(x => x.IsReadOnly = true);
        }

        /// <summary>
        /// Because this is async void, it returns to Caliburn at the first await, so the screen can
        /// appear before the fields below are filled. The location must be loaded from the database
        /// before its values are read below.
        /// </summary>
        protected override async void OnInitialize()
        {
            await InitializeLogger();
            await InitializeLocationViewModel();
            InitializeProgramDiverWorkflow();

            var project = _applicationContext.CurrentProject;
            var location = _locationViewModel.Location;

            // Location settings take priority over project defaults one field at a time. For
            // example, a location with no rate value but the Minute unit gets the project's value
            // together with Minute.
            SampleRateValue = location.SampleRateValue ?? project.SampleRateValue;
            SampleRateUnit = location.SampleRateUnit ?? project.SampleRateUnit;
            // DiverName keeps the loaded name unchanged, while LocationName goes through the
            // setter's length and character rules. The two can therefore already differ here,
            // which later makes UpdateLocation rename the record.
            DiverName = location.Name;
            LocationName = location.Name;

            // Text enclosed in "##" markers in the instructions replaces the name; it is the span
            // between the first and the last marker. For "abc##Well A##x" the start index is 3+2=5
            // and the end index 11, giving "Well A". With a single marker both searches find the
            // same marker, the end is not past the start, and the name stays as it is.
            if (_locationViewModel.Location.Instructions.Contains("##"))
            {
                var input = _locationViewModel.Location.Instructions;
                const string startTag = "##";

                var indexOfStartTag = input.IndexOf(startTag) + startTag.Length;
                var indexOfEndTag = input.LastIndexOf(startTag);

                if (indexOfEndTag > indexOfStartTag)
                {
                    LocationName = input.Substring(indexOfStartTag, indexOfEndTag - indexOfStartTag);
                }
            }

            // Null-conditional access leaves both values null when the location has no manual
            // measurement or no real-time record.
            ExistingProcessingError = _locationViewModel?.Location?.LastManualMeasurement?.RealTimeTime?.ProcessingError;
            RealTimeTimeId = _locationViewModel?.Location?.LastManualMeasurement?.RealTimeTime?.Id;

            if (SampleRateUnit == null)
            {
                // With no unit from either the location or the project, the first entry of
                // SampleRateUnits is selected.
                SelectedRateUnit = SampleRateUnits.First();
            }

            ProjectTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
        }

        /// <summary>
        /// Runs the clock sync, programming, future start and read-back steps under the shell's
        /// wait state, and leaves at the first step that fails. Each failing step has already shown
        /// its error dialog, whose OK button resets the workflow.
        /// </summary>
        public async Task ProgramAndStartDiver()
        {
            if (!IsFutureDatetimeValid())
            {
                return;
            }

            // Marks the run as in progress and locks the settings before any call to the device.
            InitializeProgramAndStartDiver();

            using (_shell.Wait(GetView(null) as Control))
            {
                // One project time is taken here and used for the clock sync, the start
                // calculation and the location's last-update stamp, so all three agree.
                var currentProjectTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;

                if (!await SyncClock(currentProjectTime))
                {
                    return;
                }

                if (!await ProgramDiver())
                {
                    return;
                }

                var futureDateTime = await FutureStartDiver(currentProjectTime);

                if (futureDateTime == null)
                {
                    return;
                }

                await UpdateFinishViewWithDiverData();

                // A failed read-back calls InitializeProgramDiverWorkflow, which clears the
                // in-progress flag. Checking the flag here keeps the database updates from running
                // in that case.
                if (!IsProgramAndStartDiverInProgress)
                {
                    return;
                }

                FinalizeProgramAndStartDiver();

                // The database is written only after the diver has been started and read back.
                await _dbService.UpdateDiverStatusAfterReprogram(_locationViewModel.Location.Id);

                // futureDateTime is not null here. The start time is stored on the logger so
                // UpdateLocation copies it into the logger settings.
                _logger.StartDateTime = futureDateTime ?? DateTime.Now;
                var location = UpdateLocation(currentProjectTime);

                await _dbService.SaveLocationAfterReprogram(location);

                await AutoAddFieldNotes(futureDateTime);
            }

            // Reached only on success. On failure the flag is cleared by
            // InitializeProgramDiverWorkflow, run from the error dialog's OK action or after a
            // failed read-back.
            IsProgramAndStartDiverInProgress = false;
        }

        /// <summary>
        /// Replaces the location's logger settings with a new object filled from the values just
        /// read from the diver.
        /// </summary>
        private Location UpdateLocation(DateTime currentProjectTime)
        {
            var location = _locationViewModel.Location;
            location.LocationLoggerSettings = new LocationLoggerSettings();
            // Battery is stored as what remains, so BatteryUsed 15 gives 85. Samples taken is
            // capacity minus free memory, so 72000 and 70000 give 2000.
            location.LocationLoggerSettings.BatteryLeft = 100 - _logger.BatteryUsed;
            location.LocationLoggerSettings.Capacity = _logger.Capacity;
            location.LocationLoggerSettings.SampleMode = _logger.SampleMethod;
            location.LocationLoggerSettings.SampleRate = _logger.SampleRate;
            location.LocationLoggerSettings.SamplesTaken = _logger.Capacity - _logger.MemoryLeft;
            location.LocationLoggerSettings.FirmwareVersion = _logger.FirmwareVersion;
            location.LocationLoggerSettings.StartTime = _logger.StartDateTime;
            location.LocationLoggerSettings.Status = _logger.Status.ToString();
            location.LocationLoggerSettings.DateTimeLastUpdate = currentProjectTime;
            location.LocationLoggerSettings.Altitude = _logger.AltitudeValue;
            location.LocationLoggerSettings.AltitudeUnit = _logger.AltitudeUnit;
            location.LocationLoggerSettings.PressureRangeUnit = _logger.PressureRangeUnit;
            location.LocationLoggerSettings.PressureRangeValue = _logger.PressureRangeValue;
            location.LocationLoggerSettings.ConductivityRangeUnit = _logger.ConductivityRangeUnit;
            location.LocationLoggerSettings.ConductivityRangeValue = _logger.ConductivityRangeValue;
            location.LocationLoggerSettings.ConductivityType = _logger.ConductivityType;

            // When the programmed name differs from the loaded one, the record takes the name read
            // back from the diver. Its action state, instructions and notes are then cleared, and
            // its last data series and last manual measurement are set to null.
            if (LocationName != DiverName)
            {
                location.Name = _logger.Location;
                location.FieldActionDiver = ActionsEnum.None.ToString();
                location.FieldActionDiverStatus = nameof(Resources.LocationAddedAfterDiverReprogrammed);
                location.Instructions = "";
                location.Notes = "";
                location.ActionDiverCompleted = true;
                location.LastDataSeries = null;
                location.LastManualMeasurement = null;
            }

            return location;
        }

        private async Task AutoAddFieldNotes(DateTime? futureDateTime)
        {
            // Runs only when the AutoAddFieldNotes app setting is "true", in any letter case.
            // Notes are added in this order: the clock sync text with the start time in general
            // date and time format, programming finished, and the new name if it changed.
            if (ConfigurationManager.AppSettings["AutoAddFieldNotes"].ToLower() == "true")
            {
                await _dbService.AppendToFieldNotes(_locationViewModel.Id, $"{Resources.DiverClockSyncSuccessPopup_Text} {futureDateTime.Value:G}");
                await _dbService.AppendToFieldNotes(_locationViewModel.Id, Resources.ProgrammingFinished);
                if (LocationName != DiverName)
                {
                    await _dbService.AppendToFieldNotes(_locationViewModel.Id, Resources.NewMonitoringPointName + " " + LocationName);
                }
            }
        }

        /// <summary>
        /// Reads the diver with redirectToMain set to false, so a failure keeps this screen open
        /// and resets the workflow to step one.
        /// </summary>
        public async Task ProgramDiverConnect()
        {
            ProgramDiverStatus = Resources.Connecting;

            using (_shell.Wait(GetView(null) as Control))
            {
                var result = await ReadSettingsFromLogger(false);

                if (result)
                {
                    // The default start is the next whole hour after the project time, so 10:25
                    // gives 11:00. Without a project time the base is now plus one hour, so 10:25
                    // gives 12:00.
                    var currentProjectTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now.AddHours(1);
                    var futureDateTime = GetNextExactHour(currentProjectTime);
                    FutureStartDate = futureDateTime;
                    FutureStartTime = futureDateTime;

                    ProgramDiverStatus = Resources.Connected;
                    IsProgramDiverConnect = false;
                    IsProgramAndStartDiver = true;
                    StepNumber = Resources.ProgramDiverStepOf3.Replace("#", "2");
                    IsDiverConnected = true;
                    IsProgrammingSettingsEditable = true;
                    // Manual start is selected first, and smart start is offered only when the
                    // connected logger reports that it supports it.
                    IsSmartFutureStart = false;
                    CanSmartFutureStart = _logger.HasSmartFutureStart();
                }
                else
                    InitializeProgramDiverWorkflow();

            }
        }

        /// <summary>
        /// Marks the diver action complete and stores a status key chosen by the action type; any
        /// action other than replace or install counts as reprogrammed. It then settles the
        /// processing error and returns to the main screen.
        /// </summary>
        public async Task ProgramDiverFinish()
        {
            await _dbService.UpdateActionDiverCompleted(_locationViewModel.Id, true);
            var actionDiverStatus = _locationViewModel.ActionDiver == ActionsEnum.ReplaceExistingDiver ? "DiverReplaced"
                : _locationViewModel.ActionDiver == ActionsEnum.InstallNewDiver ? "DiverInstalled" : "DiverReprogrammed";
            await _dbService.UpdateActionDiverStatus(_locationViewModel.Id, actionDiverStatus);

            if (RealTimeTimeId != null)
            {
                var currentName = ExistingProcessingError;
                // Processing errors are stored as resource key names, so GetNameOf gives the key
                // "Warning_ProgramDiverError" to compare against. If the existing error is that
                // key it is cleared. Otherwise the error present when the screen opened is written
                // back, replacing whatever SetProcessingError stored after failed attempts.
                var validName = await GetNameOf(() => Resources.Warning_ProgramDiverError);

                if (currentName == validName)
                {
                    await _dbService.UpdateProcessingError((int)RealTimeTimeId, null);
                }
                else
                {
                    await _dbService.UpdateProcessingError((int)RealTimeTimeId, ExistingProcessingError);
                }
            }

            _shell.ActivateScreen<MainViewModel>();
        }

        public void ShowHelp()
        {
            _shell.ShowHelp();
        }

        public void ShowAbout()
        {
            _windowManager.ShowDialog(new AboutViewModel());
        }

        #region messages

        /// <summary>
        /// Shows an information dialog whose OK button only closes it.
        /// </summary>
        public void SmartFutureStartInfo()
        {
            _shell.ShowMessage(new Message
            {
                Title = Resources.SmartFutureStartInfo_Title,
                Text = Resources.SmartFutureStartInfo_Text,
                Style = MessageStyle.Normal,
                ShowCancel = false,
                OkAction = () =>
                {
                    _shell.HideMessage();
                }
            });
        }

        public void SpecialCharactersInfo()
        {
            _shell.ShowMessage(new Message
            {
                Title = Resources.SpecialCharactersInfo_Title,
                Text = Resources.SpecialCharactersInfo_Text,
                Style = MessageStyle.Normal,
                ShowCancel = false,
                OkAction = () =>
                {
                    _shell.HideMessage();
                }
            });
        }
        #endregion
        #endregion

        #region Private Methods

        /// <summary>
        /// Moves the view to step three at 100%, hides the program-and-start step and turns on the
        /// finish state.
        /// </summary>
        private void FinalizeProgramAndStartDiver()
        {
            ProgramDiverProgressStatus = Resources.ProgrammingFinished;
            ProgramDiverStatus = Resources.ProgrammingFinished;
            StepNumber = Resources.ProgramDiverStepOf3.Replace("#", "3");
            ProgramDiverPercent = 100;
            IsProgramAndStartDiver = false;
            IsProgramDiverFinish = true;
            IsEditSettings = false;
        }

        /// <summary>
        /// Returns the start time actually sent to the diver, or null after showing an error. A
        /// start at or before the project time is moved forward by whole sample intervals until it
        /// is later. With start 10:00, project time 10:07 and a 5-minute rate, the loop gives 10:05
        /// and then 10:10, and 10:10 is used.
        /// </summary>
        private async Task<DateTime?> FutureStartDiver(DateTime currentProjectTime)
        {
            try
            {
                // Read once here, because in smart mode each read of FutureStartDateTime asks the
                // diver programmer again.
                var futureDateTime = FutureStartDateTime;

                if (futureDateTime > currentProjectTime)
                {
                    if (!await _diverProgrammer.StartLoggerInFutureAsync(futureDateTime, _logger))
                    {
                        await FutureStartDiverErrorMessage();
                        return null;
                    }
                }
                else
                {
                    var sampleRateTimeSpan = _logger.GetSampleRateTimespan();

                    // The do-while always adds at least one interval, so a start equal to the
                    // project time is pushed one interval later.
                    do
                    {
                        futureDateTime = futureDateTime.Add(sampleRateTimeSpan);
                    }
                    while (futureDateTime <= currentProjectTime);

                    if (!await _diverProgrammer.StartLoggerInFutureAsync(futureDateTime, _logger))
                    {
                        await FutureStartDiverErrorMessage();
                        return null;

                    }

                    // This path returns before the info log below is written.
                    return futureDateTime;
                }

                Log.Info($"Diver programmed and started at: {futureDateTime}");
                return futureDateTime;
            }
            catch (Exception ex)
            {
                // Any exception during the start counts as a failed start and leads to the same
                // dialog.
                Log.Error(ex, "Error setting future starting Diver from Program Diver step");
                await FutureStartDiverErrorMessage();
                return null;
            }
        }

        /// <summary>
        /// Records the failure on the real-time record before showing the dialog. OK resets the
        /// workflow to step one.
        /// </summary>
        private async Task FutureStartDiverErrorMessage()
        {

            await SetProcessingError();

            _shell.ShowMessage(new Message
            {
                Style = MessageStyle.Error,
                Title = Resources.ERROR_FutureStartStep_Title,
                Text = Resources.ERROR_FutureStartStep_Text,
                ShowCancel = false,
                OkAction = () =>
                {
                    InitializeProgramDiverWorkflow();
                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// Unlike CanProgramAndStart, this check also applies to a smart start time. On OK, the
        /// start time currently computed is written into both the date and the time picker.
        /// </summary>
        private bool IsFutureDatetimeValid()
        {
            if (FutureStartDateTime < _projectTimeProvider.GetCurrentProjectTime())
            {
                _shell.ShowMessage(new Message
                {
                    Title = Resources.ERROR_FutureDateTimeInvalid_Title,
                    Text = Resources.ERROR_FutureDateTimeInvalid_Text,
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    OkAction = () =>
                    {
                        FutureStartDate = FutureStartDateTime;
                        FutureStartTime = FutureStartDateTime;
                        _shell.HideMessage();
                    }
                });

                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the diver again after starting so the view shows the rate the diver actually
        /// holds. The unit is mapped back to a pair through SampleRateUnits.
        /// </summary>
        private async Task UpdateFinishViewWithDiverData()
        {
            if (!await ReadSettingsFromLogger(false))
            {
                InitializeProgramDiverWorkflow();
                return;
            }

            var sampleRateAndUnit = _logger.GetSampleRateAndUnitEnum();

            SampleRateValue = sampleRateAndUnit.Value;
            SelectedRateUnit = SampleRateUnits
                .SingleOrDefault(s => s.Key.Equals(sampleRateAndUnit.Unit));

            ProjectTime = _projectTimeProvider.GetCurrentProjectTime() ?? DateTime.Now;
        }

        /// <summary>
        /// Returns the name of the member in a lambda such as () =&gt; Resources.X, that is "X", or
        /// null when the body is not a member access. Task.Run only makes the call awaitable.
        /// </summary>
        private static async Task<string> GetNameOf<T>(System.Linq.Expressions.Expression<Func<T>> property)
        {
            return await Task.Run(() =>
            {
                var lambda = property as System.Linq.Expressions.LambdaExpression;
                var memberExpression = lambda?.Body as System.Linq.Expressions.MemberExpression;

                return memberExpression?.Member.Name;
            });
        }

        /// <summary>
        /// Uses the context's current location only for its Id, then replaces it with a new view
        /// model built from the location details in the database.
        /// </summary>
        private async Task InitializeLocationViewModel()
        {
            _locationViewModel = _applicationContext.CurrentLocation;

            _locationViewModel = LocationViewModel.FromLocation(
                await _dbService.GetLocationDetails(_locationViewModel.Id),
                _applicationContext,
                _projectTimeProvider);
        }

        /// <summary>
        /// Creates the single Logger used by every step, with a BLE connection and a ComportTimeout
        /// of 800.
        /// </summary>
        private async Task InitializeLogger()
        {
            await Task.Run(() =>
            {
                _logger = new Logger
                {
                    ComportTimeout = 800,
                    ConnectedDevice = TypeOfConnectedDevice.BLE
                 };
            });
        }

        /// <summary>
        /// Sets the in-progress state that CanProgramAndStart reads and locks the settings editors
        /// before programming starts.
        /// </summary>
        private void InitializeProgramAndStartDiver()
        {
            IsProgramAndStartDiverInProgress = true;
            ProgramDiverStatus = Resources.ProgrammingDiver;
            IsProgrammingDiver = true;
            ProgramDiverProgressStatus = Resources.SyncingDiverClock;
            IsEditSettings = false;
            IsProgrammingSettingsEditable = false;

        }

        /// <summary>
        /// Resets every flag to step one (connect). It runs on load, after a failed connect or
        /// read-back, and from each error dialog's OK action.
        /// </summary>
        private void InitializeProgramDiverWorkflow()
        {
            ProgramDiverStatus = Resources.ConnectToDiver;
            StepNumber = Resources.ProgramDiverStepOf3.Replace("#", "1");

            IsProgrammingDiver = false;
            IsProgramDiverConnect = true;
            IsProgramAndStartDiver = false;
            IsProgramDiverFinish = false;
            IsEditSettings = false;
            IsProgrammingSettingsEditable = false;
            IsDiverConnected = false;
            IsProgramAndStartDiverInProgress = false;
        }

        /// <summary>
        /// Sends the rate, unit, name and the project's DiverHubUid in one call. A false result or
        /// an exception shows the programming error dialog, and success moves progress to 66%.
        /// </summary>
        private async Task<bool> ProgramDiver()
        {
            try
            {
                var programDiverSettings = new ProgramDiverSettings
                {
                    SampleRateValue = SampleRateValue,
                    SampleRateUnit = SelectedRateUnit.Key,
                    LocationName = LocationName,
                    DiverHubUid = _applicationContext.CurrentProject.DiverHubUid
                };


                if (!await _diverProgrammer.Program(programDiverSettings, _logger))
                {
                    await ProgramDiverErrorMessage();
                    return false;
                }

                Log.Info("Diver monitoring point name programmed: " + LocationName);
                Log.Info("Diver-HUB project ID programmed: " + _applicationContext.CurrentProject.DiverHubUid);

                ProgramDiverPercent = 66;
                ProgramDiverProgressStatus = Resources.SettingFutureStart;

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error programming diver");
                await ProgramDiverErrorMessage();

                return false;
            }
        }

        private async Task ProgramDiverErrorMessage()
        {

            await SetProcessingError();

            _shell.ShowMessage(new Message
            {
                Style = MessageStyle.Error,
                Title = Resources.ERROR_ProgramDiverStep_Title,
                Text = Resources.ERROR_ProgramDiverStep_Text,
                ShowCancel = false,
                OkAction = () =>
                {
                    InitializeProgramDiverWorkflow();
                    _shell.HideMessage();
                }
            });
        }

        /// <summary>
        /// Connects, reads the settings and then disconnects in the finally block, all on a worker
        /// thread. Every caller in this class passes false, so the dialog's OK button only closes
        /// it.
        /// </summary>
        private async Task<bool> ReadSettingsFromLogger(bool redirectToMain = true)
        {
            return await Task.Run(async () =>
            {
                try
                {
                    MachineInformation.GetInstance().ReadingUnitRemoved = true;
                    _logger.Connect();
                    _logger.ReadSettings();

                    return true;
                }
                catch (Exception exc)
                {
                    // The resource key name is stored, not the localized text.
                    ProcessingError = await GetNameOf(() => Resources.ERROR_DiverConnection_Tile);

                    Log.Error(exc, "ReadSettingsFromLogger exception");

                    _shell.ShowMessage(new Message
                    {
                        Style = MessageStyle.Error,
                        ShowCancel = false,
                        Title = Resources.ERROR_DiverConnection_Tile,
                        Text = Resources.ERROR_DiverReadSettings_Text,
                        OkAction = () =>
                        {
                            if (redirectToMain)
                            {
                                _shell.ActivateScreen<MainViewModel>();
                            }

                            _shell.HideMessage();
                        }
                    });

                    return false;
                }
                finally
                {
                    _logger.Disconnect();
                }
            });
        }

        /// <summary>
        /// Adds one hour and drops the minutes and seconds: 10:25:40 becomes 11:00:00, and 10:00
        /// becomes 11:00. If adding the hour goes past the DateTime range, the result is now plus
        /// one hour, not rounded.
        /// </summary>
        private DateTime GetNextExactHour(DateTime dtIn)
        {
            DateTime result;

            try
            {
                result = dtIn.AddHours(1);
                result = new DateTime(result.Year, result.Month, result.Day, result.Hour, 0, 0);
            }
            catch
            {
                result = DateTime.Now.AddHours(1);
            }

            return result;
        }

        /// <summary>
        /// Stores the key Warning_ProgramDiverError when no error existed when the screen opened,
        /// or Warning_MultipleIssues when one did. Nothing is written when there is no real-time
        /// record.
        /// </summary>
        private async Task SetProcessingError()
        {
            string error;
            if (string.IsNullOrWhiteSpace(ExistingProcessingError))
            {
                error = await GetNameOf(() => Resources.Warning_ProgramDiverError);
            }
            else
            {
                error = await GetNameOf(() => Resources.Warning_MultipleIssues);
            }

            if (RealTimeTimeId != null)
            {
                await _dbService.UpdateProcessingError((int)RealTimeTimeId, error);
            }
        }

        /// <summary>
        /// Sends the project time and its UTC offset to the diver. Progress moves to 33% even when
        /// the sync returns false; that case shows the sync error dialog and returns false.
        /// </summary>
        private async Task<bool> SyncClock(DateTime currentProjectTime)
        {
            try
            {
                var isClockSynced = await _diverProgrammer.SyncClockAsync(
                    currentProjectTime,
                    _projectTimeProvider.GetUtcOffsetFromCurrentProjectTime(),
                    _logger);

                ProgramDiverPercent = 33;
                ProgramDiverProgressStatus = Resources.ProgrammingDiverSettings;

                if (!isClockSynced)
                {
                    await SyncClockErrorMessage();
                }

                return isClockSynced;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error clock synch from Program Diver step");
                await SyncClockErrorMessage();
                return false;
            }
        }

        /// <summary>
        /// Records the failure, then shows a dialog whose OK button resets the workflow to step
        /// one.
        /// </summary>
        private async Task SyncClockErrorMessage()
        {
            await SetProcessingError();

            _shell.ShowMessage(new Message
            {
                Style = MessageStyle.Error,
                Title = Resources.ERROR_SyncClockStep_Title,
                Text = Resources.ERROR_SyncClockStep_Text,
                ShowCancel = false,
                OkAction = () =>
                {
                    InitializeProgramDiverWorkflow();
                    _shell.HideMessage();
                }
            });
        }
        #endregion

        /// <summary>
        /// NLog logger for this class, separate from the _logger device object.
        /// </summary>
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();
    }
}
