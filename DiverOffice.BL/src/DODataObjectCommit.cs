using System;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    /// <summary>
    /// Class to save value objects to the database
    /// </summary>
	public class DODataObjectCommit
	{
		/// <summary>
		/// Save DataTable objects to the database
		/// </summary>
		public static bool SaveDataObjects(DataTable source, int location)
		{
			bool returnValue = true;
			switch (source.TableName)
			{
				case 	"ManualMeasurements":
					returnValue = SaveManualMeasurementsDataObj(source,location);
					break;
				default:
					break;
			}
			return returnValue;
		}

        /// <summary>
        /// Save Manual Measurement objects directly to the database
        /// </summary>
		private static bool SaveManualMeasurementsDataObj(DataTable source, int location)
		{
			// Loop thru the collection. 
			foreach(DataRow row in source.Rows)
			{
                // Create a new manual measuremnt
				ManualMeasurementController manualMeasurementController = ManualMeasurementController.GetInstance();
				ManualMeasurement manualMeas = new ManualMeasurement();
                // Fill the object.
				manualMeas.LocationID = location;
				manualMeas.Date = (DateTime)row["date_time"];
				manualMeas.Time = (DateTime)row["date_time"]; 
				manualMeas.Value = (decimal)(double)row["measurement_value"];
		
                // If the manual measurement allready exists update it, else add it.
                int manMeasurementId = manualMeasurementController.ExistsManualMeasurement(manualMeas.Date, location);
                if ( manMeasurementId != -1)
                {
                    // update all fields
                    manualMeas.MeasurementID = manMeasurementId;
                    manualMeasurementController.UpdateManualMeasurements(manualMeas);
                }
                else
                {                    
                    manualMeasurementController.SaveAndEditManualMeasurement(manualMeas);
                }
			}
			return true;
		}

	}
}
