/*
 * Lazily created singleton that loads every unit category from the data layer into
 * ApplicationUnitCollectionInOneCategory objects when it is built. It then resolves the stored
 * selected unit ids against those collections into CurrentApplicationUnits. The load must run
 * first, because the selection step looks ids up in the collections it fills. Callers then save
 * new selections, test whether proposed ids differ from the current ones, or map a unit id and
 * parameter type to a unit. DisposeInstanceIfExists releases the collections, the selections and
 * the IDataDB, so the next GetInstance reloads everything from the database.
 */
using System;
using System.Data;
using DiverOffice.DB;

namespace DiverOffice.BL
{
    /// <summary>
    /// This class servers to get/update the acquisition units used by all BL classes.
    /// </summary>
    public class ApplicationUnitController : IDisposable
    {

        /// <summary>
        /// Singleton slot; both Dispose and DisposeInstanceIfExists set it back to null.
        /// </summary>
        private static ApplicationUnitController m_applicationUnitController = null;
        /// <summary>
        /// Data-layer handle taken from DataDBController; Dispose disposes it and sets it to null.
        /// </summary>
        private IDataDB m_db;

        /// <summary>
        /// Protected, so outside code must use GetInstance while a subclass can still run this
        /// constructor. The order matters: GetApplicationUnitSelections reads LengthUnits and the
        /// other collections that LoadAllUnits fills, and would throw NullReferenceException if it
        /// ran first.
        /// </summary>
        protected ApplicationUnitController()
        {
            m_db = DataDBController.GetInstance().IDataDB;
            LoadAllUnits();
            GetApplicationUnitSelections();
        }

        /// <summary>
        /// Each member is disposed and then nulled, so a second Dispose call skips whatever is
        /// already gone. Clearing the static slot makes the next GetInstance build a new instance.
        /// </summary>
        public void Dispose()
        {
            if (LengthUnits != null)
            {
                LengthUnits.Dispose();
                LengthUnits = null;
            }
            if (DiverPressureUnits != null)
            {
                DiverPressureUnits.Dispose();
                DiverPressureUnits = null;
            }
            if (BarometricPressureUnits != null)
            {
                BarometricPressureUnits.Dispose();
                BarometricPressureUnits = null;
            }
            if (TemperatureUnits != null)
            {
                TemperatureUnits.Dispose();
                TemperatureUnits = null;
            }
            if (ConductivityUnits != null)
            {
                ConductivityUnits.Dispose();
                ConductivityUnits = null;
            }
            if (FlowmanUnits != null)
            {
                FlowmanUnits.Dispose();
                FlowmanUnits = null;
            }
            if (AltitudeUnits != null)
            {
                AltitudeUnits.Dispose();
                AltitudeUnits = null;
            }
            if (VolumePerTimeUnits != null)
            {
                VolumePerTimeUnits.Dispose();
                VolumePerTimeUnits = null;
            }
            if (Velocity != null)
            {
                Velocity.Dispose();
                Velocity = null;
            }
            if(LatitudeUnits != null)
            {
                LatitudeUnits.Dispose();
                LatitudeUnits = null;
            }
            if (GravityUnits != null)
            {
                GravityUnits.Dispose();
                GravityUnits = null;
            }
            if (DensityUnits != null)
            {
                DensityUnits.Dispose();
                DensityUnits = null;
            }
            if (TDSUnits != null)
            {
                TDSUnits.Dispose();
                TDSUnits = null;
            }
            if (LengthTimeUnits != null)
            {
                LengthTimeUnits.Dispose();
                LengthTimeUnits = null;
            }
            // Disposing the selections also calls Dispose on each ApplicationUnit they hold, and
            // those calls do nothing.
            if (CurrentApplicationUnits != null)
            {
                CurrentApplicationUnits.Dispose();
                CurrentApplicationUnits = null;
            }
            if (m_db != null)
            {
                m_db.Dispose();
                m_db = null;
            }

            m_applicationUnitController = null;
        }

        /// <summary>
        /// Does nothing when no instance exists; otherwise it disposes the instance, so the next
        /// GetInstance reloads the categories and selections from the database.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_applicationUnitController != null)
            {
                m_applicationUnitController.Dispose();
                m_applicationUnitController = null;
            }
        }

        /// <summary>
        /// Get singleton instance of ApplicationUnitController
        /// </summary>
        public static ApplicationUnitController GetInstance()
        {
            
            // The first call runs the constructor, which queries every category and the stored
            // selections. If that throws, the slot stays null and the next call tries again.
            if (m_applicationUnitController == null)
            {
                m_applicationUnitController = new ApplicationUnitController();
            }

            return m_applicationUnitController;
        }

        /// <summary>
        /// Category collections, each read-only from outside and set to null by Dispose.
        /// </summary>
        public ApplicationUnitCollectionInOneCategory LengthUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory DiverPressureUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory TemperatureUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory BarometricPressureUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory ConductivityUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory FlowmanUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory AltitudeUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory VolumePerTimeUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory Velocity { get; private set; }
        public ApplicationUnitCollectionInOneCategory LatitudeUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory GravityUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory DensityUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory TDSUnits { get; private set; }
        public ApplicationUnitCollectionInOneCategory LengthTimeUnits { get; private set; }

        /// <summary>
        /// Looks each id up in its category and stores the units found in CurrentApplicationUnits.
        /// It then writes their ids to the database together with the flowman unit already held,
        /// which this method leaves unchanged. Every id must exist in its category: a missing one
        /// gives null, the UnitID read below then throws NullReferenceException, nothing is saved,
        /// and the earlier selection properties are already replaced. When it returns, the result
        /// is true.
        /// </summary>
        public bool SaveApplicationUnits(int nLengthUnitID, int nDiverPressureUnitID, int nTemperatureUnitID
                                        , int nConductivityUnitID, int nAltitudeUnitID)
        {
            CurrentApplicationUnits.LengthUnit = LengthUnits.GetApplicationUnit(nLengthUnitID);
            CurrentApplicationUnits.DiverPressureUnit = DiverPressureUnits.GetApplicationUnit(nDiverPressureUnitID);
            CurrentApplicationUnits.TemperatureUnit = TemperatureUnits.GetApplicationUnit(nTemperatureUnitID);
            CurrentApplicationUnits.ConductivityUnit = ConductivityUnits.GetApplicationUnit(nConductivityUnitID);
            CurrentApplicationUnits.AltitudeUnit = AltitudeUnits.GetApplicationUnit(nAltitudeUnitID);

            m_db.SaveApplicationUnits(CurrentApplicationUnits.LengthUnit.UnitID
                                     , CurrentApplicationUnits.DiverPressureUnit.UnitID
                                     , CurrentApplicationUnits.TemperatureUnit.UnitID
                                     , CurrentApplicationUnits.ConductivityUnit.UnitID
                                     , CurrentApplicationUnits.FlowmanUnit.UnitID
                                     , CurrentApplicationUnits.AltitudeUnit.UnitID
                                     );
            return true;
        }

       
        /// <summary>
        /// Each category gets a new DataTable, because the collection keeps the table and adds the
        /// gui_name column to it. Reusing one table would make the second Columns.Add throw
        /// DuplicateNameException.
        /// </summary>
        private void LoadAllUnits()
        {
            try
            {
                DataTable dtUnitCategoryCollection = new DataTable();

                m_db.GetAllLengthUnits(dtUnitCategoryCollection);
                LengthUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllDiverPressureUnits(dtUnitCategoryCollection);
                DiverPressureUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllBarometricPressureUnits(dtUnitCategoryCollection);
                BarometricPressureUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllTemperatureUnits(dtUnitCategoryCollection);
                TemperatureUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllConductivityUnits(dtUnitCategoryCollection);
                ConductivityUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllFlowmanUnits(dtUnitCategoryCollection);
                FlowmanUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllAltitudeUnits(dtUnitCategoryCollection);
                AltitudeUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllLatitudeUnits(dtUnitCategoryCollection);
                LatitudeUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllGravityUnits(dtUnitCategoryCollection);
                GravityUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllDensityUnits(dtUnitCategoryCollection);
                DensityUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);

                dtUnitCategoryCollection = new DataTable();
                m_db.GetAllDensityUnits(dtUnitCategoryCollection);
                TDSUnits = new ApplicationUnitCollectionInOneCategory(dtUnitCategoryCollection);
            }
            catch (System.Exception)
            {
                // A bare throw keeps the original stack trace, so any data-layer error reaches the
                // constructor's caller unchanged.
                throw;
            }
        }

        /// <summary>
        /// Every id starts at -1 and is passed by ref for the data layer to fill. Any id not found
        /// in its category, such as an unchanged -1 when no row uses that value, leaves that
        /// selection property null instead of throwing.
        /// </summary>
        private void GetApplicationUnitSelections()
        {
            int lengthUnitID = -1, pressureUnitID = -1, temperatureUnitID = -1, conductivityUnitID = -1
                , flowmanUnitID = -1, altitudeID = -1, latitudeID = -1, gravityID = -1, densityID = -1, TDSID = -1;

            m_db.GetApplicationUnits(ref lengthUnitID, ref pressureUnitID, ref temperatureUnitID, ref conductivityUnitID
                                     , ref flowmanUnitID, ref altitudeID, ref latitudeID, ref gravityID, ref densityID, ref TDSID);

            CurrentApplicationUnits = new ApplicationUnitSelections
            {
                LengthUnit = LengthUnits.GetApplicationUnit(lengthUnitID),
                DiverPressureUnit = DiverPressureUnits.GetApplicationUnit(pressureUnitID),
                TemperatureUnit = TemperatureUnits.GetApplicationUnit(temperatureUnitID),
                ConductivityUnit = ConductivityUnits.GetApplicationUnit(conductivityUnitID),
                FlowmanUnit = FlowmanUnits.GetApplicationUnit(flowmanUnitID),
                AltitudeUnit = AltitudeUnits.GetApplicationUnit(altitudeID),
                LatitudeUnit = LatitudeUnits.GetApplicationUnit(latitudeID),
                GravityUnit = GravityUnits.GetApplicationUnit(gravityID),
                DensityUnit = DensityUnits.GetApplicationUnit(densityID),
                TDSUnit = TDSUnits.GetApplicationUnit(TDSID)
            };
        }

        /// <summary>
        /// Current selections: the constructor replaces them as a whole, and SaveApplicationUnits
        /// rewrites five of their properties in place.
        /// </summary>
        public ApplicationUnitSelections CurrentApplicationUnits { get; private set; }

        /// <summary>
        /// Returns false only when all five ids match the stored selections; for example, a current
        /// length id of 1 with nLengthUnitID 1 and the other four equal gives false, while
        /// nLengthUnitID 2 gives true. Each proposed id is first resolved through its category, so
        /// an id missing from its category throws NullReferenceException instead of counting as a
        /// change. The &amp;&amp; chain stops at the first difference, so the later ids are not
        /// looked up.
        /// </summary>
        public bool AreApplicationUnitsChanged(int nLengthUnitID, int nDiverPressureUnitID, int nTemperatureUnitID
                                        , int nConductivityUnitID, int nAltitudeUnitID)
        {
            if (CurrentApplicationUnits.LengthUnit.UnitID.Equals(LengthUnits.GetApplicationUnit(nLengthUnitID).UnitID)
              && CurrentApplicationUnits.DiverPressureUnit.UnitID.Equals(DiverPressureUnits.GetApplicationUnit(nDiverPressureUnitID).UnitID)
              && CurrentApplicationUnits.TemperatureUnit.UnitID.Equals(TemperatureUnits.GetApplicationUnit(nTemperatureUnitID).UnitID)
              && CurrentApplicationUnits.ConductivityUnit.UnitID.Equals(ConductivityUnits.GetApplicationUnit(nConductivityUnitID).UnitID)
              && CurrentApplicationUnits.AltitudeUnit.UnitID.Equals(AltitudeUnits.GetApplicationUnit(nAltitudeUnitID).UnitID))
            { 
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Maps a parameter type to the category that holds its units. Compensated pressure shares
        /// the diver pressure units and the integrator type shares the flowman units. A type with
        /// no case, or an id not in the chosen category, returns null.
        /// </summary>
        public ApplicationUnit GetUnitByUnitIdParameterType(int unitId, ParameterType parameterType)
        {
            ApplicationUnit unit = null;
            switch (parameterType)
            {
                case ParameterType.DiverPressure:
                    unit = DiverPressureUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Temperature:
                    unit = TemperatureUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.CompensatedPressure:
                    unit = DiverPressureUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Conductivity:
                    unit = ConductivityUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Length:
                    unit = LengthUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Altitude:
                    unit = AltitudeUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Flowman:
                    unit= FlowmanUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Intergrator:
                    unit = FlowmanUnits.GetApplicationUnit(unitId);
                    break;
                case ParameterType.Rain:
                    // Velocity is read through ?., so Rain gives null while Velocity is null
                    // instead of throwing.
                    unit = Velocity?.GetApplicationUnit(unitId);
                    break;
            }
            return unit;
        }
    }
}
