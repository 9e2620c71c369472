/*
 * Keeps the data transfer networks and the inclusion (MAC address filter) list for the business
 * layer. DxtNetworkController is the public singleton and forwards every call to one shared
 * DxtNetworkCollection. That collection gets its IDataDB from DataDBController when it is built
 * and loads both lists into cached DataTables at that point. Its other members go straight to the
 * database and rethrow DataDBException as DataBLException with a location label. DxtNetworkIdUsed
 * and DxtFilterExists read only the cached tables, so after a change in the database,
 * LoadNetworkList or LoadDxtInclusionList must run before those checks can see it.
 */
using System;
using System.Data;
using DiverOffice.DB;
using System.Windows.Forms;
using System.Collections;

namespace DiverOffice.BL
{
    /// <summary>
    /// Class for DataTransferNetwork 
    /// </summary>
    public class DxtNetwork
    {
        /// <summary>
        /// Network Constructor
        /// </summary>
        public DxtNetwork(byte[] id, string name, string string_id)
        {
            // The id array is stored as passed, not copied, so later changes the caller makes to
            // that array show through Id.
            m_id = id;
            m_name = name;
            m_string_id = string_id;
        }

        //private members.
        private byte[] m_id;
        private string m_name;
        private string m_string_id;

        #region Attributes
        // Properties.

        public byte[] Id
        {
            // Returns the stored array itself, so a caller that changes its bytes changes this
            // network's id.
            get { return m_id; }
            set { m_id = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public string string_ID
        {
            get { return m_string_id; }
            set { m_string_id = value; }
        }
        #endregion
    }

    /// <summary>
    /// Class for DataTransferNetwork collection 
    /// </summary>
    internal class  DxtNetworkCollection : IDisposable
    {
        /// <summary>
        /// Taken from DataDBController when the collection is built. Dispose disposes it and sets
        /// it to null, so a disposed collection cannot reach the database again.
        /// </summary>
        private IDataDB m_db;
        /// <summary>
        /// Cached network table, filled in the constructor and refilled by LoadNetworkList.
        /// DxtNetworkIdUsed casts its "network_id" column to int and its "network_name" column to
        /// string.
        /// </summary>
        private DataTable dtDxtNetworkList;
        /// <summary>
        /// Cached inclusion table, filled in the constructor and refilled by LoadDxtInclusionList.
        /// DxtFilterExists casts its "mac_address" column to string.
        /// </summary>
        private DataTable dtDxtInclusionList;
        /// <summary>
        /// The one shared instance. GetInstance creates it on first use and Dispose clears it, so
        /// the next GetInstance call builds a new collection with freshly loaded tables.
        /// </summary>
        private static DxtNetworkCollection dxtNetworkCollection;
        /// <summary>
        /// Releases the database handle and both tables, then clears the static instance. A
        /// disposed object should not be used again; GetInstance returns a new one instead.
        /// </summary>
        public void Dispose()
        {
                if (m_db != null)
                {
                    m_db.Dispose();
                    m_db = null;
                }

                if (dtDxtNetworkList != null)
                {
                    dtDxtNetworkList.Dispose();
                    dtDxtNetworkList = null;
                }
                if (dtDxtInclusionList != null)
                {
                    dtDxtInclusionList.Dispose();
                    dtDxtInclusionList = null;
                }

                dxtNetworkCollection = null;
        }

        /// <summary>
        /// Both tables are loaded at once here. If either load fails, the DataDBException is
        /// rethrown as DataBLException, GetInstance never stores the half-built object, and the
        /// next GetInstance call tries again.
        /// </summary>
        private DxtNetworkCollection()
        {
            try
            {
                m_db = DataDBController.GetInstance().IDataDB;
                dtDxtNetworkList = new DataTable();
                m_db.GetDxtNetworkList(dtDxtNetworkList);
            
                dtDxtInclusionList = new DataTable();
                m_db.GetDxtInclusionList(dtDxtInclusionList);

            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.DxtNetworkCollection()", ex.Message);
            }
        }

        /// <summary>
        /// Lazy creation. Every caller, including the DxtNetworkController constructor, shares the
        /// instance returned here until Dispose clears it.
        /// </summary>
        public static DxtNetworkCollection GetInstance()
        {
            if (dxtNetworkCollection == null)
            {
                dxtNetworkCollection = new DxtNetworkCollection();
            }
            return dxtNetworkCollection;
        }

        /// <summary>
        /// The result is whatever the database returns. The preset -1 never reaches the caller,
        /// because a failure throws DataBLException instead.
        /// </summary>
        public int GetDgsWakeUpSession()
        {
            int iRetVal = -1;

            try
            {
                iRetVal = m_db.GetDgsWakeUpSession();
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("GetDgsWakeUpSession()", ex.Message);
            }

            return iRetVal;
        }

        /// <summary>
        /// Returns true whenever the database call completes. A failure throws DataBLException, so
        /// this method never returns false.
        /// </summary>
        public bool SetDgsWakeUpSession(int wakeUpSession)
        {
            bool bRetVal = false;

            try
            {
                m_db.SetDgsWakeUpSession(wakeUpSession);
                bRetVal = true;
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("SetDgsWakeUpSession()", ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Same pattern as GetDgsWakeUpSession: the database value is returned, or DataBLException
        /// is thrown.
        /// </summary>
        public int GetDgsCommunicationSession()
        {
            int iRetVal = -1;

            try
            {
                iRetVal = m_db.GetDgsCommunicationSession();
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("GetDgsCommunicationSession()", ex.Message);
            }

            return iRetVal;
        }

        /// <summary>
        /// Like SetDgsWakeUpSession, this returns true on success and throws on failure; it never
        /// returns false.
        /// </summary>
        public bool SetDgsCommunicationSession(int communicationSession)
        {
            bool bRetVal = false;

            try
            {
                m_db.SetDgsCommunicationSession(communicationSession);
                bRetVal = true;
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("SetDgsCommunicationSession()", ex.Message);
            }

            return bRetVal;
        }




        /// <summary>
        /// The private helpers from here on wrap single database calls with the same exception
        /// translation. The public properties and methods further down are thin entry points to
        /// them.
        /// </summary>
        private int GetDefaultNetwork()
        {
            int iRetVal = -1;
            try
            {
                iRetVal = m_db.GetDefaultDxtNetwork();
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.GetDefaultDxtNetwork()", ex.Message);
            }

            return iRetVal;
        }

        private string GetDefaultNetworkName()
        {
            string sRetVal = "";
            try
            {
                sRetVal = m_db.GetDefaultDxtNetworkName();
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.GetDefaultNetworkName()", ex.Message);
            }

            return sRetVal;
        }

        private bool SetNetworkAsDefault(int SelectedNetworkId)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = m_db.SetNetworkAsDefault(SelectedNetworkId);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.SetNetworkAsDefault()", ex.Message);
            }

            return bRetVal;
        }

        private string GetNetworkNameById(int NetworkId)
        {
            string sRetVal = "";
            try
            {
                sRetVal = m_db.GetNetworkNameById(NetworkId);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.GetNetworkNameById()", ex.Message);
            }

            return sRetVal;
        }

        private bool DeleteNetwork(int SelectedNetworkId)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = m_db.DeleteNetwork(SelectedNetworkId);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.DeleteNetwork()", ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// The id is also passed as at least four uppercase hex digits: 255 becomes "00FF" and 4660
        /// becomes "1234". Values above 0xFFFF give more digits, and a negative id gives eight (-1
        /// becomes "FFFFFFFF").
        /// </summary>
        private bool AddNetwork(string networkName, int iNetworkId)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = m_db.AddNetwork(networkName, iNetworkId, iNetworkId.ToString("X4"));
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.AddNetwork()", ex.Message);
            }
            return bRetVal;


        }

        /// <summary>
        /// Returns the cached table itself, not a copy, so holders of this reference see the rows
        /// that LoadNetworkList refills.
        /// </summary>
        public DataTable DxtNetworkList
        {
            get
            {
                return dtDxtNetworkList;
            }
        }

        public DataTable DxtInclusionList
        {
            get
            {
                return dtDxtInclusionList;
            }
        }


        /// <summary>
        /// Each read queries the database; the default network is not cached.
        /// </summary>
        public int GetDefaultDxtNetwork
        {
            get
            {
                return this.GetDefaultNetwork();
            }
        }

        /// <summary>
        /// Each read queries the database, like GetDefaultDxtNetwork.
        /// </summary>
        public string GetDefaultDxtNetworkName
        {
            get
            {
                return this.GetDefaultNetworkName();
            }
        }

        public bool SetSelectedNetworkAsDefault(int SelectedNetworkId)
        {
            return this.SetNetworkAsDefault(SelectedNetworkId);
        }

        public string GetNetworkName(int NetworkId)
        {
            return this.GetNetworkNameById(NetworkId);
        }

        public bool DeleteSelectedNetwork(int SelectedNetworkId)
        {
            return this.DeleteNetwork(SelectedNetworkId);
        }

        /// <summary>
        /// Refills the cached network table through the database layer. Needed after
        /// CreateDxtNetwork or DeleteSelectedNetwork, so that DxtNetworkIdUsed checks the current
        /// rows.
        /// </summary>
        public void LoadNetworkList()
        {
            m_db.GetDxtNetworkList(dtDxtNetworkList);
        }


        /// <summary>
        /// Refills the cached inclusion table. Needed after adding, updating or removing a filter,
        /// so that DxtFilterExists sees the change.
        /// </summary>
        public void LoadDxtInclusionList()
        {
            m_db.GetDxtInclusionList(dtDxtInclusionList);
        }

        /// <summary>
        /// Returns true if either the id or the name is already in the cached table. For example, a
        /// new id 12 paired with an existing name still returns true. The name match is exact and
        /// case-sensitive. An empty table returns false.
        /// </summary>
        public bool DxtNetworkIdUsed(int newNetworkId, string newNetworkName)
        {
            foreach (DataRow row in dtDxtNetworkList.Rows)
            {
                if (newNetworkId == (int)row["network_id"] || newNetworkName == (string)row["network_name"])
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Adds the network in the database without checking for duplicates and without refreshing
        /// the cached table. DxtNetworkIdUsed is the check available beforehand, and
        /// LoadNetworkList is needed afterwards.
        /// </summary>
        public bool CreateDxtNetwork(string dxtNetworkName, int networkId)
        {

            return this.AddNetwork(dxtNetworkName, networkId);

        }


        #region DTX Filter

        /// <summary>
        /// An exact, case-sensitive comparison against the cached inclusion table. Filters added
        /// since the last LoadDxtInclusionList are not seen.
        /// </summary>
        public bool DxtFilterExists(string dxtFilterMacAddress)
        {

            foreach (DataRow row in dtDxtInclusionList.Rows)
            {
                if (dxtFilterMacAddress == (string)row["mac_address"])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the filter through the database. The cached inclusion table stays as it was until
        /// LoadDxtInclusionList runs.
        /// </summary>
        public bool CreateDxtFilter(string dxtFilterMacAddress)
        {

            bool bRetVal = false;
            try
            {
                bRetVal = m_db.AddDxtFilter(dxtFilterMacAddress);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.AddDxtFilter()", ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Leaves the existence check to the database rather than the cached table that
        /// DxtFilterExists uses.
        /// </summary>
        public bool CreateDxtFilterIfNotExist(string dxtFilter)
        {

            bool bRetVal = false;
            try
            {
                bRetVal = m_db.CreateDxtFilterIfNotExist(dxtFilter);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.CreateDxtFilterIfNotExist()", ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Replaces the old address with the new one in the database; the cache is not touched
        /// here.
        /// </summary>
        public bool UpdateDxtFilter(string dxtFilterOldMacAddress, string dxtFilterNewMacAddress)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = m_db.UpdateDxtFilter(dxtFilterOldMacAddress, dxtFilterNewMacAddress);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.AddDxtFilter()", ex.Message);
            }

            return bRetVal;
        }

        /// <summary>
        /// Removes the filter in the database. DxtFilterExists can still report it until the
        /// inclusion list is reloaded.
        /// </summary>
        public bool DeleteDxtFilter(string dxtFilterMacAddress)
        {
            bool bRetVal = false;
            try
            {
                bRetVal = m_db.RemoveDxtFilter(dxtFilterMacAddress);
            }
            catch (DataDBException ex)
            {
                throw new DataBLException("DxtNetworkCollection.RemoveDxtFilter()", ex.Message);
            }
            return bRetVal;
        }
        #endregion

    }

    /// <summary>
    /// Class for DataTransferNetwork controller  
    /// </summary>
    public class DxtNetworkController : System.IDisposable
    {

        #region DxtNetworkController

        /// <summary>
        /// The public singleton. GetInstance creates it, and both Dispose and
        /// DisposeInstanceIfExists clear it.
        /// </summary>
        private static DxtNetworkController m_dxtNetworkController;
        /// <summary>
        /// The same object that DxtNetworkCollection keeps in its own static field, so both
        /// singletons share the cached tables.
        /// </summary>
        private DxtNetworkCollection m_dxtNetworkCollection;

        /// <summary>
        /// Dispose the instance if it exists and set
        /// m_dxtNetworkController to null.
        /// </summary>
        public static void DisposeInstanceIfExists()
        {
            if (m_dxtNetworkController != null)
            {
                m_dxtNetworkController.Dispose();
                m_dxtNetworkController = null;
            }
        }

        /// <summary>
        /// DataTransferNetworkController internal class instance dispose method.
		/// </summary>
        public void Dispose()
        {
                // Also disposes the shared collection, which disposes the database handle and
                // clears the collection's static instance. A later GetInstance therefore rebuilds
                // both objects and reloads the lists.
                if (m_dxtNetworkCollection != null)
                {
                    m_dxtNetworkCollection.Dispose();
                    m_dxtNetworkCollection = null;
                }
            
            m_dxtNetworkController = null;
        }

        /// <summary>
        /// DataTransferNetworkController internal class constructor.
		/// </summary>
        protected DxtNetworkController()
        {
            // If the collection cannot load its tables, DataBLException comes out of GetInstance.
            // The static field stays null, so the next call tries again.
            m_dxtNetworkCollection = DxtNetworkCollection.GetInstance();

        }

        /// <summary>
        /// Lazy creation. The first call also builds the collection and loads both tables from the
        /// database.
        /// </summary>
        public static DxtNetworkController GetInstance()
        {
            if (m_dxtNetworkController == null)
            {
                m_dxtNetworkController = new DxtNetworkController();
            }
            return m_dxtNetworkController;
        }

		/// <summary>
		/// Check DXt network Id, and save it to database if id doesn't exist.
		/// </summary>
		/// <param name="networkIdSource"></param>
		/// <param name="networkId"></param>
        public void CheckNetworkIdAndSaveIfNetworkIdDoesNotExist(string networkIdSource, byte[] networkId)
		{
			// Existing ids are collected as decimal strings and compared with the decimal string
			// of the converted incoming id, which amounts to integer equality: an id of 4660
			// matches only the text "4660".
			ArrayList networkIdList = new ArrayList();

			//fill arraylist with network id in databse
			DataTable networkTable = m_dxtNetworkController.GetDxtNetworkList();
			// Reads the cached network table, so networks added elsewhere since the last
			// LoadNetworkList are not in the list.
			foreach (DataRow row in networkTable.Rows)
			{
				networkIdList.Add(Convert.ToString((int)row["network_id"]));
			}

			//compare networkid with one in datasource
			if (networkIdList.Contains(Convert.ToString(DxtController.NetworkIdByteToInt(networkId))) == false)
			{
				//save it to database
				m_dxtNetworkController.CreateDxtNetwork(networkIdSource + " (" + DxtController.NetworkIdByteToString(networkId) + ")", DxtController.NetworkIdByteToInt(networkId));
				// Reloads the cache right after the insert, so a second call with the same id
				// finds the network and does not add it again.
				m_dxtNetworkController.LoadNetworkList();
			}
		}

		/// <summary>
		/// The live cached table, shared with the collection. It is refilled in place by
		/// LoadNetworkList.
		/// </summary>
		public DataTable GetDxtNetworkList()
        {
            return m_dxtNetworkCollection.DxtNetworkList;
        }

        public DataTable GetDxtInclusionList()
        {
            return m_dxtNetworkCollection.DxtInclusionList;
        }

        /// <summary>
        /// Asks the database on every call, through the collection's property.
        /// </summary>
        public int GetDefaultDxtNetwork()
        {
            return m_dxtNetworkCollection.GetDefaultDxtNetwork;
        }

        public string GetDefaultDxtNetworkname()
        {
            return m_dxtNetworkCollection.GetDefaultDxtNetworkName;
        }

        public bool SetSelectedNetworkAsDefault(int SelectedNetworkId)
        {
            return m_dxtNetworkCollection.SetSelectedNetworkAsDefault(SelectedNetworkId);

        }

        public string GetNetworkName(int NetworkId)
        {
            return m_dxtNetworkCollection.GetNetworkName(NetworkId);
        }

        public bool DeleteSelectedNetwork(int SelectedNetworkId)
        {
            return m_dxtNetworkCollection.DeleteSelectedNetwork(SelectedNetworkId);
        }

        /// <summary>
        /// Reloads only the network table; the inclusion list needs LoadDxtInclusionList.
        /// </summary>
        public void LoadNetworkList()
        {
            m_dxtNetworkCollection.LoadNetworkList();
        }

        public void LoadDxtInclusionList()
        {
            m_dxtNetworkCollection.LoadDxtInclusionList();
        }

        /// <summary>
        /// Checks only the cached network table; see LoadNetworkList.
        /// </summary>
        public bool DxtNetworkIdUsed(int newNetworkId, string newNetworkName)
        {

            return m_dxtNetworkCollection.DxtNetworkIdUsed(newNetworkId, newNetworkName);
        }

        public bool CreateDxtNetwork(string dxtNetworkName, int networkId)
        {

            return m_dxtNetworkCollection.CreateDxtNetwork(dxtNetworkName, networkId);

        }

        #region DTX Filter
        public bool DxtFilterExists(string dxtFilterMacAddress)
        {

            return m_dxtNetworkCollection.DxtFilterExists(dxtFilterMacAddress);
        }

        public bool CreateDxtFilter(string dxtFilterMacAddress)
        {

            return m_dxtNetworkCollection.CreateDxtFilter(dxtFilterMacAddress);
        }

        public bool CreateDxtFilterIfNotExist(string dxtFilter)
        {

            return m_dxtNetworkCollection.CreateDxtFilterIfNotExist(dxtFilter);
        }

        public bool UpdateDxtFilter(string dxtFilterOldMacAddress, string dxtFilterNewMacAddress)
        {

            return m_dxtNetworkCollection.UpdateDxtFilter(dxtFilterOldMacAddress, dxtFilterNewMacAddress);
        }

        public bool DeleteDxtFilter(string dxtFilterMacAddress)
        {

            return m_dxtNetworkCollection.DeleteDxtFilter(dxtFilterMacAddress);
        }
        #endregion

        public int GetDgsWakeUpSession()
        {
            return m_dxtNetworkCollection.GetDgsWakeUpSession();
        }

        public bool SetDgsWakeUpSession(int dgsWakeUpSession)
        {
            return m_dxtNetworkCollection.SetDgsWakeUpSession(dgsWakeUpSession);
        }

        public int GetDgsCommunicationSession()
        {
            return m_dxtNetworkCollection.GetDgsCommunicationSession();
        }

        /// <summary>
        /// Forwards to SetDgsCommunicationSession on the collection: it returns true or throws.
        /// </summary>
        public bool SetCommunicationSession(int dgsCommunicationSession)
        {
            return m_dxtNetworkCollection.SetDgsCommunicationSession(dgsCommunicationSession);
        }

        #endregion
    }
}
