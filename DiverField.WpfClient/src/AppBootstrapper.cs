/*
 * A Caliburn.Micro bootstrapper that fills the client's SimpleContainer and opens the shell. The
 * constructor calls Initialize, after which Caliburn calls Configure to register services,
 * repositories and view models. Caliburn's own lookups go through GetInstance, GetAllInstances and
 * BuildUp to that container. OnStartup then shows ShellViewModel as the root view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Caliburn.Micro;
using DiverField.Core.Domain;
using DiverField.Core.Repositories;
using DiverField.Core.Services;
using DiverField.WpfClient.Services;
using DiverField.WpfClient.ViewModels;

namespace DiverField.WpfClient
{
    /// <summary>
    ///     Caliburn start of the client: registers what the view models' constructors take and shows the shell.
    /// </summary>
    public class AppBootstrapper : BootstrapperBase
    {
        private readonly SimpleContainer _container = new SimpleContainer();

        public AppBootstrapper()
        {
            Initialize();
        }

        protected override void Configure()
        {
            // Each singleton is one shared instance for the whole run, so every consumer of
            // ApplicationContext or a repository sees the same object.
            _container.Singleton<IWindowManager, WindowManager>();
            _container.Singleton<IEventAggregator, EventAggregator>();
            _container.Singleton<IWaitCursorFactory, WaitCursorFactory>();
            _container.Singleton<ApplicationContext>();

            _container.Singleton<IApplicationRepository, ApplicationRepository>();
            _container.Singleton<IDataSeriesRepository, DataSeriesRepository>();
            _container.Singleton<ILocationRepository, LocationRepository>();
            _container.Singleton<IProjectRepository, ProjectRepository>();
            _container.Singleton<IDbService, DbService>();
            _container.Singleton<ISerializationService<Project>, XmlSerializationService>();
            _container.Singleton<MonSerializationService>();

            _container.Singleton<ProjectTimeProvider>();
            _container.Singleton<IDiverProgrammer, DiverProgrammer>();
            _container.Singleton<IClockUpdater, ClockUpdater>();
            _container.Singleton<IDataDownloader, DataDownloader>();
            _container.Singleton<ILocationSaver, LocationSaver>();

            _container.Singleton<ShellViewModel>();
            // IShell resolves to the same ShellViewModel singleton instead of creating a second
            // instance.
            _container.Handler<IShell>(container => container.GetInstance<ShellViewModel>());
            // Per-request view models are built fresh on every resolve, so each opened screen gets
            // its own state.
            _container.PerRequest<MainViewModel>();
            _container.PerRequest<MonitoringPointViewModel>();
            _container.PerRequest<ProgramDiverViewModel>();
        }

        protected override object GetInstance(Type service, string key)
        {
            return _container.GetInstance(service, key);
        }

        protected override IEnumerable<object> GetAllInstances(Type service)
        {
            return _container.GetAllInstances(service);
        }

        protected override void BuildUp(object instance)
        {
            _container.BuildUp(instance);
        }

        protected override void OnStartup(object sender, StartupEventArgs e)
        {
            // Resolves ShellViewModel from the container and shows it in the main window.
            DisplayRootViewFor<ShellViewModel>();
        }
    }
}
