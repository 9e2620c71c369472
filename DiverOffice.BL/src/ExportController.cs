

/*
 * Keeps one shared ExportController, created lazily on the first read of Instance and reused
 * afterwards; its Settings property hands every caller the same ExportSettings object, built once
 * in the private constructor.
 */
namespace DiverOffice.BL
{
    /// <summary>
    /// Singleton holding the export settings.
    /// </summary>
    public class ExportController
    {
        #region attribute

        #region private

        private static ExportController m_exportController = null;
        private ExportSettings m_exportSettings;

        #endregion

        #endregion //attribute

        #region properties

        public static ExportController Instance
        {
            get
            {
                if (m_exportController == null)
                { m_exportController = new ExportController(); }
                return m_exportController;
            }
        }
        public ExportSettings Settings
        {
            get { return m_exportSettings; }
        }
        #endregion

        #region controller stuff

        /// <summary>
        /// Zero parameter constructor
        /// </summary>
        private ExportController()
        {
            // Uses the parameterless ExportSettings constructor, so the first Instance read also
            // reads the temporary project's folder.
            m_exportSettings = new ExportSettings();
        }
        
        #endregion // controller stuff
    }
}
