/*
 * Keeps an in-memory cache of one project's measurement locations, loaded from the database
 * through IDataDB, and routes reads and changes of locations through that cache. The outer
 * singleton LocationController mostly delegates to the private LocationCollection, which keeps
 * each Location in two dictionaries, by ID and by case-insensitive name, both pointing at the same
 * objects. Write methods call the database and then patch the cached objects, so the two stay in
 * step. Lookups by ID or name and AllLocationsInCurrentProject return new Location objects, while
 * GetBaroLocations and enumeration hand out the cached ones. Barometric compensation rows are
 * turned into BaroCompensationParameters with altitude converted to the current length unit, and
 * per-location logger settings are created or updated depending on timestamps and status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
	/// <summary>
	/// This class stores and controls measurement locations.
	/// </summary>
	public class LocationController
	{

		/// <summary>
		/// An static instance of the LocationController this singleton class
		/// </summary>
		static private LocationController m_locationController;

		////////////////////////////////////////////////////////////////////////////
		//private attributes:
		////////////////////////////////////////////////////////////////////////////

		/// <summary>
		/// A collection of all locations in DB.
		/// </summary>
		private LocationCollection m_locationCollection;

		/// <summary>
		/// reference to applicationunitcontroller
		/// </summary>
		private readonly ApplicationUnitController m_applicationUnitController;

        /// <summary>
        /// Use to concatenate with the Location Names using 2 byte characters, Excel values are being returned as 
        /// 13 unknown character when concatenated with Double byte ID (Japanese, Chinese)
        /// </summary>
        public const string FLAGFORSUPPORTING2BYTECHARACTERS = "þþþþþþþþþþþþþþþþþþþþ" ;

        #region dispose code

        /// <summary>
        /// Disposes the collection, which also disposes its database handle, and clears the static
        /// instance so the next GetInstance builds a new controller and reloads locations from the
        /// database.
        /// </summary>
        public void Dispose()
		{
			if (m_locationCollection != null)
			{
				m_locationCollection.Dispose();
				m_locationCollection = null;
			}
			// Clearing the static reference here means that calling Dispose directly has the same
			// effect on the singleton as DisposeInstanceIfExists.
			m_locationController = null;
		}

		/// <summary>
		/// Does nothing when no instance has been created yet; otherwise it runs Dispose on the
		/// current instance and drops the reference.
		/// </summary>
		public static void DisposeInstanceIfExists()
		{
			if (m_locationController != null)
			{
				m_locationController.Dispose();
				m_locationController = null;
			}
		}

        #endregion

        /// <summary>
        /// protected constructor
        /// </summary>
        protected LocationController()
		{
			// Building the collection loads the location list for the project that is current at
			// this moment, so a controller created before a project switch keeps the old project's
			// locations until LoadLocationList is called.
			m_locationCollection = new LocationCollection( ProjectController.Instance.GetCurrentProjectID() );
			m_applicationUnitController = ApplicationUnitController.GetInstance();
		}

		/// <summary>
		/// Drops the singleton reference without disposing the collection or its database handle,
		/// unlike DisposeInstanceIfExists; the next GetInstance builds and loads a fresh instance.
		/// </summary>
		public static void SetLocationControllerToNull()
		{
			m_locationController = null;
		}

		/// <summary>
		/// Lazily creates the single instance on first call, which triggers a database load of the
		/// current project's locations, and returns the same object on later calls.
		/// </summary>
		public static LocationController GetInstance()
		{
			if( m_locationController == null )
			{
				m_locationController = new LocationController();
			}
			return m_locationController;
		}

		/// <summary>
		/// Get the collection of location names.
		/// </summary>
		/// <returns>collection of location names</returns>
		public List<string> GetListOfLocationNames()
		{
			return m_locationCollection.GetListOfLocationNames();
		}

        /// <summary>
        /// Returns all cached names with the given name first, for a combo box whose first entry is
        /// the selected location. Example: names A, b, C and locationName "B" finds "b"
        /// case-insensitively, removes it and inserts "B", giving B, A, C in the order the name
        /// dictionary enumerates the rest.
        /// </summary>
        public List<string> GetLocationNamesForDiverFormComboBox(string locationName)
        {
            List<string> locationNames = GetListOfLocationNames();
            string found = String.Empty;
            // The match ignores case, so the inserted entry keeps the caller's casing rather than
            // the stored one; when nothing matches, no stored name is removed and the list grows
            // by one.
            foreach (string locName in locationNames)
            {
                if (locName.ToLower() == locationName.ToLower())
                {
                    found = locName;
                    break;
                }
            }
            //locationName take it out of the list so that the first line that goes inside the combobox it is the one of the location that was selected
            locationNames.Remove(found);
            // Insert at index 0 and Add place the name in the same position when the list is
            // empty; either way the requested name ends up first.
            if (locationNames.Count > 0)
            {
                locationNames.Insert(0, locationName);
            }
            else
            {
                locationNames.Add(locationName);
            }
            
            return locationNames;
        }

		/// <summary>
		/// Loads a current Location list for selected project
		/// </summary>
		/// <param name="projectID">Project ID</param>
		public void LoadLocationList( int projectID )
		{
			m_locationCollection.LoadLocationList( projectID );
		}

		/// <summary>
		/// Returns a Location for given locationID from the current location collection
		/// </summary>
		/// <param name="locationID">The locations ID</param>
		/// <returns>Location</returns>
		public Location GetLocation( int locationID )
		{
			return m_locationCollection.GetLocation( locationID );
		}

		/// <summary>
		/// Returns a Baro Location collection.
		/// </summary>
		/// <returns>Baro locations by location ID</returns>
		public Dictionary<int, Location> GetBaroLocations()
		{
			return m_locationCollection.GetBaroLocation();
		}

		/// <summary>
		/// Returns existing location with paramer name.
		/// </summary>
		/// <param name="locationName">The Locations name</param>
		/// <returns>Location or null</returns>
		public Location GetExistingLocation( string locationName )
		{
				return m_locationCollection.GetExistingLocation( locationName );
		}

        /// <summary>
        /// Returns a copy only when the name exists in the cache and its ProjectID equals
        /// projectId; otherwise null.
        /// </summary>
        public Location GetExistingLocationByNameAndProjectId(string locationName, int projectId)
        {
            return m_locationCollection.GetExistingLocationByNameAndProjectId(locationName, projectId);
        }

		/// <summary>
		/// Returns true if Location with id exists, and false if not
		/// </summary>
		/// <param name="id">location id</param>
		/// <returns>true or false</returns>
		public bool DoesLocationExist(int id)
		{
			return m_locationCollection.DoesLocationExist( id );
		}

		/// <summary>
		/// Returns true if Location with name exists, and false if not
		/// </summary>
		/// <param name="locationName">The Locations name</param>
		/// <returns>true or false</returns>
		public bool DoesLocationNameExist( string locationName )
		{
			return m_locationCollection.DoesLocationNameExist( locationName );
		}

		/// <summary>
		/// Renames the cached location whose name matches ignoring case to the exact casing given,
		/// and writes the new casing to the database; returns true only when the casing actually
		/// changed.
		/// </summary>
		public bool UpdateLocationNameFontCase(string caseSensitiveLocationName)
		{
			return m_locationCollection.UpdateLocationNameFontCase(caseSensitiveLocationName);
		}

        /// <summary>
        /// Check if Location with that name is a valid name
        /// </summary>
        /// <param name="strLocation">The Location's name</param>
        /// <returns> tuple [bool, string] 
        /// when true name is valid
        /// when false name is not valid with a string on why it invalid</returns>
        public static (bool, string) IsValidLocationName(string strLocation)
        {

            // The emptiness check uses the untrimmed string, while the length check below uses the
            // trimmed length, so leading and trailing spaces do not count against
            // Location.MaxLocationLength.
            if (strLocation == null || strLocation == "")
            {
                return (false, AppStrings.appMsgLocationCannotBeEmpty);
            }

            // Check location for max length
            if (strLocation.Trim().Length > Location.MaxLocationLength)
            {
                // The message text is taken from AppStrings; the limit itself comes from
                // Location.MaxLocationLength.
                return (false, AppStrings.appMsgLocationMustBe20CharsOrLess);

            }

            // Check for illegal characters
            List<char> lstInvalidFilenameChar = new List<char>(new char[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|', '\u00FF' });
            // The platform's invalid file name characters are added to the fixed list, so the list
            // can hold duplicates; that only repeats a check and does not change the result.
            lstInvalidFilenameChar.AddRange(System.IO.Path.GetInvalidFileNameChars());
            foreach (char badChar in lstInvalidFilenameChar)
            {
                // Characters are tested in list order, so the reported character is the first one
                // in the list that occurs in the name, not necessarily the first bad character in
                // the name.
                if (strLocation.IndexOf(badChar) != -1)
                {
                    // Control characters are shown as hex, for example a tab becomes "0x9", while
                    // printable ones are shown quoted, such as '*'. Convert.ToByte cannot overflow
                    // here because every char that char.IsControl accepts is below 0x100.
                    string badCharacter = string.Format(AppStrings.appMsgLocationInvalidCharacter, System.Char.IsControl(badChar) ? String.Format("0x{0:X}", System.Convert.ToByte(badChar)) : String.Format("'{0}'", badChar));
                    return (false, badCharacter);
                }
            }
            // A valid name returns an empty message string alongside true.
            return (true, "");
        }

		/// <summary>
		/// Adds a new location object to DB
		/// </summary>
		/// <param name="location">The location to add</param>
		/// <returns>location</returns>
		public Location AddNewLocation( Location location)
		{
			// The collection sets ProjectID to the loaded project, inserts the row, copies project
			// default baro settings for regular locations and caches a copy with the new ID.
			m_locationCollection.AddNewLocation( location );
			// The new location is read back by name from the cache, so the caller receives a fresh
			// copy carrying the database-assigned ID and any default baro location the collection
			// applied.
			return m_locationCollection.GetExistingLocation(location.Name);
		}

		/// <summary>
		/// Modify an existing Location using the new Location object
		/// </summary>
		/// <param name="location">The Location object with the modified data</param>
        public void ModifyLocation(Location location)
		{
			m_locationCollection.ModifyLocation( location );
        }

        /// <summary>
        /// Modifies a DiverFieldSettingsLocation object to DB, for DiverFieldSettingsLocationTab
        /// </summary>
        /// <param name="location">The location with the DiverField settings</param>
        public void ModifyDiverFieldSettingsLocation(Location location)
        {
            m_locationCollection.ModifyDiverFieldSettingsLocation( location );
        }

        /// <summary>
        /// Writes the action value to the database and then to the cached location; if the database
        /// call throws, the cache keeps the old value.
        /// </summary>
        public void ModifyDiverFieldAction(String diverAction, int locationId)
        {
            m_locationCollection.ModifyDiverFieldAction(diverAction, locationId);
        }

        /// <summary>
        /// Fills the caller's DataTable from the database; the rows are used by
        /// UpdateDiverFieldSequenceNumber, which reads the columns field_sequence_number and
        /// location_id.
        /// </summary>
        public void GetListOfLocationSequenceNumbers(int projectID, DataTable locationsSequenceNumbers)
        {
            m_locationCollection.GetListOfLocationSequenceNumbers(  projectID, locationsSequenceNumbers );
        }

        /// <summary>
        /// Each row is written to the database and then copied onto the cached location, so a table
        /// from GetListOfLocationSequenceNumbers can be edited and passed back here.
        /// </summary>
        public void UpdateDiverFieldSequenceNumber(DataTable locationsSequenceNumbers)
        {
            foreach (DataRow dr in locationsSequenceNumbers.Rows)
            {
               // A DBNull sequence number becomes null, which is passed on as is to clear the
               // stored number.
               int? diverna = null;
                if(dr["field_sequence_number"] != DBNull.Value)
                 diverna = Convert.ToInt32(dr["field_sequence_number"]);
                var locationId = Convert.ToInt32(dr["location_id"]);
                m_locationCollection.UpdateDiverFieldSequenceNumber( diverna, locationId);

                // Enumerating the collection yields the cached Location objects themselves, so
                // setting DiverFieldSequenceNumber here changes the cache directly, unlike the
                // copies from AllLocationsInCurrentProject.
                foreach (var location in this.m_locationCollection)
                {
                    if (location.ID == locationId)
                    {
                        location.DiverFieldSequenceNumber = diverna;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The argument must not be null, since Substring and Length are called on it.
        /// </summary>
        public void ModifyDiverFieldInstructions(String diverFieldInstructions, int locationId)
        {
            //For DiverField, limit the Instructions to be no longer than 4000 characters, else DB exception durings updates
            diverFieldInstructions = diverFieldInstructions.Substring(0, Math.Min(diverFieldInstructions.Length, 4000));
            // Example: a 5000-character text is cut to its first 4000 characters before it is
            // stored; shorter text passes unchanged.
            m_locationCollection.ModifyDiverFieldInstructions(diverFieldInstructions, locationId);
        }

		/// <summary>
		/// Modifes an existing location to type Baro ( IsBaro = true ).
		/// </summary>
		/// <param name="location">The location to be modified</param>
		public void ModifyLocationFromRegularToBaro( Location location )
		{
            m_locationCollection.ModifyLocationFromRegularToBaro( location );
		}

		/// <summary>
		/// Modifes an existing Baro location to a regular location.
		/// </summary>
		/// <param name="location">The location to be modified</param>
		public void ModifyLocationFromBaroToRegular( Location location )
		{
            m_locationCollection.ModifyLocationFromBaroToRegular( location );
		}

		/// <summary>
		/// Delete an existing Location
		/// </summary>
		/// <param name="locationID">The location id</param>
		/// <returns>bool</returns>
		public bool DeleteLocation( int locationID )
		{
			return m_locationCollection.DeleteLocation( locationID );
		}

		/// <summary>
		/// Validate parameters to be sent into the database as Location parameters 
		/// </summary>
		/// <param name="textTopOfCasing">Invalid values for TopOfCasing are primary null or non parsable doubles.</param>
		/// <param name="textCableLength">Invalid values for CableLength are primary non parsable doubles.</param>
		/// <returns>
		/// <b>false</b> -The set of parameters given are not valid (for database input).
		/// <b>true</b> -The set of parameters given are valid (for database input).
		/// </returns>
		public bool ValidateLocationData( bool isBaro, string textTopOfCasing, string textCableLength )
		{
			//Barologgers does not share a cable.
			if( isBaro )
			{
				// Barometric locations skip both checks, so any strings, including unparsable
				// ones, are accepted for them.
				return true;
			}

			// Blank or whitespace-only text means no value and is valid; anything else must parse
			// as a double with the current culture, so "1.5" may fail where the decimal separator
			// is a comma. Null strings throw on Trim.
			double tempValue;
			if( !(textCableLength.Trim().Equals( String.Empty ))
				&& !double.TryParse( textCableLength, out tempValue ) )
			{
				return false;
			}
			if( !(textTopOfCasing.Trim().Equals( String.Empty ) )
				&& !double.TryParse( textTopOfCasing, out tempValue ) )
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Same rule as ValidateLocationData for a single field: blank is valid, otherwise the text
        /// must parse as a double.
        /// </summary>
        public bool ValidateDiverFieldData(string textDifferenceManualDiver)
        {
            double tempValue;

            if (!(textDifferenceManualDiver.Trim().Equals(String.Empty))
                && !double.TryParse(textDifferenceManualDiver, out tempValue))
            {
                return false;
            }
            return true;
        }

		/// <summary>
		/// A an array of all locations associated with this project.
		/// </summary>
		public Location[] AllLocationsInCurrentProject
		{
			get
			{
				// Each call builds a new array of new Location objects made from the cached
				// entries, so callers can change the returned objects without touching the cache.
				Location[] returnArray = new Location[m_locationCollection.Count];
				int i = 0;
				foreach( Location location in m_locationCollection )
				{
					returnArray[i++] = new Location( location );
				}
				return returnArray;
			}
		}

		/// <summary>
		/// Delegates the create-or-update decision to the collection, which compares
		/// dataSeriesEndTimeOrLastConnectionTime and the status with the stored row.
		/// </summary>
		public LocationLoggerSettings UpdateLocationLoggerSettings(LocationLoggerSettings loggerSettings, DateTime dataSeriesEndTimeOrLastConnectionTime)
		{
			return m_locationCollection.UpdateLocationLoggerSettingsIfNotExistCreateIt(loggerSettings, dataSeriesEndTimeOrLastConnectionTime);
		}

		/// <summary>
		/// Reads the settings from the database each call rather than from the cache; without a
		/// stored row a default LocationLoggerSettings is returned.
		/// </summary>
		public LocationLoggerSettings GetLocationLoggerSettings(int locationId)
		{
		    return m_locationCollection.GetLocationLoggerSettingsByLocation(locationId);
		}

		/// <summary>
		/// Get the Barocompensation parameters associated with the location "locationID".
		/// </summary>
		/// <param name="locationID">Exsisting locationID</param>
		/// <returns>BaroCompensationParameters containing the parameters</returns>
		public BaroCompensationParameters GetBaroCompensationParameters( int locationID )
		{
			//Create an BaroCompensationParameters
			BaroCompensationParameters returnBaroCompParam = new BaroCompensationParameters( locationID, -1 );

			// Without a stored row, the object keeps only what its constructor set, with
			// locationID and a project ID of -1.
			DataTable parameters = new DataTable();
			m_locationCollection.GetBaroCompensationParameters( locationID, parameters );

			if( parameters.Rows.Count > 0 )
			{
				ApplicationUnitController applicationUnitController = ApplicationUnitController.GetInstance();
				ApplicationUnitSelections selections = applicationUnitController.CurrentApplicationUnits;
				DataRow row = parameters.Rows[0];
				//Create all application unit's needed as an BaroCompensationParameters.
				//This will allow the units to be stored in the database by type and then converted
				//to any other units.
				returnBaroCompParam.AltitudeUnit = applicationUnitController.LengthUnits.GetApplicationUnit( int.Parse( row["altitude_unit_id"].ToString() ) );
				// Latitude, gravity and density units are not read from the row; the current
				// application selections are used as they are, without conversion.
				returnBaroCompParam.LatitudeUnit = selections.LatitudeUnit;
				returnBaroCompParam.GravityUnit = selections.GravityUnit;
				returnBaroCompParam.DensityUnit = selections.DensityUnit;

				// Any stored gravity type number that is neither DEFAULT nor CALCULATED maps to
				// USERDEFINED; the density type below follows the same pattern with
				// TEMPERATURECORRECTED as the fallback.
				returnBaroCompParam.GravityType = ( GravityType )
					 ( int.Parse( row["gravitytype"].ToString() ) == ( int )GravityType.DEFAULT ? ( int )GravityType.DEFAULT :
					   int.Parse( row["gravitytype"].ToString() ) == ( int )GravityType.CALCULATED ? ( int )GravityType.CALCULATED :
						( int )GravityType.USERDEFINED );

				returnBaroCompParam.DensityType = ( DensityType )
					( int.Parse( row["densitytype"].ToString() ) == ( int )DensityType.STANDARD ? ( int )DensityType.STANDARD :
					  int.Parse( row["densitytype"].ToString() ) == ( int )DensityType.CONSTANT ? ( int )DensityType.CONSTANT :
					   ( int )DensityType.TEMPERATURECORRECTED );

				// Each value column is parsed from its string form with double.Parse, so the text
				// must be in a format the current culture accepts.
				returnBaroCompParam.AltitudeValue = ( row["altitude_value"] != null ? double.Parse( row["altitude_value"].ToString() ) : double.NaN );
				returnBaroCompParam.LatitudeValue = ( row["latitude_value"] != null ? double.Parse( row["latitude_value"].ToString() ) : double.NaN );
				returnBaroCompParam.GravityValue = ( row["gravity_value"] != null ? double.Parse( row["gravity_value"].ToString() ) : double.NaN );
				returnBaroCompParam.DensityValue = ( row["density_value"] != null ? double.Parse( row["density_value"].ToString() ) : double.NaN );

				returnBaroCompParam.AltitudeUseToc = bool.Parse( row["altitude_use_toc"].ToString() );
				returnBaroCompParam.UseDiverHubBaroComp = bool.Parse( row["use_diver_hub_barocomp"].ToString() );

				//Convert all to current units.
				double tempValue = UnitConvertWrapper.ConvertLength( returnBaroCompParam.AltitudeValue,
					returnBaroCompParam.AltitudeUnit.ExportName, selections.LengthUnit.ExportName );
				// With AltitudeUseToc set and a stored altitude that converts to 0, the location's
				// top of casing is used instead; a location without a top of casing yields 0 in
				// the current length unit.
				if( returnBaroCompParam.AltitudeUseToc && tempValue == 0 )
				{
					// GetLocation uses the dictionary indexer, so this throws when locationID is
					// not in the cache.
					ValueUnit toc = m_locationCollection.GetLocation( locationID ).TopOfCasing ?? new ValueUnit( 0, selections.LengthUnit.ExportName );
					tempValue = UnitConvertWrapper.ConvertLength( toc.Value, toc.ExportUnit, selections.LengthUnit.ExportName );

				}
				// The stored unit is replaced by the current length unit only after conversion, so
				// AltitudeValue and AltitudeUnit agree. Example: 100 stored in a foot unit becomes
				// about 30.48 when the current length unit is meters.
				returnBaroCompParam.AltitudeUnit = selections.LengthUnit;
				returnBaroCompParam.AltitudeValue = tempValue;
			}

			return returnBaroCompParam;
		}

		/// <summary>
		/// Returns the list of GravityTypes
		/// </summary>
		/// <returns>GravityTypes with their descriptions</returns>
		public Dictionary<GravityType, string> GetGravityTypeList()
		{
			//Create a list of gravitytypes
			return new Dictionary<GravityType, string>()
			{
				{  GravityType.DEFAULT , AppStrings.appBaroCompOptionGravityDefault },
				{  GravityType.CALCULATED, AppStrings.appCalculated },
				{  GravityType.USERDEFINED, AppStrings.appUserDefined },
			};
		}

		/// <summary>
		/// Returns the list of DensityTypes
		/// </summary>
		/// <returns>DensityTypes with their descriptions</returns>
		public Dictionary<DensityType, string> GetDensityTypeList()
		{
			//Create a list of densitytypes
			return new Dictionary<DensityType, string>()
			{
				{  DensityType.STANDARD , AppStrings.appBaroCompOptionDensityStandard },
				{  DensityType.CONSTANT, AppStrings.appBaroCompOptionDensityConstant },
				{  DensityType.TEMPERATURECORRECTED, AppStrings.appBaroCompOptionDensityTempCorrected },
			};
		}

		/// <summary>
		/// Writes the parameters for their LocationID; the unit objects must be set, since their
		/// UnitID values are read.
		/// </summary>
		public bool SaveBaroCompensationOptions( BaroCompensationParameters baroCompensationOption )
		{
			return m_locationCollection.SaveBaroCompensationParameters( baroCompensationOption );
		}

		/// <summary>
		/// Reads the project-wide defaults; unlike GetBaroCompensationParameters, the stored
		/// altitude unit is looked up in AltitudeUnits, and top of casing is never substituted for
		/// the altitude.
		/// </summary>
		public BaroCompensationParameters GetDefaultBaroCompensationOptions( int projectID )
		{
			//Create an BaroCompensationParameters
			BaroCompensationParameters returnBaroCompParam = new BaroCompensationParameters( -1, projectID );

			DataTable parameters = new DataTable();
			m_locationCollection.GetDefaultBaroCompensationOptions( projectID, parameters );

			if( parameters.Rows.Count > 0 )
			{
				ApplicationUnitController applicationUnitController = ApplicationUnitController.GetInstance();
				ApplicationUnitSelections selections = applicationUnitController.CurrentApplicationUnits;
				DataRow row = parameters.Rows[0];
				//Create all application unit's needed as an BaroCompensationParameters.
				//This will allow the units to be stored in the database by type and then converted
				//to any other units.
				returnBaroCompParam.AltitudeUnit = applicationUnitController.AltitudeUnits.GetApplicationUnit( int.Parse( row["altitude_unit_id"].ToString() ) );
				returnBaroCompParam.LatitudeUnit = selections.LatitudeUnit;
				returnBaroCompParam.GravityUnit = selections.GravityUnit;
				returnBaroCompParam.DensityUnit = selections.DensityUnit;
				
				// An empty string, which is also what DBNull gives from ToString, becomes -1,
				// meaning no default barometric location.
				returnBaroCompParam.BaroLocationID = 
					( row["barolocation_id"] != null 
						? ( !row["barolocation_id"].ToString().Equals( string.Empty ) ? 
							int.Parse( row["barolocation_id"].ToString() ) : -1 )
						: -1 );

				// Gravity and density types fall back to USERDEFINED and TEMPERATURECORRECTED for
				// any stored number other than the two checked first.
				returnBaroCompParam.GravityType = ( GravityType )
					( int.Parse( row["gravitytype"].ToString() ) == ( int )GravityType.DEFAULT ? ( int )GravityType.DEFAULT :
					  int.Parse( row["gravitytype"].ToString() ) == ( int )GravityType.CALCULATED ? ( int )GravityType.CALCULATED :
					  ( int )GravityType.USERDEFINED );

				returnBaroCompParam.DensityType = ( DensityType )
					 ( int.Parse( row["densitytype"].ToString() ) == ( int )DensityType.STANDARD ? ( int )DensityType.STANDARD :
					   int.Parse( row["densitytype"].ToString() ) == ( int )DensityType.CONSTANT ? ( int )DensityType.CONSTANT :
					   ( int )DensityType.TEMPERATURECORRECTED );

				returnBaroCompParam.AltitudeValue = ( row["altitude_value"] != null ? double.Parse( row["altitude_value"].ToString() ) : double.NaN );
				returnBaroCompParam.LatitudeValue = ( row["latitude_value"] != null ? double.Parse( row["latitude_value"].ToString() ) : double.NaN );
				returnBaroCompParam.GravityValue = ( row["gravity_value"] != null ? double.Parse( row["gravity_value"].ToString() ) : double.NaN );
				returnBaroCompParam.DensityValue = ( row["density_value"] != null ? double.Parse( row["density_value"].ToString() ) : double.NaN );
				
				//Convert all to current units.
				double tempValue = UnitConvertWrapper.ConvertLength( returnBaroCompParam.AltitudeValue,
					returnBaroCompParam.AltitudeUnit.ExportName, selections.LengthUnit.ExportName );
				// Altitude is converted to the current length unit before the unit is replaced, as
				// in GetBaroCompensationParameters.
				returnBaroCompParam.AltitudeUnit = selections.LengthUnit;
				returnBaroCompParam.AltitudeValue = tempValue;

				// These flags need the stored text to be "True" or "False" in any casing, because
				// bool.Parse throws otherwise.
				returnBaroCompParam.AltitudeUseToc = bool.Parse( row["altitude_use_toc"].ToString() );
				returnBaroCompParam.UseDiverHubBaroComp = bool.Parse( row["use_diver_hub_barocomp"].ToString() );

			}

			return returnBaroCompParam;
		}

        /// <summary>
        /// Applies one set of options to every regular location of the project, rewriting its
        /// barometric location link and its compensation row. The same options object is changed
        /// for each location, so after the loop LocationID and, with AltitudeUseToc, GravityValue
        /// hold the values of the last location processed.
        /// </summary>
        public void ApplyBaroCompensationOptionsToAllRegularLocations( BaroCompensationParameters baroCompensationOption )
        {
            // The loop runs over copies, so changing dbLocation only prepares values; the cache is
            // updated through UpdateBaroLocationForRegularLocation.
            foreach (Location dbLocation in this.AllLocationsInCurrentProject)
            {
                if (!dbLocation.IsBaro)
                {
                    // With AltitudeUseToc the gravity is recalculated per location from the
                    // latitude and its top of casing in meters, or from altitude 0 when the
                    // location has none.
                    if( baroCompensationOption.AltitudeUseToc)
                    {
	                    double tocAlt = 0f;

                        if(dbLocation.TopOfCasing != null) 
                            tocAlt = UnitConvertWrapper.ConvertLength(dbLocation.TopOfCasing.Value,
                                        dbLocation.TopOfCasing.ExportUnit, UnitConvertWrapper.Meter);

						baroCompensationOption.GravityValue= Formulas.GetGravity(baroCompensationOption.LatitudeValue, tocAlt);
                    }

                    baroCompensationOption.LocationID = dbLocation.ID;
                    // A BaroLocationID of -1 stands for no barometric location and is stored as
                    // null.
                    if (baroCompensationOption.BaroLocationID == -1)
                        dbLocation.BaroLocationID = null;
                    else
                        dbLocation.BaroLocationID = baroCompensationOption.BaroLocationID;
                    // Updates the cached location first and then the database row, before saving
                    // the compensation parameters for this location.
                    m_locationCollection.UpdateBaroLocationForRegularLocation(baroCompensationOption.LocationID, dbLocation.BaroLocationID);
                    m_locationCollection.SaveBaroCompensationParameters( baroCompensationOption );
                }
            }
        }

        /// <summary>
        /// Links every regular location of the project to baroLocationID, in cache and database;
        /// barometric locations are left alone.
        /// </summary>
        public void ApplyBaroToAllRegularLocations(int baroLocationID)
        {
            foreach (Location dbLocation in this.AllLocationsInCurrentProject)
            {
                if (!dbLocation.IsBaro)
                {
                    m_locationCollection.UpdateBaroLocationForRegularLocation(dbLocation.ID, baroLocationID);
                }
            }
        }

		/// <summary>
		/// Writes the project defaults, including the default barometric location, keyed by the
		/// ProjectID held in the parameters.
		/// </summary>
		public bool SaveDefaultBaroCompensationOptions( BaroCompensationParameters baroCompensationOption )
		{
			return m_locationCollection.SaveDefaultBaroCompensationOptions( baroCompensationOption );

		}

		/// <summary>
		/// A collection of all locations in DB.
		/// </summary>
		private class LocationCollection : IDisposable
		{

			#region private attributes

			/// <summary>
			/// Database handle taken from DataDBController on construction; set to null by Dispose,
			/// after which any database call here fails.
			/// </summary>
			private IDataDB m_db;
			/// <summary>
			/// Primary cache keyed by location ID; it holds the same Location objects as
			/// m_locationsByName, and both must be updated together.
			/// </summary>
			private readonly Dictionary<int, Location> m_locationsByID;
			/// <summary>
			/// Same objects keyed by name with a case-insensitive comparer, so "Well1" and "WELL1"
			/// are the same key while the stored key keeps the casing it was added with.
			/// </summary>
			private readonly Dictionary<string, Location> m_locationsByName;
			/// <summary>
			/// Project of the currently loaded list; AddNewLocation stamps it on new locations.
			/// </summary>
			private int m_projectID;

			#endregion

			#region constructors

			/// <summary>
			/// Default constructor
			/// </summary>
			public LocationCollection( int projectID )
			{
				m_db = DataDBController.GetInstance().IDataDB;
				m_locationsByID = new Dictionary<int, Location>();
				// The ordinal case-insensitive comparer makes name lookups, existence checks and
				// duplicate detection all ignore case.
				m_locationsByName = new Dictionary<string, Location>( StringComparer.OrdinalIgnoreCase );

				// Loading in the constructor means the collection is usable right away but every
				// construction hits the database.
				LoadLocationList( projectID );
			}

			#endregion

			#region dispose code

			/// <summary>
			/// Clears both dictionaries and disposes the database handle; the handle is set to null
			/// so a repeated Dispose skips it.
			/// </summary>
			public void Dispose()
			{
				if( m_db != null )
				{
					m_db.Dispose();
					m_db = null;
				}
				m_locationsByID.Clear();
				m_locationsByName.Clear();
			}

            #endregion

            #region public methods

            #region general public methods

            /// <summary>
            /// Loads a current Location list for selected project
            /// </summary>
            /// <param name="projectID">Project ID</param>
            public void LoadLocationList( int projectID )
			{
				// Reloads the whole cache for projectID and remembers it as the current project;
				// both dictionaries are cleared only after the database query has filled the
				// table.
				DataTable locations = new DataTable();
				m_projectID = projectID;
				m_db.GetLocationList( projectID, locations );


				// Clearing before the rebuild keeps no entries from a previously loaded project.
				m_locationsByID.Clear();
				m_locationsByName.Clear();

				int id;
				string locationName;
				bool isBaro;
				int? baroId;
				bool useCalculatedCableLength;
				ValueUnit topOfCasing = null;
				ValueUnit cableLength = null;
				ValueUnit calculatedCableLength = null;
				ValueUnit diverFieldMaxManualMeasurementAndDiverDifference = null;

				ApplicationUnitController applicationUnitController = ApplicationUnitController.GetInstance();
				foreach( DataRow row in locations.Rows )
				{
					id = Convert.ToInt32( row[Location.COL_LOCATION_ID] );
					locationName = ( string )row[Location.COL_LOCATION];
					// A DBNull barometric location ID becomes null; otherwise the column is
					// unboxed directly as int.
					if( row[Location.COL_BARO_LOCATION_ID] == DBNull.Value )
					{
						baroId = null;
					}
					else
					{
						baroId = ( int )row[Location.COL_BARO_LOCATION_ID];
					}
					isBaro = ( bool )row[Location.COL_IS_BARO];
					useCalculatedCableLength = ( bool )row[Location.COL_USE_CALCULATED_CABLE_LENGTH];

					// These values are reset on each row so a row without measurements does not
					// inherit the previous row's values.
					topOfCasing = null;
					cableLength = null;
					calculatedCableLength = null;
					diverFieldMaxManualMeasurementAndDiverDifference = null;
					// Top of casing, cable length and calculated cable length share one length
					// unit column; without a unit all three stay null even when their values are
					// present.
					if( row[Location.COL_LENGTH_UNIT_ID] != DBNull.Value )
					{
						ApplicationUnit appUnit = applicationUnitController.LengthUnits.GetApplicationUnit( ( int )row[Location.COL_LENGTH_UNIT_ID] );
						if( row[Location.COL_TOP_OF_CASING] != DBNull.Value )
						{
							topOfCasing = new ValueUnit( ( double )( decimal )row[Location.COL_TOP_OF_CASING], appUnit.ExportName, appUnit.GuiName );
						}
						if( row[Location.COL_CABLE_LENGTH] != DBNull.Value )
						{
							cableLength = new ValueUnit( ( double )( decimal )row[Location.COL_CABLE_LENGTH], appUnit.ExportName, appUnit.GuiName );
						}
						if( row[Location.COL_CALCULATED_CABLE_LENGTH] != DBNull.Value )
						{
							calculatedCableLength = new ValueUnit( ( double )( decimal )row[Location.COL_CALCULATED_CABLE_LENGTH], appUnit.ExportName, appUnit.GuiName );
						}
					}

                    LocationLoggerSettings locationLoggerSettings;
					// Logger settings are queried from the database once per location row during
					// the load.
					locationLoggerSettings = GetLocationLoggerSettingsByLocation(id);

					#region DiverField

					int? diverFieldSequenceNumber;
                    string diverFieldActionDiver = "0";
                    double? diverFieldMaxProjectTimeAndDiverTimeDifference = null;
                    string diverFieldSampleRate = "0";
                    string diverFieldSampleMethod = "0";
                    string diverFieldInstructions = "";
                    string diverFieldNotes = "";

                    // ToString turns DBNull into an empty string, so these text fields never end
                    // up null.
                    diverFieldActionDiver = row[Location.COL_DIVER_FIELD_ACTION_DIVER].ToString();
                    diverFieldSampleRate = row[Location.COL_DIVER_FIELD_SAMPLE_RATE].ToString();
                    diverFieldSampleMethod = row[Location.COL_DIVER_FIELD_SAMPLE_MODE].ToString();
                    diverFieldInstructions = row[Location.COL_DIVER_FIELD_INSTRUCTIONS].ToString();
                    diverFieldNotes = row[Location.COL_DIVER_FIELD_NOTES].ToString();


                    if (row[Location.COL_DIVER_FIELD_SEQUENCE_NUMBER] == DBNull.Value)
                        diverFieldSequenceNumber = null;
                    else
                        diverFieldSequenceNumber = (int)row[Location.COL_DIVER_FIELD_SEQUENCE_NUMBER];

                    // A unit ID of 0 is treated like a missing unit, leaving the
                    // manual-measurement difference null.
                    if (row[Location.COL_DIVER_FIELD_UNIT_ID] != DBNull.Value && ((int)row[Location.COL_DIVER_FIELD_UNIT_ID] != 0))
                    {
                        ApplicationUnit appUnit = applicationUnitController.LengthUnits.GetApplicationUnit((int)row[Location.COL_DIVER_FIELD_UNIT_ID]);
                        if (row[Location.COL_DIVER_FIELD_MANUALMEASUREMENT_DIFFERENCE] != DBNull.Value)
                        {
                            diverFieldMaxManualMeasurementAndDiverDifference =
                                new ValueUnit((double)(decimal)row[Location.COL_DIVER_FIELD_MANUALMEASUREMENT_DIFFERENCE], appUnit.ExportName, appUnit.GuiName);
                        }
                    }
                    // The maximum time offset is stored as decimal and held as a nullable double
                    // with no unit.
                    if (row[Location.COL_DIVER_FIELD_MAXIMUM_OFFSET_TIME] != DBNull.Value)
                    {
                        diverFieldMaxProjectTimeAndDiverTimeDifference = (double)(decimal)row[Location.COL_DIVER_FIELD_MAXIMUM_OFFSET_TIME];
                    }
					#endregion
					Location newLocation = new Location( id, projectID, locationName, baroId, isBaro, topOfCasing, cableLength, calculatedCableLength, useCalculatedCableLength,
						locationLoggerSettings, diverFieldMaxManualMeasurementAndDiverDifference, diverFieldSequenceNumber, 
                        diverFieldMaxProjectTimeAndDiverTimeDifference, diverFieldActionDiver, diverFieldSampleRate, diverFieldSampleMethod, diverFieldInstructions, diverFieldNotes );

					// Dictionary.Add throws on a repeated key, so two rows with names differing
					// only in case make the load fail partway.
					m_locationsByID.Add( id, newLocation );
					m_locationsByName.Add( locationName, newLocation );
				}
			}

			#endregion

			#region countation methods

			/// <summary>
			/// Returns a count of the number of locations in the collection.
			/// </summary>
			public int Count
			{
				get
				{
					// Counts the ID dictionary; since both dictionaries receive the same entries,
					// the name dictionary has the same count.
					return m_locationsByID.Count;
				}
			}

            #endregion

            #region Database Get methods
            /// <summary>
            /// Returns existing location with paramer name.
            /// </summary>
            /// <param name="locationName">The Locations name</param>
            /// <returns>Location or null</returns>
            public Location GetExistingLocation(string locationName)
			{
					// Trimming first means " Well1 " finds "Well1"; a null name throws here.
					locationName = locationName.Trim();
					if( DoesLocationNameExist( locationName ) )
					{
						// Returns a new Location built from the cached one rather than the cached
						// object itself.
						return new Location( m_locationsByName[locationName] );
					}

				return null;
			}


            public Location GetExistingLocationByNameAndProjectId(string locationName, int projectId)
            {
                locationName = locationName.Trim();
                if (DoesLocationNameExist(locationName))
                {
                    var location = m_locationsByName[locationName];
                    // Cached locations all carry the loaded project's ID, so any other projectId
                    // yields null even when the name exists.
                    if (location.ProjectID == projectId)
                    {
                        return new Location(location);
                    }

                    return null;
                }

                return null;
            }

            /// <summary>
            /// Returns true if Location with id exists, and false if not
            /// </summary>
            /// <param name="id">location id</param>
            /// <returns>true or false</returns>
            public bool DoesLocationExist(int id)
			{
				return m_locationsByID.ContainsKey( id );
			}

			/// <summary>
			/// Returns true if Location with name exists, and false if not
			/// </summary>
			/// <param name="locationName">The Locations name</param>
			/// <returns>true or false</returns>
			public bool DoesLocationNameExist( string locationName )
			{
				// The match ignores case because of the dictionary comparer.
				return m_locationsByName.ContainsKey( locationName );
			}

			// Lookup location by caseSensitiveLocationName
			// If what not the same update dictionary and database to caseSensitiveLocationName
			public bool UpdateLocationNameFontCase(string caseSensitiveLocationName)
			{
				bool changeMade = false;

				Location location;


                // TryGetValue ignores case, so this finds the location whose stored name differs
                // only in casing.
                if(m_locationsByName.TryGetValue(caseSensitiveLocationName, out location))
				{
                    // The string comparison here is case-sensitive, so a name that already has the
                    // requested casing causes no change and returns false. Example: stored "well
                    // a" and argument "Well A" renames it and returns true; a second call with
                    // "Well A" returns false.
                    if (location.Name != caseSensitiveLocationName)
                    {
                        // The old name is saved before the rename, since location.Name changes on
                        // the next line.
                        string nametoremove = location.Name;
                        m_locationsByName[location.Name].Name = caseSensitiveLocationName;

                        // The entry is removed and added again because assigning through the
                        // indexer would keep the old key string, and GetListOfLocationNames reads
                        // names from the keys.
                        m_locationsByName.Remove(nametoremove);
                        m_locationsByName.Add(caseSensitiveLocationName, location);

                        // Both dictionaries hold the same object, so this repeats the rename
                        // already made above.
                        m_locationsByID[location.ID].Name = caseSensitiveLocationName;

                        // The database is updated only after the cache has been changed.
                        m_db.UpdateLocationNameFontCase(location.ID, caseSensitiveLocationName);
                        changeMade = true;
                    }
				}

				return changeMade;
			}

            #endregion


            #region Database Modify Methods
            /// <summary>
            /// Add a new location.
            /// </summary>
            /// <param name="location">The location to add</param>
            public bool AddNewLocation( Location location )
			{
				// New locations always belong to the loaded project, whatever ProjectID the caller
				// set.
				location.ProjectID = m_projectID;
                location.Name = location.Name;
				int locationID;
				Location addedLocation;
				try
				{
					// The insert returns the database-assigned ID through the out parameter;
					// ValueUnit properties are passed as nullable decimals.
					m_db.AddLocation( out locationID, location.ProjectID, location.Name, location.IsBaro, location.BaroLocationID,
						location.LengthUnitID, CheckNullAndGetValueFromValueUnit( location.TopOfCasing ),
						CheckNullAndGetValueFromValueUnit( location.CableLength ),
                        CheckNullAndGetValueFromValueUnit( location.DiverFieldMaxManualMeasurementAndDiverDifference ) );

					// Regular locations copy the project default barometric settings, when a
					// default row exists, into their own compensation row.
					if( !location.IsBaro )
					{
						DataTable dt = new DataTable();
						m_db.GetDefaultBaroCompensationParameters( location.ProjectID, dt );
						if( dt.Rows.Count > 0 )
						{
							int intGravityType, intGravUnitId, intLatUnitId, intAltUnitId, intDensityType;
							double dblGravValue, dblLatValue, dblAltValue, dblDensValue;

							int intBaroLocId;
							// A default barometric location is applied only when its column parses
							// as an int; an empty column leaves the new location without one.
							if( dt.Rows[0]["barolocation_id"] != null && int.TryParse(dt.Rows[0]["barolocation_id"].ToString(), out intBaroLocId))
							{
								m_db.UpdateBaroLocationForRegularLocation( locationID, intBaroLocId );
                                location.BaroLocationID = intBaroLocId;
							}

							// Parse failures leave numbers at 0 and flags at false, so missing
							// default fields are stored as zeros rather than raising an error.
							int.TryParse( dt.Rows[0]["gravitytype"].ToString(), out intGravityType );
							int.TryParse( dt.Rows[0]["gravity_unit_id"].ToString(), out intGravUnitId );
							double.TryParse( dt.Rows[0]["gravity_value"].ToString(), out dblGravValue );

							double.TryParse( dt.Rows[0]["latitude_value"].ToString(), out dblLatValue );
							int.TryParse( dt.Rows[0]["latitude_unit_id"].ToString(), out intLatUnitId );

							double.TryParse( dt.Rows[0]["altitude_value"].ToString(), out dblAltValue );
							int.TryParse( dt.Rows[0]["altitude_unit_id"].ToString(), out intAltUnitId );
							bool altUseToc;
							bool.TryParse( dt.Rows[0]["altitude_use_toc"].ToString(), out altUseToc );

							int.TryParse( dt.Rows[0]["densitytype"].ToString(), out intDensityType );
							double.TryParse( dt.Rows[0]["density_value"].ToString(), out dblDensValue );

							bool useDiverHubBaroComp;
							bool.TryParse( dt.Rows[0]["use_diver_hub_barocomp"].ToString(), out useDiverHubBaroComp );
							m_db.SaveBaroCompensationParameters( locationID, intGravityType, intGravUnitId, dblGravValue,
								intLatUnitId, dblLatValue, intAltUnitId, dblAltValue, altUseToc, intDensityType, dblDensValue,
								useDiverHubBaroComp );

						}
					}
				}
				catch( DataBaseFullDBException e )
				{
					//Exception handling for the database full error
					throw new DataBLException( AppStrings.appMsgDatabaseFullMessage, e );
				}

				// The cache gets a copy of the argument with the new ID, so later changes to the
				// caller's object do not reach the cache.
				addedLocation = new Location( location );
				addedLocation.ID = locationID;
				// Add throws if another cached location already has this name ignoring case, after
				// the database row has been written.
				m_locationsByID.Add( locationID, addedLocation );
				m_locationsByName.Add( location.Name, addedLocation );
				return true;
			}

			/// <summary>
			/// Modifes an existing location.
			/// </summary>
			/// <param name="location">The location to be modified</param>
            public void ModifyLocation( Location location )
			{
				try
				{
					// All editable physical properties are written in one database call; the name
					// and DiverField texts are not part of it.
					m_db.UpdateLocationProperty( location.ID, location.IsBaro, location.BaroLocationID, location.LengthUnitID, CheckNullAndGetValueFromValueUnit( location.TopOfCasing ),
							CheckNullAndGetValueFromValueUnit( location.CableLength ),
							CheckNullAndGetValueFromValueUnit( location.CalculatedCableLength ),
							location.UseCalculatedCableLength, CheckNullAndGetValueFromValueUnit( location.DiverFieldMaxManualMeasurementAndDiverDifference ) );

					DataTable baroParamTable = new DataTable();
					GetBaroCompensationParameters( location.ID, baroParamTable );
					// Only when the location's compensation row uses top of casing for altitude
					// are altitude and gravity recalculated from the new top of casing.
					if( baroParamTable.Rows.Count > 0
						&& Convert.ToBoolean( baroParamTable.Rows[0]["altitude_use_toc"] ) )
					{
						// Altitude is stored in its own unit while gravity uses meters. Example:
						// top of casing 10 in a foot unit stores 10 with the location's length
						// unit and computes gravity from 3.048 m; no top of casing gives 0 for
						// both.
						double tocAlt = location.TopOfCasing?.Value ?? 0;

						double tocAltMetric = 0;
						if(location.TopOfCasing != null) 
                            tocAltMetric = UnitConvertWrapper.ConvertLength(tocAlt, location.TopOfCasing.ExportUnit, UnitConvertWrapper.Meter);
						double dblLatValue;
						double.TryParse( baroParamTable.Rows[0]["latitude_value"].ToString(), out dblLatValue );

						double gravity = Formulas.GetGravity( dblLatValue, tocAltMetric);
                        // When the location has no length unit ID, the current application length
                        // unit is stored with the altitude.
                        m_db.UpdateAltitudeAndGravityBaroCompensation( location.ID, tocAlt,
                        							location.LengthUnitID ?? ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit.UnitID, gravity );
                    }

					// The cached object is patched field by field, with ValueUnit copies, so the
					// cache does not share ValueUnit instances with the caller.
					m_locationsByID[location.ID].IsBaro = location.IsBaro;
					m_locationsByID[location.ID].UseCalculatedCableLength = location.UseCalculatedCableLength;
					m_locationsByID[location.ID].BaroLocationID = location.BaroLocationID;
                    if (location.TopOfCasing != null)
                        m_locationsByID[location.ID].TopOfCasing = new ValueUnit(location.TopOfCasing);
                    else
                        m_locationsByID[location.ID].TopOfCasing = null;
                    if (location.CableLength != null)
                        m_locationsByID[location.ID].CableLength = new ValueUnit(location.CableLength);
                    else
                        m_locationsByID[location.ID].CableLength = null;
                    if (location.CalculatedCableLength != null)
                        m_locationsByID[location.ID].CalculatedCableLength = new ValueUnit(location.CalculatedCableLength);
                    else
                        m_locationsByID[location.ID].CalculatedCableLength = null;

                    // Logger settings are reloaded from the database so the cache reflects the
                    // stored row.
                    m_locationsByID[location.ID].LoggerSettings = GetLocationLoggerSettingsByLocation(location.ID);

                }
				catch( DataDBException e )
				{
					// Database errors are rethrown as DataBLException with the method name and
					// message; any other exception, including a missing ID in the cache, is
					// wrapped by the next catch.
					throw new DataBLException( "LocationCollection.ModifyLocation(Location location)", e.Message );
				}
				catch( Exception e )
				{
					throw new DataBLException( e.ToString() );
				}
            }

            /// <summary>
            /// Modifies a DiverFieldSettingsLocation object to DB, for DiverFieldSettingsLocationTab
            /// </summary>
            /// <param name="location">The location with the DiverField settings</param>
            public void ModifyDiverFieldSettingsLocation(Location location)
            {
                try
                {
                    // The database receives the unit, difference, time offset, sample rate, sample
                    // method and sequence number.
                    m_db.UpdateLocationDiverFieldProperty(location.ID,
                                                                 location.DiverFieldLengthUnitID,
                                                                 CheckNullAndGetValueFromValueUnit(location.DiverFieldMaxManualMeasurementAndDiverDifference),
                                                                 location.DiverFieldMaxProjectTimeAndDiverTimeDifference,
                                                                 location.DiverFieldSampleRate,
                                                                 location.DiverFieldSampleMethod,
                                                                 location.DiverFieldSequenceNumber);

                    m_locationsByID[location.ID].DiverFieldMaxProjectTimeAndDiverTimeDifference = location.DiverFieldMaxProjectTimeAndDiverTimeDifference;
                    m_locationsByID[location.ID].DiverFieldSampleRate = location.DiverFieldSampleRate;
                    m_locationsByID[location.ID].DiverFieldSampleMethod = location.DiverFieldSampleMethod;
                    // The cache also takes DiverFieldActionDiver from the argument, which the
                    // database call above does not receive; ModifyDiverFieldAction is the method
                    // that writes it to the database.
                    m_locationsByID[location.ID].DiverFieldActionDiver = location.DiverFieldActionDiver;

                    m_locationsByID[location.ID].DiverFieldSequenceNumber = location.DiverFieldSequenceNumber;
                    if (location.DiverFieldMaxManualMeasurementAndDiverDifference != null)
                        m_locationsByID[location.ID].DiverFieldMaxManualMeasurementAndDiverDifference = new ValueUnit(location.DiverFieldMaxManualMeasurementAndDiverDifference);
                    else
                        m_locationsByID[location.ID].DiverFieldMaxManualMeasurementAndDiverDifference = null;
                }
                catch (DataDBException e)
                {
                    throw new DataBLException("LocationCollection.ModifyDiverFieldSettingsLocation(LocationDiverFieldSettings diverFieldSettings)", e.Message);
                }
                catch (Exception e)
                {
                    throw new DataBLException(e.ToString());
                }
            }

            /// <summary>
            /// Database first, then cache, so a failing write leaves the cached action unchanged.
            /// </summary>
            public void ModifyDiverFieldAction(String diverAction, int locationId)
            {
                try
                {
                    m_db.UpdateLocationDiverFieldAction(diverAction, locationId);

                    m_locationsByID[locationId].DiverFieldActionDiver = diverAction;
                }
                catch (DataDBException e)
                {
                    throw new DataBLException("LocationCollection.ModifyDiverFieldAction(string diverAction, int locationId)", e.Message);
                }
                catch (Exception e)
                {
                    throw new DataBLException(e.ToString());
                }
            }

            /// <summary>
            /// Expects text already cut to the column limit, as
            /// LocationController.ModifyDiverFieldInstructions does before calling this.
            /// </summary>
            public void ModifyDiverFieldInstructions(String diverFieldInstructions, int locationId)
            {
                try
                {
                    m_db.UpdateLocationDiverFieldInstructions(diverFieldInstructions, locationId);

                    m_locationsByID[locationId].DiverFieldInstructions = diverFieldInstructions;
                }
                catch (DataDBException e)
                {
                    throw new DataBLException("LocationCollection.ModifyDiverFieldInstructions(string diverFieldInstructions, int locationId)", e.Message);
                }
                catch (Exception e)
                {
                    throw new DataBLException(e.ToString());
                }
            }

            /// <summary>
            /// Only a pass-through to the database with exception wrapping; the cache is not
            /// touched.
            /// </summary>
            public void GetListOfLocationSequenceNumbers(int projectID, DataTable locationsSequenceNumbers)
            {
                try
                {
                    m_db.GetListOfLocationSequenceNumbers(projectID, locationsSequenceNumbers);
                }
                catch (DataDBException e)
                {
                    throw new DataBLException("LocationCollection.GetListOfLocationSequenceNumbers(int projectID, DataTable locationsSequenceNumbers)", e.Message);
                }
                catch (Exception e)
                {
                    throw new DataBLException(e.ToString());
                }
            }

            /// <summary>
            /// Writes only to the database; the controller method of the same name updates the
            /// cached location afterwards.
            /// </summary>
            public void UpdateDiverFieldSequenceNumber(int? field_sequence_number, int location_id)
            {
                try
                {
                    m_db.UpdateDiverFieldSequenceNumber(field_sequence_number, location_id);
                }
                catch (DataDBException e)
                {
                    throw new DataBLException("LocationCollection.UpdateDiverFieldSequenceNumber(int field_sequence_number, int location_id)", e.Message);
                }
                catch (Exception e)
                {
                    throw new DataBLException(e.ToString());
                }
            }

			/// <summary>
			/// Modifes an existing Baro location to a regular location.
			/// </summary>
			/// <param name="location">The location to be modified</param>
			/// <returns>bool</returns>
			public bool ModifyLocationFromBaroToRegular( Location location )
			{
				// Returns false when either database update reports failure; errors are rethrown
				// as DataBLException.
				bool success = true;

				try
				{
					int locationId = location.ID;
					// The second update runs only if the first one succeeds, because of
					// short-circuit evaluation.
					if( !m_db.UpdateBaroLocationForRegularLocation( locationId, null ) 
						|| !m_db.UpdateLocationBaroLocationIDToNull( locationId ) )
					{
						return false;
					}
					// ModifyLocation writes the argument's properties, including its IsBaro flag,
					// and patches the cached entry for this location.
					ModifyLocation( location );

					// Every cached location whose BaroLocationID points at this location loses
					// that link; only object properties change, so iterating the keys stays valid.
					foreach( int key in m_locationsByID.Keys )
					{
						if( m_locationsByID[key].BaroLocationID == locationId )
						{
							m_locationsByID[key].BaroLocationID = null;
						}
					}
				}
				catch( DataDBException e )
				{
					success = false;
					throw new DataBLException( "ModifyLocationFromBaroToRegular(Location location)", e.Message );
				}
				catch( Exception e )
				{
					throw new DataBLException( e.ToString() );
				}

				return success;
			}

			/// <summary>
			/// Modifes an existing location to type Baro ( IsBaro = true ).
			/// </summary>
			/// <param name="location">The location to be modified</param>
			/// <returns>bool</returns>
			public bool ModifyLocationFromRegularToBaro( Location location )
			{
				// Marks the location barometric in database and cache, keeping the argument's
				// BaroLocationID in the cache; returns true unless an exception is thrown.
				bool success = true;

				try
				{
					int locationID = location.ID;
					m_db.UpdateLocationToBaro( locationID );
					m_locationsByID[locationID].IsBaro = true;
					m_locationsByID[locationID].BaroLocationID = location.BaroLocationID;
				}
				catch( DataDBException e )
				{
					success = false;
					throw new DataBLException( "LocationCollection.ModifyLocationFromRegularToBaro(Location location)", e.Message );
				}
				catch( Exception e )
				{
					throw new DataBLException( e.ToString() );
				}

				return success;
			}

			/// <summary>
			/// Get a location from the location collection
			/// </summary>
			/// <param name="locationID">The location id requested</param>
			/// <returns>Location</returns>
			public Location GetLocation( int locationID )
			{
				// Throws KeyNotFoundException for an unknown ID; callers get a copy of the cached
				// entry.
				return new Location( m_locationsByID[locationID] );
			}

			/// <summary>
			/// Get a baro location collection.
			/// </summary>
			/// <returns>Baro locations by location ID</returns>
			public Dictionary<int, Location> GetBaroLocation()
			{
				// Unlike GetLocation, the dictionary holds the cached objects themselves, so
				// changes made through it change the cache.
				Dictionary<int, Location> baroLocations = new Dictionary<int, Location>();

				foreach( int key in m_locationsByID.Keys )
				{
					if( m_locationsByID[key].IsBaro )
					{
						baroLocations.Add( key, m_locationsByID[key] );
					}
				}
				return baroLocations;
			}


			/// <summary>
			/// Deletes a existing Location
			/// </summary>
			/// <param name="locationID">The location id requested</param>
			/// <returns>true if the location was deleted</returns>
			public bool DeleteLocation( int locationID )
			{
				bool success = true;

				// GetLocation throws for an unknown ID before anything is deleted.
				Location location = GetLocation( locationID );
				// The logger ID is read before the delete so the logger can still be removed
				// afterwards.
				int loggerid = GetLocationLoggerSettingsByLocation( locationID ).LoggerId;
				// For a barometric location the references to it are cleared first; if that
				// reports failure, the location is kept and success stays false.
				if( location.IsBaro )
				{
					success = success && m_db.UpdateLocationBaroLocationIDToNull( locationID );
				}

				if( success )
				{
					// The cache entries are removed before the database delete runs; a failing
					// delete is rethrown as CustomBLException.
					m_locationsByName.Remove( m_locationsByID[locationID].Name );
					m_locationsByID.Remove( locationID );
					try
					{
						success = m_db.DeleteLocation( locationID );
					}
					catch( Exception e )
					{
						throw new CustomBLException( AppStrings.appMsgDeleteLocationUnsuccessfully, e );
					}
				}

				// The logger delete is attempted whether or not the location delete succeeded, and
				// any error from it is ignored.
				try
				{
					LoggerController.GetInstance().DeleteLogger( loggerid );
				}
				catch
				{
				}

				return success;
			}

			#endregion

			#region GetEnumerator

			/// <summary>
			/// Get an enumerator for all locations
			/// </summary>
			/// <returns>IEnumerator<Location></returns>
			public IEnumerator<Location> GetEnumerator()
			{
				// foreach over the collection works through this method by pattern, and it yields
				// the cached objects, not copies.
				foreach( Location location in m_locationsByID.Values )
				{
					yield return location;
				}
			}

			#endregion

			#endregion

			#region private methods
			/// <summary>
			/// Check if a valueUnits is a null pointer and return a null if 
			/// it is or the contents of valueUnit.Value.
			/// </summary>
			/// <param name="valueUnit">ValueUnit to check for null pointer.</param>
			/// <returns>decimal or null</returns>
			private decimal? CheckNullAndGetValueFromValueUnit( ValueUnit valueUnit )
			{
				// Null maps to a database null; other values go through Convert.ToDecimal, which
				// throws OverflowException for NaN, infinity or values beyond the decimal range.
				if( valueUnit == null )
				{
					return null;
				}

				return Convert.ToDecimal( valueUnit.Value );
			}

            /// <summary>
            /// Build and return a list of location names.
            /// </summary>
            /// <returns>List of string</returns>
            public List<string> GetListOfLocationNames()
            {
                List<string> locationList = new List<string>();
                // Dictionary's enumerator implements IDictionaryEnumerator, so the cast succeeds;
                // Key holds the name string as stored.
                IDictionaryEnumerator enumerator = (IDictionaryEnumerator)m_locationsByName.GetEnumerator();

                while (enumerator.MoveNext())
                {
                    // Names come from the dictionary keys, so their casing is the one added at
                    // load, add or rename.
                    locationList.Add(enumerator.Key.ToString());
                }
                return locationList;
            }

            #endregion

            #region logger
            /// <summary>
            /// Reads the current row for the settings' location and lets the private overload
            /// decide between insert, update or no write.
            /// </summary>
            public LocationLoggerSettings UpdateLocationLoggerSettingsIfNotExistCreateIt(LocationLoggerSettings loggerSettings, DateTime dataSeriesEndTimeOrLastConnectionTime)
            {
                var locationLoggerSetting = m_db.GetLocationLoggerSettingsByLocation(loggerSettings.LocationId);

                return UpdateLocationLoggerSettingsIfNotExistCreateIt(locationLoggerSetting, loggerSettings, dataSeriesEndTimeOrLastConnectionTime);
            }


		    /// <summary>
		    /// Maps the first row of the query, or gives default settings when there is none.
		    /// </summary>
		    public LocationLoggerSettings GetLocationLoggerSettingsByLocation(int locationId)
		    {
			    var locationLoggerSetting = m_db.GetLocationLoggerSettingsByLocation(locationId);

				return GetLocationLoggerSettings(locationLoggerSetting);
			}

            private LocationLoggerSettings GetLocationLoggerSettingsById(int locationLoggerSettingsId)
            {
                var locationLoggerSetting = m_db.GetLocationLoggerSettingsById(locationLoggerSettingsId);
                return GetLocationLoggerSettings(locationLoggerSetting);
            }

            /// <summary>
            /// Inserts the settings, reads the new row back by its ID and stores it on the cached
            /// location; the location must be in the cache or the indexer throws.
            /// </summary>
            private LocationLoggerSettings CreateLocationSettings(LocationLoggerSettings loggerSettings)
            {
                int locationLoggerSettingsId = m_db.CreateLocationLoggerSettings(loggerSettings.LocationId, loggerSettings.LoggerId,
                    loggerSettings.StartTime, loggerSettings.SampleMethod, loggerSettings.SampleRate, loggerSettings.AltitudeValue,
                    loggerSettings.AltitudeUnit, loggerSettings.PressureRangeValue, loggerSettings.PressureRangeUnit,  loggerSettings.ConductivityRangeValue,
                    loggerSettings.ConductivityRangeUnit, loggerSettings.ConductivityType, loggerSettings.FirmwareVersion, loggerSettings.DateTimeLastUpdate,
                    loggerSettings.Capacity, loggerSettings.Status.ToString(), loggerSettings.SamplesTaken, loggerSettings.BatteryLeft);

                var locationSettings = GetLocationLoggerSettingsById(locationLoggerSettingsId);

                m_locationsByID[loggerSettings.LocationId].LoggerSettings = locationSettings;
                return locationSettings;
            }

		    private LocationLoggerSettings GetLocationLoggerSettings(DataTable dtLoggerSettings)
		    {
				LocationLoggerSettings locationLoggerSettings;

				// No stored row yields a default LocationLoggerSettings object rather than null.
				if(dtLoggerSettings.Rows.Count < 1)
				{
					locationLoggerSettings = new LocationLoggerSettings();
				}
				else
				{
					// These casts require non-null values in each listed column; a DBNull in any
					// of them throws InvalidCastException.
					locationLoggerSettings = new LocationLoggerSettings
					{
						LoggerSettingsID = Convert.ToInt32(dtLoggerSettings.Rows[0]["location_logger_settings_id"]),
						SerialNumber = dtLoggerSettings.Rows[0]["serial_number"].ToString(),
						FirmwareVersion = dtLoggerSettings.Rows[0]["firmware_version"].ToString(),
						LoggerType = (int)dtLoggerSettings.Rows[0]["logger_type_id"],
						LocationId = (int)dtLoggerSettings.Rows[0]["location_id"],
						ConductivityType = dtLoggerSettings.Rows[0]["conductivity_type"].ToString(),
						AltitudeValue = (int)dtLoggerSettings.Rows[0]["altitude"],
						AltitudeUnit = dtLoggerSettings.Rows[0]["altitude_unit"].ToString(),
						Capacity = (int)dtLoggerSettings.Rows[0]["capacity"],
						LoggerId = (int)dtLoggerSettings.Rows[0]["logger_id"],
						DateTimeLastUpdate = (DateTime)dtLoggerSettings.Rows[0]["date_time_last_update"],
						DateTimeLastDataDownload = (DateTime)dtLoggerSettings.Rows[0]["date_time_last_data_download"],
						SampleMethod = dtLoggerSettings.Rows[0]["sample_mode"].ToString(),
						SampleRate = dtLoggerSettings.Rows[0]["sample_rate"].ToString(),
						PressureRangeValue = (double)(decimal)dtLoggerSettings.Rows[0]["pressure_range_value"],
						PressureRangeUnit = (string)dtLoggerSettings.Rows[0]["pressure_range_unit"],
						SamplesTaken = (int)dtLoggerSettings.Rows[0]["samples_taken"],
						BatteryLeft = (int)dtLoggerSettings.Rows[0]["battery_left"]
					};

					// An empty start_time, which includes DBNull since its ToString is empty, is
					// mapped to DateTime.MinValue.
					if (dtLoggerSettings.Rows[0]["start_time"].ToString() == "")
					{
						locationLoggerSettings.StartTime = DateTime.MinValue;
					}
					else
					{
						locationLoggerSettings.StartTime = (DateTime)dtLoggerSettings.Rows[0]["start_time"];
					}

					// The conductivity range fields are optional; when missing they keep the
					// defaults of LocationLoggerSettings.
					if (dtLoggerSettings.Rows[0]["conductivity_range_value"] != System.DBNull.Value)
					{
						locationLoggerSettings.ConductivityRangeValue = (double)(decimal)dtLoggerSettings.Rows[0]["conductivity_range_value"];
					}

					if (dtLoggerSettings.Rows[0]["conductivity_range_unit"] != System.DBNull.Value)
					{
						locationLoggerSettings.ConductivityRangeUnit = (string)dtLoggerSettings.Rows[0]["conductivity_range_unit"];
					}

					LoggerStatus currentStatus;
					// A status text that does not parse leaves currentStatus at its default, the
					// enum value 0, without an error.
					Enum.TryParse((string)dtLoggerSettings.Rows[0]["status"], out currentStatus);
					locationLoggerSettings.Status = currentStatus;
				}
		        return locationLoggerSettings;
		    }

            /// <summary>
            /// Decides whether the incoming settings are written. Example: stored last update 10:00
            /// and incoming time 09:00 with an unchanged status causes no write, and the incoming
            /// object is returned as is; the same time with a known, different status is written
            /// with 09:00 as its last update time.
            /// </summary>
            private LocationLoggerSettings UpdateLocationLoggerSettingsIfNotExistCreateIt(DataTable dtLoggerSettings, 
                                                                                                                    LocationLoggerSettings locationLoggerSettings, 
                                                                                                                    DateTime dataSeriesEndTimeOrLastConnectionTime)
            {
                var result = locationLoggerSettings;

                // create new record if no exists in DB
                if (dtLoggerSettings.Rows.Count < 1)
                {
                    // Known statuses on a new record get the current project time as last update;
                    // an Unknown status keeps whatever time the caller set.
                    if (result.Status != LoggerStatus.Unknown)
                    {
                        result.DateTimeLastUpdate = ProjectController.Instance.GetProjectTime();
                    }

                    result = CreateLocationSettings(result);
                }
                else
                {
                    // The stored last update must not be DBNull, because it is unboxed directly as
                    // DateTime.
                    var timeLastUpdate = (DateTime)dtLoggerSettings.Rows[0]["date_time_last_update"];
                    var currentStatus = new LoggerStatus();
                    // A status that does not parse stays at the default value, which then counts
                    // as different from any other incoming status.
                    Enum.TryParse(dtLoggerSettings.Rows[0]["status"].ToString(), out currentStatus);

                    // update if the latest time or the new status is not Unknown
                    if (dataSeriesEndTimeOrLastConnectionTime >= timeLastUpdate
                        || (locationLoggerSettings.Status != LoggerStatus.Unknown && currentStatus != locationLoggerSettings.Status))
                    {
                        // The update stores dataSeriesEndTimeOrLastConnectionTime as the last
                        // update time and returns the reloaded row.
                        result = UpdateLocationLoggerSettings(result, dataSeriesEndTimeOrLastConnectionTime);
                    }
                }

                // Returns either the reloaded or created settings, or the caller's own object when
                // nothing was written.
                return result;
            }

            private LocationLoggerSettings UpdateLocationLoggerSettings(LocationLoggerSettings loggerSettings, DateTime dateTimeLastUpdate)
            {
                // The dateTimeLastUpdate argument is stored instead of
                // loggerSettings.DateTimeLastUpdate.
                m_db.UpdateLocationLoggerSettings(loggerSettings.LocationId, loggerSettings.LoggerId,
                                loggerSettings.StartTime, loggerSettings.SampleMethod, loggerSettings.SampleRate, loggerSettings.AltitudeValue,
                                loggerSettings.AltitudeUnit, loggerSettings.PressureRangeValue, loggerSettings.PressureRangeUnit, loggerSettings.ConductivityRangeValue,
                                loggerSettings.ConductivityRangeUnit, loggerSettings.ConductivityType, loggerSettings.FirmwareVersion, dateTimeLastUpdate,
                                loggerSettings.Capacity, loggerSettings.Status.ToString(), loggerSettings.SamplesTaken, loggerSettings.BatteryLeft);

                // The row is read back from the database so the cache and the returned object
                // match what was stored.
                var locationSettings = GetLocationLoggerSettingsByLocation(loggerSettings.LocationId);

                m_locationsByID[loggerSettings.LocationId].LoggerSettings = locationSettings;

                return locationSettings;
            }

		
		    #endregion

            #region BaroCompensationSettings

            /// <summary>
            /// Fills the caller's table with the location's compensation row; callers read the
            /// first row and treat an empty table as no parameters.
            /// </summary>
            public bool GetBaroCompensationParameters( int locationID, DataTable dataTable )
			{
				return m_db.GetBaroCompensationParameters( locationID, dataTable );
			}

			public bool UpdateBaroLocationForRegularLocation( int locationId, int? baroLocationId )
			{
				// The cache is updated before the database, and keeps the new value even if the
				// database call returns false; an unknown ID throws here before any database
				// write.
				m_locationsByID[locationId].BaroLocationID = baroLocationId;
				return m_db.UpdateBaroLocationForRegularLocation( locationId, baroLocationId );
			}

			public bool SaveBaroCompensationParameters( BaroCompensationParameters baroCompensationOption )
			{
				// Enum types are stored as their int values and units as UnitID, so every unit
				// object must be set.
				return m_db.SaveBaroCompensationParameters( baroCompensationOption.LocationID, ( int )baroCompensationOption.GravityType,
					baroCompensationOption.GravityUnit.UnitID, baroCompensationOption.GravityValue,
					baroCompensationOption.LatitudeUnit.UnitID, baroCompensationOption.LatitudeValue,
					baroCompensationOption.AltitudeUnit.UnitID, baroCompensationOption.AltitudeValue,
					baroCompensationOption.AltitudeUseToc,
					( int )baroCompensationOption.DensityType, baroCompensationOption.DensityValue,
					baroCompensationOption.UseDiverHubBaroComp );
			}

			public bool GetDefaultBaroCompensationOptions( int projectID, DataTable dataTable )
			{
				return m_db.GetDefaultBaroCompensationParameters( projectID, dataTable );
			}

			public bool SaveDefaultBaroCompensationOptions( BaroCompensationParameters baroCompensationOption )
			{
				// Stores the project defaults keyed by ProjectID, with BaroLocationID passed as it
				// is, including -1 when no default barometric location is chosen.
				return m_db.SaveDefaultBaroCompensationParameters( baroCompensationOption.ProjectID, baroCompensationOption.BaroLocationID, ( int )baroCompensationOption.GravityType,
					baroCompensationOption.GravityUnit.UnitID, baroCompensationOption.GravityValue,
					baroCompensationOption.LatitudeUnit.UnitID, baroCompensationOption.LatitudeValue,
					baroCompensationOption.AltitudeUnit.UnitID, baroCompensationOption.AltitudeValue,
					baroCompensationOption.AltitudeUseToc,
					( int )baroCompensationOption.DensityType, baroCompensationOption.DensityValue,
					baroCompensationOption.UseDiverHubBaroComp );
			}

			#endregion


		}

	}
}
