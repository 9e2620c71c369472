/*
 * Acts as a single facade over four repositories for application settings, data series, locations
 * and projects, each supplied through the constructor. Every method passes its arguments unchanged
 * to one repository call, awaits it and returns its result, so any filtering, validation or
 * persistence rule lives in the repositories. Exceptions from a repository surface through the
 * returned task. The methods share no state beyond the injected repositories, so they can be
 * called in any order.
 */
using DiverField.Core.Domain;
using DiverField.Core.Repositories;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiverField.Core.Services
{
    public class DbService : IDbService
    {
        /// <summary>
        /// The repositories are set once in the constructor and never replaced. The constructor
        /// does not check them for null, so a missing dependency only fails when a method that uses
        /// it is called.
        /// </summary>
        private readonly IApplicationRepository _applicationRepository;
        private readonly IDataSeriesRepository _dataSeriesRepository;
        private readonly ILocationRepository _locationRepository;
        private readonly IProjectRepository _projectRepository;

        public DbService(IApplicationRepository applicationRepository, IDataSeriesRepository dataSeriesRepository,
            ILocationRepository locationRepository, IProjectRepository projectRepository)
        {
            _applicationRepository = applicationRepository;
            _dataSeriesRepository = dataSeriesRepository;
            _locationRepository = locationRepository;
            _projectRepository = projectRepository;
        }

        public async Task<IList<Location>> GetAllLocationsByProjectId(int projectId)
        {
            return await _locationRepository.GetByProjectId(projectId);
        }

        public async Task<Location> GetLocationDetails(int locationId)
        {
            return await _locationRepository.GetDetails(locationId);
        }

        public async Task UpdateDiverStatusAfterReprogram(int locationId)
        {
            await _locationRepository.UpdateDiverStatusAfterReprogram(locationId);
        }

        public async Task UpdateActionDiverCompleted(int locationId, bool actionDiverCompleted)
        {
            await _locationRepository.UpdateActionDiverCompleted(locationId, actionDiverCompleted);
        }

        public async Task AppendToFieldNotes(int locationId, string fieldNotes)
        {
            await _locationRepository.AppendToFieldNotes(locationId, fieldNotes);
        }

        public async Task UpdateActionDiverStatus(int locationId, string actionDiverStatus)
        {
            await _locationRepository.UpdateActionDiverStatus(locationId, actionDiverStatus);
        }

        /// <summary>
        /// The first argument goes to the location repository unchanged, under the name it has
        /// here. This layer does not map it to a location id.
        /// </summary>
        public async Task UpdateProcessingError(int realTimeTimeId, string processingErrorResourceKey)
        {
            await _locationRepository.UpdateProcessingError(realTimeTimeId, processingErrorResourceKey);
        }

        public async Task<IList<Project>> GetAllProjects()
        {
            return await _projectRepository.GetAll();
        }

        public async Task<ApplicationSettings> GetApplicationSettings()
        {
            return await _applicationRepository.GetApplicationSettings();
        }

        /// <summary>
        /// Settings are not loaded here. The caller must pass them, for example the result of
        /// GetApplicationSettings, and they reach the repository untouched.
        /// </summary>
        public async Task<DataSeriesGraph> GetDataSeriesGraphByLocationId(int locationId, ApplicationSettings settings)
        {
            return await _dataSeriesRepository.GetGraphByLocationId(locationId, settings);
        }

        public async Task<bool> IsLastDataSeriesDownloaded(int locationId)
        {
            return await _dataSeriesRepository.IsLastDataSeriesDownloaded(locationId);
        }

        public async Task ResetLocationProperties(IList<Location> locations)
        {
            await _locationRepository.ResetLocationProperties(locations);
        }

        /// <summary>
        /// The int result is whatever the location repository's Save returns. The flag is forwarded
        /// without interpretation.
        /// </summary>
        public async Task<int> SaveLocation(Location location, bool downloadDataDiverLink)
        {
            return await _locationRepository.Save(location, downloadDataDiverLink);
        }

        public async Task<int> SaveLocationAfterReprogram(Location location)
        {
            return await _locationRepository.SaveAfterReprogram(location);
        }

        public async Task SetFieldWorkIsDone(Project project)
        {
            await _projectRepository.SetFieldWorkIsDone(project);
        }
    }
}
