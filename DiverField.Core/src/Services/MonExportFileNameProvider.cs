/*
 * Builds the base name of a MON export file from up to three per-project format slots, each adding
 * the location name, a timestamp, the serial number or the compensation status, followed by an
 * underscore. GetExportFileName calls AppendFileName once per slot in order. It falls back to the
 * location name when no slot added anything, then drops the last underscore. Finally it replaces
 * characters that may not appear in a file name.
 */
using DiverField.Core.Domain;

namespace DiverField.Core.Services
{
    public class MonExportFileNameProvider
    {
        public static string GetExportFileName(string locationName, string serialNumber, bool compStatus, Project project)
        {
            string FileName = "";
            FileName = AppendFileName(FileName, project.FileNameFormatId1, locationName, serialNumber, compStatus);
            FileName = AppendFileName(FileName, project.FileNameFormatId2, locationName, serialNumber, compStatus);
            FileName = AppendFileName(FileName, project.FileNameFormatId3, locationName, serialNumber, compStatus);
            // Slot ids other than 0 to 3 add nothing, so if all three are unknown the location
            // name is used. For example, slots 2, 1, 99 with serial AB12 give AB12_, then the
            // 12-digit timestamp, then an underscore.
            if (FileName == string.Empty)
            {
                FileName = AppendFileName(FileName, 0, locationName, serialNumber, compStatus);
            }

            // Every case of AppendFileName ends with an underscore and the fallback always runs on
            // empty, so here the name is never empty and always ends with one.
            if (FileName.Substring(FileName.Length - 1, 1) == "_")
            {
                FileName = FileName.Substring(0, FileName.Length - 1);
            }

            string OneChar;
            string RetString = string.Empty;
            string FilenameInvalidChars = "\\/:*?<>|";
            for (int i = 0; i < FileName.Length; i++)
            {
                OneChar = FileName.Substring(i, 1);
                // Characters in the list, control characters below 32 and anything from 127 up
                // (which includes all non-ASCII letters) become a hyphen. For example, Well 3/A
                // becomes Well 3-A.
                if (FilenameInvalidChars.Contains(OneChar) || (OneChar[0] < 32) || OneChar[0] >= 127)
                {
                    RetString += "-";
                }
                else
                {
                    RetString += OneChar;
                }
            }

            return RetString;
        }

        private static string AppendFileName(string fileName, int fileNameFormatId, string locationName, string serialNumber, bool CompStatus)
        {
            switch (fileNameFormatId)
            {
                case 0:
                    fileName += locationName;
                    fileName += "_";
                    break;
                case 1:
                    fileName += System.DateTime.Now.ToString("yyMMddHHmmss");
                    fileName += "_";
                    break;
                case 2:
                    fileName += serialNumber;
                    fileName += "_";
                    break;
                case 3:
                    if (CompStatus)
                    {
                        fileName += CompStatusForFilename(DiverOffice.BL.AppStrings.appBuildLogCompensated);
                    }
                    else
                    {
                        fileName += CompStatusForFilename(DiverOffice.BL.AppStrings.appBuildLogUncompensated);
                    }

                    fileName += "_";
                    break;
            }

            return fileName;
        }

        private static string CompStatusForFilename(string CompStat)
        {
            // Asterisks and colons are removed and inner spaces become underscores, so the status
            // text fits the underscore-separated name.
            CompStat = CompStat.Replace("*", "");
            CompStat = CompStat.Replace(":", "");
            CompStat = CompStat.Trim();
            CompStat = CompStat.Replace(" ", "_");

            return CompStat;
        }
    }
}
