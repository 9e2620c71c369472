/*
 * Holds one manual measurement for a location, either filled from a database row or created with
 * defaults for a new entry. A MeasurementID of -1 marks a measurement with no database row. The
 * controller uses it to choose between insert and update and to tell that a location has no
 * measurement.
 */
using System;
using System.Data;

namespace DiverOffice.BL
{
    public class ManualMeasurement
    {
        #region Properties

        public DateTime Date { get; set; } = DateTime.Now;

        public string GuiUnit { get; set; } = string.Empty;

        public bool IsDefault { get; set; } = true;

        /// <summary>
        /// Read from the ApplicationUnitController instance whenever an object is created,
        /// including when the DataRow constructor later overwrites it.
        /// </summary>
        public int LengthUnitID { get; set; } =
            ApplicationUnitController.GetInstance().CurrentApplicationUnits.LengthUnit.UnitID;

        public string LocationName { get; set; } = string.Empty;

        public int MeasurementID { get; set; } = -1;

        public DateTime Time { get; set; } = DateTime.Now;

        #endregion

        #region Constructors

        public ManualMeasurement()
        {
        }

        public ManualMeasurement(DataRow dataRow)
        {
            if (dataRow != null)
            {
                MeasurementID = Convert.ToInt32(dataRow["measurement_id"]);
                LengthUnitID = Convert.ToInt32(dataRow["length_unit_id"]);
                LocationID = Convert.ToInt32(dataRow["location_id"]);
                if (dataRow.Table.Columns.Contains("location"))
                {
                    LocationName = dataRow["location"].ToString();
                }

                // Date and Time both come from the one date_time column;
                // SaveAndEditManualMeasurement combines them again.
                Date = Convert.ToDateTime(dataRow["date_time"]);
                Time = Convert.ToDateTime(dataRow["date_time"]);
                Value = Convert.ToDecimal(dataRow["measurement_value"]);
                IsDefault = (bool) dataRow["use_to_reference"];
                // A DBNull approved value gives an empty string, so Approved stays false.
                if (dataRow["approved"].ToString().Length > 0)
                {
                    Approved = Convert.ToBoolean(dataRow["approved"]);
                }
            }
        }

        public bool Approved { get; set; }

        public int LocationID { get; set; }

        public decimal Value { get; set; }

        #endregion
    }
}
