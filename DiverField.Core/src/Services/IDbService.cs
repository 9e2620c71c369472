using DiverField.Core.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiverField.Core.Services
{
    public interface IDbService
    {
        /// <summary>
        /// Query that gets all [Project] objects from the database or goes to the API to get from hydroconnect digitalized
        /// </summary>
        /// <returns>
        /// IList containing all Project objects in the database or from te API
        /// </returns>
        Task<IList<Project>> GetAllProjects();
        /// <summary>
        /// Query that gets all [Location] objects from the database with projectId given, Json is not returned
        /// because it would return too much data and we are going to convert the Locations to LocationListItemViewModel
        /// that only needs a few Location properties
        /// </summary>
        /// <param name="projectId">Project's id useful to filter the locations to just a project</param>
        /// <returns>
        /// IList containing all Location objects in the Project
        /// </returns>
        Task<IList<Location>> GetAllLocationsByProjectId(int projectId);
        /// <summary>
        /// Saves a Location in the database, if the Location is not new (Location.Id > 0) we are going to override the Location
        /// </summary>
        /// <param name="location">Entity to be saved in the database, could override previous Location with the same Id</param>
        /// <param name="downloadDataDiverLink">If false we get Atm-Pressure serie and if true downloads Level serie</param>
        /// <returns>
        /// Number of rows affected
        /// </returns>
        Task<int> SaveLocation(Location location, bool downloadDataDiverLink);
        /// <summary>
        /// Saves a Location in the database after programming, if the serial number is new we create a new object DiverLink and override the old one.
        /// But if is the same we just update the SenderParseString2 
        /// </summary>
        /// <param name="location">Entity to be saved in the database, could override previous Location with the same Id</param>
        /// <returns>
        /// Number of rows affected
        /// </returns>
        Task<int> SaveLocationAfterReprogram(Location location);
        /// <summary>
        /// Gets all the locations and calculates the minimum of max(level,atm_pressure) and the maximum of max(level,atm_pressure) 
        /// </summary>
        /// <param name="locationId">Identifier of the location</param>
        /// <param name="settings">Application settings</param>
        Task<DataSeriesGraph> GetDataSeriesGraphByLocationId(int locationId, ApplicationSettings settings);
        /// <summary>
        /// Get the ApplicationSettings on the first row in the ApplicationSettings Table
        /// </summary>
        /// <returns>
        /// Single entity of ApplicationSetting
        /// </returns>
        Task<ApplicationSettings> GetApplicationSettings();

        /// <summary>
        /// Updates all the necessary Locations properties to show them correctly regardless of FieldWorkIsDone or not
        /// </summary>
        /// <param name="locations">IList of locations that have had reprogramation or downlodcompleted==true</param>
        /// <returns>
        /// Void
        /// </returns>
        Task ResetLocationProperties(IList<Location> locations);

        /// <summary>
        /// Updates Project property only sets FieldWorkIsDone to true, and will not allow updates about locations
        /// </summary>
        /// <param name="project">Project whose field work is done</param>
        /// <returns>
        /// Void
        /// </returns>
        Task SetFieldWorkIsDone(Project project);
        /// <summary>
        /// Get Location details, from the local database or from server if the work isn't finished.
        /// </summary>
        /// <param name="locationId">Identifier of the location</param>
        Task<Location> GetLocationDetails(int locationId);

        /// <summary>
        /// Check if last DataseriesData was downloaded from the DD
        /// </summary>
        /// <param name="locationId">identifier of the location</param>
        /// <returns>
        /// Boolean
        /// </returns>
        Task<bool> IsLastDataSeriesDownloaded(int locationId);
        /// <summary>
        /// This function sets some properties to the Location
        /// This function must be ran after a new Diver is programmed or after formValidation on LocationPage
        /// This 5 properties are setted: IsLoggingNow, ActionDiverCompleted, CanProgramDiverNow, ShowOpenFormButton,
        /// ShowDownloadDiverDataButton
        /// </summary>
        /// <param name="locationId">identifier of the location</param>
        /// <returns>
        /// Void
        /// </returns>
        Task UpdateDiverStatusAfterReprogram(int locationId);
        /// <summary>
        /// This methods UPDATES the DataLinks[0].ActionDiverCompleted property based on the locationId and the boolean param
        /// </summary>
        /// <param name="locationId">Identificator of the location</param>
        /// <param name="actionDiverCompleted">The value to be saved</param>
        Task UpdateActionDiverCompleted(int locationId, bool actionDiverCompleted);
        /// <summary>
        /// Updates location and DataLink table.
        /// Gets the ActionDiver status for the selected location. Only for page use
        /// </summary>
        /// <param name="locationId">Id of the selected location</param>
        /// <param name="actionDiverStatus">new status to be saved, must be in Resource.resx status file</param>
        Task UpdateActionDiverStatus(int locationId, string actionDiverStatus);
        /// <summary>
        /// Writes notes taken by the user in the Signing of an action
        /// </summary>
        /// <param name="locationId">Id of the location the user is working on</param>
        /// <param name="fieldNotes">Notes taken by the user</param>
        Task AppendToFieldNotes(int locationId, string fieldNotes);
        /// <summary>
        /// Changes the ProcessingError field for a certain TimeSeries in our server by using the standard Web API protocol
        /// </summary>
        Task UpdateProcessingError (int realTimeTimeId, string processingErrorResourceKey);
    }
}
