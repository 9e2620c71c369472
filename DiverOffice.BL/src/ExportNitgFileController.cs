using System.IO;

namespace DiverOffice.BL
{
    /// <summary>
    /// Controller for exporting NITG files.
    /// </summary>
    public class ExportNitgFileController
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ExportNitgFileController() { }

        private static ExportNitgFileController m_exportNitgFileController;

        /// <summary>
        /// Singleton instance of ExportNitgFileController.
        /// </summary>
        /// <returns></returns>
        public static ExportNitgFileController GetInstance()
        {
            if (m_exportNitgFileController == null)
            {
                m_exportNitgFileController = new ExportNitgFileController();
            }
            return m_exportNitgFileController;
        }

        /// <summary>
        /// check and create defautl(subexport) folder for text export.
        /// </summary>
        /// <param name="rootName"></param>
        /// <returns></returns>
        public string CheckDirectory(string rootName)
        {
            if (!Directory.Exists(rootName))
            {
                Directory.CreateDirectory(rootName);
            }

            string dataFolder = rootName + "NITG" + Path.DirectorySeparatorChar;

            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }

            return dataFolder;
        }

        /// <summary>
        /// Create a NITG file
        /// </summary>
        /// <param name="dataSeries">The dataSeries to be exported as NITG file.</param>
        /// <param name="exportSettings">Exporting settings for Data Series.</param>
        /// <param name="fileName">Name of the file to be exported as.</param>
        /// <returns></returns>
        public bool CreateNITGFile(DataSeries dataSeries, ExportSettings exportSettings, string fileName)
        {
            try
            {
                string folder = CheckDirectory(exportSettings.ExportFolder);
                string name = folder + fileName + ".NITG";
                int index = 1;
                while (System.IO.File.Exists(name))
                {
                    name = folder + fileName + "_" + index.ToString() + ".NITG";
                    index++;
                }

                string locationName = dataSeries.LocationInformation.Name;
                var exportNitgFile = new ExportNitgFile();
                string contents = exportNitgFile.CreateNITGContent(dataSeries, exportSettings);

                var file = new StreamWriter(name);
                file.Write(contents);
                file.Close();

                return true;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }
    }
}
