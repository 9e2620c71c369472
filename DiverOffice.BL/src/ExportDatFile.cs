using System;
using System.IO;

namespace DiverOffice.BL
{
    public class ExportDatFile
    {
        public event ProcessingEventHandler Downloading;
        FileStream fileStream = null;

        public string Filename { get; private set; }

        public void DeleteFile()
        {
            try
            {
                fileStream?.Dispose();
                File.Delete(Filename);
            }
            catch (Exception) {}
        }

        /// <summary>
        /// Export a byte array to a file with a specified name.
        /// </summary>
        /// <param name="baseDirectory">The base directory where the export file is stored in a directory called DAT. If needed DAT directory is created.
        /// Function will never overwrite an existing file.</param>
        /// <param name="fileName">The file name to use</param>
        /// <param name="datFile">The byte array to write in the file</param>
        /// <returns>The complete filename  that is written returns empty string if file already exists</returns>
        public string Export(string baseDirectory, string fileName, byte[] datFile)
        {
            const string datDir = "DAT";
            string fileDir = Path.Combine(baseDirectory, datDir);
            string fileToSave = Path.Combine(fileDir, fileName);

            try
            {
                if (Directory.Exists(fileDir) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    catch (Exception e)
                    {
                        throw new CustomBLException(String.Format(AppStrings.appNoWriteAccessToFolder, baseDirectory), e);
                    }
                }
                if (File.Exists(fileToSave))
                {
                    return string.Empty;
                }
                File.WriteAllBytes(fileToSave, datFile);
            }
            catch (Exception e)
            {
                if (e is CustomBLException)
                { throw new CustomBLException(fileDir + " \n " + e.Message, e); }
                throw;
            }

            return fileToSave;
        }

        /// <summary>
        /// Write the specified DAT data to the already open DAT file
        /// </summary>
        /// <param name="datData">Byte array with DAT data</param>
        /// <param name="nSize">Number of bytes to write</param>
        /// <returns>True if successful</returns>
        public bool ExportDatWriteData(byte[] datData, int nSize)
        {
            fileStream.Write(datData, 0, nSize);
            return true;
        }

        /// <summary>
        /// Opens and existing files in append mode
        /// </summary>
        /// <param name="strFileName"></param>
        /// <returns>File opens successfully</returns>
        public bool ExportFileAppend(string strFileName)
        {
            bool bSuccess = false;
            try
            {
                fileStream = File.Open(strFileName, FileMode.Append);
                bSuccess = true;
            }
            catch (Exception e)
            {
                _ = e.Message;
                if (e is CustomBLException)
                { throw e; }
            }
            finally
            {
                if (!bSuccess)
                {
                    fileStream?.Close();
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Creates a new file by the name fileRoot.DAT in a DAT directory under the specificed baseDirctory.
        /// If file already exists a new name is created with fileRoot_(n).DAT where n is an increasing number
        /// starting from 1.
        /// </summary>
        /// <param name="baseDirectory">The base directory where the export file is stored in a directory called DAT. If needed DAT directory is created</param>
        /// <param name="fileRoot">The root name of the file to be created</param>
        /// <returns>Returns the name/path of the file that was created</returns>
        public string ExportFileBegin(string baseDirectory, string fileRoot)
        {
            bool bSuccess = false;
            const string datDir = "DAT";
            string fileDir = "";
            string fileToSave = "";

            try
            {
                fileDir = Path.Combine(baseDirectory, datDir);
                fileToSave = Path.Combine(fileDir, fileRoot + "." + datDir);

                if (Directory.Exists(fileDir) == false)
                {
                    try
                    {
                        Directory.CreateDirectory(fileDir);
                    }
                    catch (Exception e)
                    {
                        throw new CustomBLException(String.Format(AppStrings.appNoWriteAccessToFolder, baseDirectory), e);
                    }
                }

                int nRunningNumber = 1;
                while (File.Exists(fileToSave))
                {                    
                    fileToSave = Path.Combine(fileDir, string.Format("{0}_{1}.{2}", fileRoot, nRunningNumber, datDir));
                    ++nRunningNumber;
                }

                fileStream = File.Create(fileToSave);
                this.Filename = fileToSave;

                bSuccess = true;
            }
            catch (CustomBLException e)
            {
                throw new CustomBLException(fileDir + " \n " + e.Message, e);
            }
            catch (Exception e)
            {
                throw new System.ArgumentException(e.Message, "[020] " + fileRoot, e.InnerException);
            }
            finally
            {
                if (!bSuccess)
                {
                    fileStream?.Close();
                }
            }

            return fileToSave;
        }

        /// <summary>
        /// Close the currently open export DAT file
        /// </summary>
        /// <returns>True if successful</returns>
        public bool ExportFileEnd()
        {
            fileStream?.Close();
            return true;
        }
    }
}
