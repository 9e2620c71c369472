/*
 * Shell view model that hosts one active screen at a time and shows a single modal-style Message
 * with OK and Cancel actions. On initialization it loads projects and settings into the shared
 * ApplicationContext. It then opens MainViewModel and shuts the application down after an error
 * message when the database is too old or missing. It also shows a wait cursor during async OK
 * actions and opens the help file for the current language.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using DiverField.Core.Services;
using DiverField.WpfClient.Enums;
using NLog;
using LogManager = NLog.LogManager;
using DiverField.WpfClient.Properties;

namespace DiverField.WpfClient.ViewModels
{
    public sealed class ShellViewModel : Conductor<IScreen>.Collection.OneActive, IShell
    {
        private static readonly Logger Log = LogManager.GetCurrentClassLogger();
        private readonly ApplicationContext _applicationContext;
        private readonly IDbService _dbService;
        private readonly IWaitCursorFactory _waitCursorFactory;
        private Message _activeMessage;
        private bool _isOkEnabled = true;
        private bool _isCancelEnabled = true;

        /// <summary>
        /// The window title is taken from the resource string for the application name.
        /// </summary>
        public ShellViewModel(ApplicationContext applicationContext, IDbService dbService,
            IWaitCursorFactory waitCursorFactory)
        {
            _applicationContext = applicationContext;
            _dbService = dbService;
            _waitCursorFactory = waitCursorFactory;

            DisplayName = Resources.ApplicationName;
        }

        public bool IsOkEnabled
        {
            get => _isOkEnabled;
            set => Set(ref _isOkEnabled, value);
        }

        public bool IsCancelEnabled
        {
            get => _isCancelEnabled;
            set => Set(ref _isCancelEnabled, value);
        }

        /// <summary>
        /// The setter also raises a change notification for HasMessage, which is computed from
        /// ActiveMessage and would otherwise not update in the view.
        /// </summary>
        public Message ActiveMessage
        {
            get => _activeMessage;
            set
            {
                Set(ref _activeMessage, value);
                NotifyOfPropertyChange(() => HasMessage);
            }
        }

        public bool HasMessage => ActiveMessage != null;

        /// <summary>
        /// The screen is resolved from the IoC container, and configure runs before activation, so
        /// values set there are in place when the screen activates.
        /// </summary>
        public void ActivateScreen<T>(Action<T> configure) where T : IScreen
        {
            var screen = IoC.Get<T>();
            configure(screen);
            ActivateItem(screen);
        }

        public void ActivateScreen<T>() where T : IScreen
        {
            var screen = IoC.Get<T>();
            ActivateItem(screen);
        }

        public void HideMessage()
        {
            ActiveMessage = null;
        }

        /// <summary>
        /// Any OK or Cancel action left unset defaults to HideMessage, so both buttons always close
        /// the message.
        /// </summary>
        public void ShowMessage(Message message)
        {
            if (message.CancelAction == null)
            {
                message.CancelAction = HideMessage;
            }

            if (message.OkAction == null)
            {
                message.OkAction = HideMessage;
            }

            ActiveMessage = message;
        }

        public IDisposable Wait(System.Windows.Controls.Control control, bool disableControl)
        {
            return _waitCursorFactory.Create(control, disableControl);
        }

        public void CancelMessage()
        {
            ActiveMessage?.Cancel();
        }

        /// <summary>
        /// Closing is always allowed, including while a message is shown.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            callback(true);
        }

        /// <summary>
        /// An async OK action runs under a wait cursor with both buttons disabled, and they are
        /// re-enabled in finally. Exceptions are logged and then rethrown. A message without an
        /// async action runs its synchronous Ok.
        /// </summary>
        public async Task OkMessage()
        {
            if (ActiveMessage.OkActionAsync != null)
            {
                using (Wait((System.Windows.Controls.Control) GetView(), false))
                {
                    IsOkEnabled = false;
                    IsCancelEnabled = false;

                    try
                    {
                        await ActiveMessage.OkAsync();
                    }
                    catch (Exception exc)
                    {
                        Log.Error(exc, exc.Message);
                        throw;
                    }
                    finally
                    {
                        IsOkEnabled = true;
                        IsCancelEnabled = true;
                    }
                }
            }
            else
            {
                ActiveMessage?.Ok();
            }
        }

        /// <summary>
        /// Only F1 opens help, and only when either the English or the Dutch help file exists in
        /// the working directory.
        /// </summary>
        public void ShowHelp(KeyEventArgs args)
        {
            if (args.Key.Equals(Key.F1))
            {
                if (File.Exists(@"Diver-Field Help-EN.chm") || File.Exists(@"Diver-Field Help-NL.chm"))
                {
                    ShowHelp();
                }
            }
        }

        /// <summary>
        /// Language "nl" opens the Dutch file. Any other language, or missing settings, opens the
        /// English file. This overload does not check that the file exists.
        /// </summary>
        public void ShowHelp()
        {
            if (_applicationContext?.Settings != null && !string.IsNullOrEmpty(_applicationContext.Settings.Language))
            {
                switch (_applicationContext.Settings.Language)
                {
                    case "en":
                        Process.Start($@"Diver-Field Help-EN.chm");
                        break;
                    case "nl":
                        Process.Start($@"Diver-Field Help-NL.chm");
                        break;
                    default:
                        Process.Start($@"Diver-Field Help-EN.chm");
                        break;
                }
            }
            else
            {
                Process.Start($@"Diver-Field Help-EN.chm");
            }
        }
        
        /// <summary>
        /// The order matters. InitializeContext must fill ApplicationContext.Settings before the
        /// version check reads DatabaseVersion. Only NullReferenceException is caught, and it is
        /// shown as the missing-database error. Both error messages shut the application down when
        /// OK is pressed.
        /// </summary>
        protected override async void OnInitialize()
        {
            base.OnInitialize();

            try
            {
                await InitializeContext();
                ActivateScreen<MainViewModel>();

                var isVersionInvalid = CheckCurrentDbVersionIsInvalid("7.10");

                if (isVersionInvalid)
                {
                    ShowMessage(new Message
                    {
                        Title = Resources.ERROR_DatabaseTooOld_Title,
                        Text = Resources.ERROR_DatabaseTooOld_Text,
                        Style = MessageStyle.Error,
                        ShowCancel = false,
                        OkAction = () =>
                        {
                            HideMessage();
                            Application.Current.Shutdown();
                        }
                    });
                }
            }
            catch (NullReferenceException exc)
            {
                Log.Error(exc, Resources.ERROR_DatabaseDoesntExist_Title);

                ShowMessage(new Message
                {
                    Title = Resources.ERROR_DatabaseDoesntExist_Title,
                    Text = Resources.ERROR_DatabaseDoesntExist_Text,
                    Style = MessageStyle.Error,
                    ShowCancel = false,
                    OkAction = () =>
                    {
                        HideMessage();
                        Application.Current.Shutdown();
                    }
                });
            }
        }

        /// <summary>
        /// Versions compare component by component as numbers. "7.9" parses as 7.9 and is lower
        /// than 7.10, so it is reported as invalid.
        /// </summary>
        private bool CheckCurrentDbVersionIsInvalid(string minDbVersion)
        {
            var currentDbVersion = new Version(_applicationContext.Settings.DatabaseVersion);
            var minimumDbVersion = new Version(minDbVersion);

            return currentDbVersion.CompareTo(minimumDbVersion) < 0;
        }

        /// <summary>
        /// The resource culture is switched to the stored language before any localized text is
        /// shown. Each project's Time is computed from its ProjectTimeType before the array is
        /// stored in the context.
        /// </summary>
        private async Task InitializeContext()
        {
            var projects = await _dbService.GetAllProjects();
            var appSettings = await _dbService.GetApplicationSettings();

            Resources.Culture = new System.Globalization.CultureInfo(appSettings.Language);

            foreach (var project in projects)
            {
                project.Time = DiverOffice.BL.ProjectController.GetProjectTime((DiverOffice.BL.ProjectTimeType) project.ProjectTimeType);
            }

            _applicationContext.Projects = projects.ToArray();
            _applicationContext.Settings = appSettings;
        }
    }
}
