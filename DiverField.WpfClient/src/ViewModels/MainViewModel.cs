/*
 * Drives the main screen: it lists projects, loads the selected project's locations from the
 * database, narrows them by a status filter and a name search, numbers them by sequence, and
 * exports the project to an XML file. Selecting a project starts an asynchronous location load,
 * checks the project folder and flags that project as selected. The loaded view models are also
 * stored in the shared ApplicationContext, which export reads back. Each change of filter or
 * search rebuilds FilteredLocations from Locations and re-sorts it, and Tiles wraps that list.
 * Message carries the text, style and button callbacks that the shell shows in dialogs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using DiverField.Core.Domain;
using DiverField.Core.Services;
using DiverField.WpfClient.Enums;
using DiverField.WpfClient.Services;
using NLog;
using Action = System.Action;
using Application = System.Windows.Application;
using Logger = NLog.Logger;
using LogManager = NLog.LogManager;

namespace DiverField.WpfClient.ViewModels
{
    /// <summary>
    /// Screen for choosing a project and working through its monitoring points; the filter choice
    /// is kept in Application.Current.Resources so the next initialization can restore it.
    /// </summary>
    public class MainViewModel : Screen
    {
        #region Fields

        /// <summary>
        /// Shared state read and written here: Projects, CurrentProject, Locations and Settings.
        /// </summary>
        private readonly ApplicationContext _applicationContext;
        private readonly IDbService _dbService;
        private readonly ProjectTimeProvider _projectTimeProvider;
        private readonly IWindowManager _windowManager;

        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly ISerializationService<Project> _serializationService;
        private readonly IShell _shell;
        /// <summary>
        /// Subset of _locations currently shown, after the status filter, the optional name search
        /// and sequence sorting.
        /// </summary>
        private IList<LocationViewModel> _filteredLocations;
        /// <summary>
        /// Every location of the selected project, as loaded by LoadLocations; FilteredLocations is
        /// always rebuilt from this list.
        /// </summary>
        private IList<LocationViewModel> _locations;
        private IList<Project> _projects;
        private KeyValuePair<MonitoringPointsFilter, string> _selectedFilter;
        private LocationViewModel _selectedLocation;
        private Project _selectedProject;
        private string _search;

        #endregion

        /// <summary>
        /// Only stores the dependencies; loading starts in OnInitialize, when the projects and the
        /// stored filter are applied.
        /// </summary>
        public MainViewModel(
            ApplicationContext applicationContext,
            IDbService dbService,
            IShell shell,
            ISerializationService<Project> serializationService,
            ProjectTimeProvider projectTimeProvider,
            IWindowManager windowManager)
        {
            _applicationContext = applicationContext;
            _dbService = dbService;
            _shell = shell;
            _serializationService = serializationService;
            _projectTimeProvider = projectTimeProvider;
            _windowManager = windowManager;
        }

        public IList<Project> Projects
        {
            get => _projects;
            set
            {
                Set(ref _projects, value);
                // HasProjects has no field of its own, so it is raised here whenever the list is
                // replaced.
                NotifyOfPropertyChange(() => HasProjects);
            }
        }

        public bool HasProjects
        {
            get
            {
                return Projects.Any();
            }
        }

        public bool IsDiverHubProject
        {
            get
            {
                // True when a project is selected and its DiverHubUid differs from string.Empty.
                return SelectedProject != null && SelectedProject.DiverHubUid != string.Empty;
            }
        }

        public IList<LocationViewModel> Locations
        {
            get => _locations;
            set => Set(ref _locations, value);
        }

        public LocationViewModel SelectedLocation
        {
            get => _selectedLocation;
            set => Set(ref _selectedLocation, value);
        }

        public Project SelectedProject
        {
            get => _selectedProject;
            set
            {
                // Set stores the project and raises the change before the follow-up steps below,
                // so bindings already see the new project while its locations are still loading.
                Set(ref _selectedProject, value);

                if (SelectedProject != null)
                {
                    // LoadLocationsObserved is async void, so the setter does not wait: the folder
                    // check, selection flags and CurrentProject run before the locations arrive,
                    // and load errors are shown as a message rather than thrown here.
                    LoadLocationsObserved(SelectedProject.Id); // ASYNC!!!
                    CheckProjectFolderExists(SelectedProject.ProjectFolder);
                    SetSelectedProject();
                }
                // Raised even when the value is null, so a cleared selection also updates bindings
                // to IsDiverHubProject.
                NotifyOfPropertyChange(() => IsDiverHubProject);

                // Assigned last so other screens reading ApplicationContext see the same project
                // as this one, including null.
                _applicationContext.CurrentProject = _selectedProject;
            }
        }

        /// <summary>
        /// Each access builds a new dictionary; entries are matched by key and by value text, so
        /// restoring a stored filter works across instances.
        /// </summary>
        public static IDictionary<MonitoringPointsFilter, string> FilterItems => new Dictionary<MonitoringPointsFilter, string>
        {
            [MonitoringPointsFilter.All] = Properties.Resources.All,
            [MonitoringPointsFilter.Todo] = Properties.Resources.Todo,
            [MonitoringPointsFilter.Ok] = Properties.Resources.Done_Validation_Ok,
            [MonitoringPointsFilter.Error] = Properties.Resources.Error,
            [MonitoringPointsFilter.ReplaceExistingDiver] = Properties.Resources.FilterActionReplaceExistingDiver,
            [MonitoringPointsFilter.InstallNewDiver] = Properties.Resources.FilterActionInstallNewDiver
        };

        public IList<LocationViewModel> FilteredLocations
        {
            get => _filteredLocations;
            set
            {
                Set(ref _filteredLocations, value);
                // Tiles is computed from this list, so it is notified whenever the list is
                // replaced.
                NotifyOfPropertyChange(() => Tiles);
            }
        }

        public IEnumerable<TileViewModel> Tiles
        {
            // Returns a lazy projection: each enumeration creates new TileViewModel objects, so
            // tile state is not kept between enumerations.
            get
            {
                if (FilteredLocations == null)
                {
                    return null;
                }
                return FilteredLocations
                    .Select(location => new TileViewModel(location, _applicationContext, _shell));
            }
        }

        /// <summary>
        ///     Search text in LocationViewModel that contains letters or numbers from user input
        /// </summary>
        public string Search
        {
            get => _search;
            set
            {
                // The search narrows a freshly filtered list rather than the current one;
                // otherwise deleting characters could never bring back locations removed by an
                // earlier, longer search.
                Set(ref _search, value);
                FilterLocations(SelectedFilter);
                // string.Contains is ordinal and case-sensitive, so "well" does not match
                // "Well-3".
                FilteredLocations = FilteredLocations?.Where(l => l.Name.Contains(Search)).ToList();
                SortFilteredLocationsBySequence();
            }
        }

        /// <summary>
        ///     Key and value for filtering locations from database. Key is a enum and is used for filtering.
        /// </summary>
        public KeyValuePair<MonitoringPointsFilter, string> SelectedFilter
        {
            get => _selectedFilter;
            // Setting this refilters Locations, stores the choice in application resources and
            // re-sorts, so the choice survives to the next OnInitialize.
            set
            {
                Set(ref _selectedFilter, value);
                SetFilteredLocations(SelectedFilter);
                SortFilteredLocationsBySequence();
            }
        }

        /// <summary>
        ///     Show only locations in the ListView where FieldActionDiverStatus is not LocationAddedAfterDiverReprogrammed
        /// </summary>
        /// <param name="selectedFilter">
        ///     Filters the monitoring points depending on the selected filter.
        /// </param>
        private void FilterLocations(KeyValuePair<MonitoringPointsFilter, string> selectedFilter)
        {
            Log.Info("Set filtered locations");

            if (Locations != null)
            {
                // Filter locations -> no "LocationAddedAfterDiverReprogrammed"
                var locations = Locations.Where(l => l.FieldActionDiverStatus != "LocationAddedAfterDiverReprogrammed").ToList();

                switch (selectedFilter.Key)
                {
                    case MonitoringPointsFilter.All:
                        FilteredLocations = locations;
                        break;
                    case MonitoringPointsFilter.Todo:
                        FilteredLocations = locations.Where(l => !l.IsProcessed).ToList();
                        break;
                    case MonitoringPointsFilter.Ok:
                        // && binds tighter than ||: a location is Ok when processed without error
                        // and either its diver action is completed or no action was planned;
                        // processed, no error, ActionDiver InstallNewDiver and not completed is
                        // therefore not Ok.
                        FilteredLocations = locations.Where(l => l.IsProcessed && string.IsNullOrWhiteSpace(l.ProcessingError) && (!l.ActionDiverCompleted && l.ActionDiver == ActionsEnum.None || l.ActionDiverCompleted)).ToList();
                        break;
                    case MonitoringPointsFilter.Error:
                        // Error means a processing error, or a planned diver action that is not
                        // completed while FieldActionDiverStatus is set; a planned action with a
                        // null status is not counted as Error.
                        FilteredLocations = locations.Where(l => !string.IsNullOrWhiteSpace(l.ProcessingError) || !l.ActionDiverCompleted && l.ActionDiver != ActionsEnum.None && l.FieldActionDiverStatus != null).ToList();
                        break;
                    case MonitoringPointsFilter.ReplaceExistingDiver:
                        // These two filters read ActionDiver from the wrapped Location, not from
                        // the view model, and ignore processing state.
                        FilteredLocations = locations.Where(l => l.Location.ActionDiver == ActionsEnum.ReplaceExistingDiver).ToList();
                        break;
                    case MonitoringPointsFilter.InstallNewDiver:
                        FilteredLocations = locations.Where(l => l.Location.ActionDiver == ActionsEnum.InstallNewDiver).ToList();
                        break;
                }
            }
        }

        /// <summary>
        ///     Filters the monitoring points; the selected filter is stored in the application resources to load when opening application.
        /// </summary>
        private void SetFilteredLocations(KeyValuePair<MonitoringPointsFilter, string> selectedFilter)
        {
            // Filtering happens first so the list is current even when the branch below replaces
            // SelectedFilter.
            FilterLocations(selectedFilter);

            // A null Value means the default KeyValuePair, where no filter was chosen yet; the
            // stored pair is then looked up and assigned, which re-enters this method with a
            // non-null Value and stores it again.
            if (selectedFilter.Value == null)
            {
                // The stored key is the enum value itself, so comparing its ToString with
                // x.Key.ToString compares enum names; First throws when no entry matches both name
                // and text.
                SelectedFilter = FilterItems.Where(x => x.Value.ToString() == Application.Current.Resources["SelectedFilterValue"].ToString() && x.Key.ToString() == Application.Current.Resources["SelectedFilterKey"].ToString()).First();
            }
            else
            {
                // Both parts are stored so OnInitialize and the null-value branch above can find
                // the same entry again.
                Application.Current.Resources["SelectedFilterKey"] = selectedFilter.Key;
                Application.Current.Resources["SelectedFilterValue"] = selectedFilter.Value;
            }
        }

        public void ShowHelp()
        {
            _shell.ShowHelp();
        }

        public void ShowAbout()
        {
            _windowManager.ShowDialog(new AboutViewModel());
        }

        public void Connect()
        {
            Log.Info("Connect");
            // Switches the shell to the monitoring point screen; no location is passed here.
            _shell.ActivateScreen<MonitoringPointViewModel>();
        }

        /// <summary>
        ///     Load locations from the database and show selected locations in the ListView
        /// </summary>
        /// <param name="projectId">
        ///     Database id of the project whose locations are loaded (dbService.GetAllLocationsByProjectId)
        /// </param>
        public async Task LoadLocations(int projectId)
        {
            Log.Info($"Loading locations for project with database ID {projectId}");

            // The Wait handle shows a busy state over this view until the using block ends,
            // including when the database call throws.
            using (_shell.Wait(GetView() as System.Windows.Controls.Control))
            {
                var locations = await _dbService.GetAllLocationsByProjectId(projectId);
                // Each Location is wrapped in a LocationViewModel that shares the application
                // context and project time provider.
                Locations = locations.Select(l => LocationViewModel.FromLocation(l, _applicationContext, _projectTimeProvider)).ToList();
                // A copy of the list is put in the shared context; ExportData builds the exported
                // locations from this array, not from Locations.
                _applicationContext.Locations = Locations.ToArray();
                // Refilters with the current filter; if no filter has been chosen yet, its Value
                // is null and the stored one is restored.
                SetFilteredLocations(SelectedFilter);
                SortFilteredLocationsBySequence();
            }
        }

        /// <summary>
        /// Wraps LoadLocations for callers that cannot await, such as the SelectedProject setter,
        /// so a failed load is logged and shown instead of being lost in an async void method.
        /// </summary>
        private async void LoadLocationsObserved(int projectId)
        {
            try
            {
                await LoadLocations(projectId);
            }
            catch (Exception e)
            {
                Log.Error(e, "Loading locations failed");

                _shell.ShowMessage(new Message
                {
                    Title = DiverField.WpfClient.Properties.Resources.Error,
                    Style = MessageStyle.Error,
                    Text = e.Message
                });
            }
        }

        public void FinishAndExportAllData()
        {
            Log.Info("Finish and export all data");

            // Only asks for confirmation: ExportData runs when the shell calls OkActionAsync after
            // the user presses Export.
            var message = new Message
            {
                OkActionAsync = ExportData,
                OkText = DiverField.WpfClient.Properties.Resources.Export,
                CancelText = DiverField.WpfClient.Properties.Resources.Cancel,
                ShowCancel = true,
                Title = DiverField.WpfClient.Properties.Resources.FinishAndExportAllData,
                Text = DiverField.WpfClient.Properties.Resources.FinishAndExportMessage
            };

            _shell.ShowMessage(message);
        }

        protected override void OnInitialize()
        {
            // Projects come from ApplicationContext, so this screen and others share the same
            // Project instances and IsSelectedProject flags.
            Projects = _applicationContext.Projects;

            // Restores the project flagged as selected; SingleOrDefault gives null when none is
            // flagged and throws when several are.
            SelectedProject = Projects.SingleOrDefault(p => p.IsSelectedProject);

            // Without stored resources the first FilterItems entry is used; otherwise the stored
            // key and text pick the matching entry, and assigning it triggers filtering and
            // sorting.
            SelectedFilter = Application.Current.Resources["SelectedFilterKey"] == null && Application.Current.Resources["SelectedFilterValue"] == null ? FilterItems.First() : FilterItems.Where(x => x.Value.ToString() == Application.Current.Resources["SelectedFilterValue"].ToString() && x.Key.ToString() == Application.Current.Resources["SelectedFilterKey"].ToString()).First();
        }

        /// <summary>
        /// Check if the project folder exists
        /// </summary>
        /// <param name="projectFolder"></param>
        private void CheckProjectFolderExists(string projectFolder)
        {
            // Check if directory does exist
            if (!Directory.Exists(SelectedProject.ProjectFolder))
            {
                // Only logged and reported; the folder is not created here, ExportData creates it
                // when needed.
                Log.Info(string.Format(DiverField.WpfClient.Properties.Resources.ERROR_ProjectFolderDoesNotExist_Text, projectFolder));

                _shell.ShowMessage(new Message
                {
                    Title = DiverField.WpfClient.Properties.Resources.ERROR_ProjectFolderDoesNotExist_Title,
                    Style = MessageStyle.Error,
                    Text = string.Format(DiverField.WpfClient.Properties.Resources.ERROR_ProjectFolderDoesNotExist_Text, projectFolder)
                });
            }
        }

        /// <summary>
        /// Save exported project data to Project folder
        /// </summary>
        private async Task ExportData()
        {
            // Declared outside the try so the access-denied message can name the folder; it is
            // still empty if the failure happens before the folder is read.
            string exportsDir = string.Empty;

            using (_shell.Wait(GetView() as System.Windows.Controls.Control))
            {
                Log.Info("Exporting the data");

                try
                {
                    // Starts from the in-memory view models, so edits made in this session are the
                    // base of the export.
                    SelectedProject.Locations = _applicationContext.Locations.Select(l => l.ToLocation()).ToList();

                    // Each location is replaced one after another with the fuller record from the
                    // database; the Id taken from the view model selects the record.
                    for (var i = 0; i < SelectedProject.Locations.Count; i++)
                    {
                        // fill all locations with the references
                        SelectedProject.Locations[i] = await _dbService.GetLocationDetails(SelectedProject.Locations[i].Id);
                    }

                    // Project folder for export
                    exportsDir = SelectedProject.ProjectFolder;

                    // Create Directory if project folder doesn't exist
                    if (!Directory.Exists(exportsDir))
                    {
                        // CreateDirectory also creates missing parent folders.
                        Directory.CreateDirectory(exportsDir);
                    }

                    // Every character that is invalid in a file name is escaped into one regex
                    // character class, so any of them matches.
                    string regexSearch = new string(Path.GetInvalidFileNameChars());
                    var projectNameRegex = new Regex($"[{Regex.Escape(regexSearch)}]");
                    // Each invalid character becomes "-", so a project named "North:Field" gives
                    // "North-Field".
                    var exportFileName = projectNameRegex.Replace(SelectedProject.Name, "-");
                    // The local timestamp in yyyyMMdd-HHmmss form comes first, so exports sort by
                    // time and an export in a later second does not overwrite an earlier file.
                    exportFileName = Path.Combine(exportsDir, $"{DateTime.Now:yyyyMMdd-HHmmss}-{exportFileName}.xml");

                    // Export project as xml
                    await _serializationService.Serialize(SelectedProject, exportFileName, _applicationContext.Settings);

                    // Trace FieldWork's done (Date & Time) in the dataBase
                    await _dbService.SetFieldWorkIsDone(SelectedProject);

                    // Reset all locations in the database to their original properties
                    await _dbService.ResetLocationProperties(SelectedProject.Locations);

                    // Here OK opens the folder and Cancel, labelled OK, only dismisses the
                    // message.
                    var message = new Message
                    {
                        // show project folder
                        OkAction = ShowProjectDir,
                        CancelText = DiverField.WpfClient.Properties.Resources.OK,
                        OkText = DiverField.WpfClient.Properties.Resources.ViewFiles,
                        Title = DiverField.WpfClient.Properties.Resources.FinishAndExportAllData,
                        Text = DiverField.WpfClient.Properties.Resources.FinishAndExportSuccess + Environment.NewLine + exportFileName,
                        Style = MessageStyle.Success,
                        ShowCancel = true
                    };

                    _shell.ShowMessage(message);
                    // Reloads so the view shows the locations as they are after the reset.
                    await LoadLocations(SelectedProject.Id); // reload the updated locations
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Error(ex, DiverField.WpfClient.Properties.Resources.ERROR_AccessDenied_Title);

                    _shell.ShowMessage(new Message
                    {
                        Title = DiverField.WpfClient.Properties.Resources.ERROR_AccessDenied_Title,
                        Style = MessageStyle.Error,
                        Text = string.Format(DiverField.WpfClient.Properties.Resources.ERROR_AccessDenied_Text, exportsDir)
                    });
                }
                catch (Exception e)
                {
                    Log.Error(e, DiverField.WpfClient.Properties.Resources.DatabaseSaveLocationErrorText);

                    _shell.ShowMessage(new Message
                    {
                        Title = DiverField.WpfClient.Properties.Resources.DatabaseSaveErrorTitle,
                        Style = MessageStyle.Error,
                        Text = DiverField.WpfClient.Properties.Resources.DatabaseSaveLocationErrorText
                    });
                }
            }
        }

        /// <summary>
        /// Show project folder in file explorer
        /// </summary>
        private void ShowProjectDir()
        {
            // Hands the folder path to Process.Start before the message is hidden.
            Process.Start(SelectedProject.ProjectFolder);

            // hide message
            _shell.HideMessage();
        }

        /// <summary>
        ///     Sorting the FilteredLocations to Field SequenceNumber
        ///     Get the Last SequenceNumber
        ///     Prefix locations without a sequence number with the next number (last SequenceNumber + 1)
        /// </summary>
        private void SortFilteredLocationsBySequence()
        {
            // OrderBy on the nullable SequenceNumber places null values first and int.MaxValue
            // entries last.
            FilteredLocations = FilteredLocations?.OrderBy(f => f.SequenceNumber).ToList();

            if (FilteredLocations != null)
            {
                // Holds the highest real sequence number seen so far, so unnumbered entries
                // continue after it.
                int sequenceCount = 0;

                foreach (var item in FilteredLocations)
                {
                    // Null and int.MaxValue do not move the counter; only real numbers do.
                    if (item.SequenceNumber != null && item.SequenceNumber != int.MaxValue)
                    {
                        sequenceCount = (int)item.SequenceNumber;
                    }

                    if (item.SequenceNumber == int.MaxValue)
                    {
                        // Entries with int.MaxValue get the next free number and an en space: with
                        // sequences 1, 2, 5 and two int.MaxValue entries, they show as "[6]" and
                        // "[7]". Entries with a null sequence keep their NameWithSequence
                        // unchanged.
                        item.NameWithSequence = "[" + ++sequenceCount + "]" + "\u2002" + item.Name;
                    }
                }
            }
        }

        /// <summary>
        ///     Set all Projects in List<Project> Projects to "not Selected"
        ///     and set the Project with the same Id as the SelectedProject to "Selected"
        /// </summary>
        private void SetSelectedProject()
        {
            // Exactly the project whose Id matches gets the flag; all others are cleared, so the
            // next OnInitialize finds a single selected project.
            foreach (var item in Projects)
            {
                item.IsSelectedProject = SelectedProject.Id.Equals(item.Id);
            }
        }
    }

    /// <summary>
    /// Observable dialog content that the shell shows; the button texts, style and callbacks decide
    /// what the user can do, and OK defaults to the resource OK text.
    /// </summary>
    public class Message : PropertyChangedBase
    {
        private Action _cancelAction;
        private Action _okAction;
        private Func<Task> _okActionAsync;
        private bool _showCancel;
        private MessageStyle _style;
        private string _text;
        private string _title;
        private string _cancelText;

        public Action CancelAction
        {
            get => _cancelAction;
            set => Set(ref _cancelAction, value);
        }

        public Action OkAction
        {
            get => _okAction;
            set => Set(ref _okAction, value);
        }

        public Func<Task> OkActionAsync
        {
            get => _okActionAsync;
            set => Set(ref _okActionAsync, value);
        }

        public string OkText
        {
            get => _okText;
            set => Set(ref _okText, value);
        }

        public string CancelText
        {
            get => _cancelText;
            set => Set(ref _cancelText, value);
        }

        /// <summary>
        /// Initialized inline so a message that sets no OkText still shows the localized OK label.
        /// </summary>
        private string _okText = DiverField.WpfClient.Properties.Resources.OK;

        public bool ShowCancel
        {
            get => _showCancel;
            set => Set(ref _showCancel, value);
        }

        public MessageStyle Style
        {
            get => _style;
            set => Set(ref _style, value);
        }

        public string Text
        {
            get => _text;
            set => Set(ref _text, value);
        }

        public string Title
        {
            get => _title;
            set => Set(ref _title, value);
        }

        /// <summary>
        /// Calls CancelAction as set; a message whose cancel button is used must have this delegate
        /// assigned.
        /// </summary>
        public void Cancel()
        {
            CancelAction();
        }

        /// <summary>
        /// Calls OkAction directly, so the synchronous OK button needs OkAction set; messages that
        /// set only OkActionAsync are meant to use OkAsync.
        /// </summary>
        public void Ok()
        {
            OkAction();
        }

        /// <summary>
        /// Awaits the asynchronous OK callback, such as ExportData, so the caller continues only
        /// after it has finished.
        /// </summary>
        public async Task OkAsync()
        {
            await OkActionAsync();
        }
    }
}
