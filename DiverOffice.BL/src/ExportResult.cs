/*
 * Holds an export's outcome as settable flags and a reason text; by default it matches the user's
 * selection but has not succeeded.
 */
namespace DiverOffice.BL
{
    public class ExportResult
    {
        #region attributes

        #region private

        private bool m_matchUserSelection = true;
        private bool m_flowMan = false;
        /// <summary>
        /// Starts empty rather than null, so Reason returns a string until a caller assigns one.
        /// </summary>
        private string m_reason = string.Empty;
        /// <summary>
        /// An untouched result therefore reads as not exported.
        /// </summary>
        private bool m_exportSuccessfully = false;

        private string m_dataSeriesInfo = string.Empty;

        #endregion

        #endregion


        #region properties
        public bool MatchUserSelection
        {
            get { return m_matchUserSelection; }
            set { m_matchUserSelection = value; }
        }
        public bool Flowman
        {
            get { return m_flowMan ; }
            set { m_flowMan = value; }
        }
        public string Reason
        {
            get { return m_reason; }
            set { m_reason = value; }
        }
        public bool ExportSuccessfully
        {
            get { return m_exportSuccessfully; }
            set { m_exportSuccessfully = value; }
        }
        #endregion
    }
}
