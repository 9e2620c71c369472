using System.IO;
using System.Text;

namespace DiverOffice.BL
{
    /// <summary>
    /// Gives a folder its own icon and tip in the Windows shell through a desktop.ini file.
    /// </summary>
    public class FolderIcon
    {
        public FolderIcon(string folderPath)
        {
            FolderPath = folderPath;
        }

        public string FolderPath { get; }

        public void CreateFolderIcon(string iconFile, string infoTip)
        {
            string iniFile = Path.Combine(FolderPath, "desktop.ini");

            File.WriteAllLines(iniFile, new[]
            {
                "[.ShellClassInfo]",
                "IconResource=" + iconFile + ",0",
                "InfoTip=" + infoTip
            }, Encoding.Unicode);

            File.SetAttributes(iniFile, File.GetAttributes(iniFile) | FileAttributes.Hidden | FileAttributes.System);

            // The shell reads desktop.ini only in a folder marked read-only or system; system keeps the folder writable.
            DirectoryInfo folder = new DirectoryInfo(FolderPath);
            folder.Attributes |= FileAttributes.System;
        }
    }
}
