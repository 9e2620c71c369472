// Stand-in for OpenNETCF.Desktop.Communication (the RAPI/ActiveSync library, not served):
// a Windows CE field device (Diver-Pocket) whose file system is a folder on this machine.
// The folder is named by the environment variable RAPI_DEVICE_ROOT; without it no device is present.
// Only the members that DiverOffice.BL calls.
using System;
using System.IO;

namespace OpenNETCF.Desktop.Communication
{
    public delegate void ActiveHandler();

    public delegate void DisconnectHandler();

    public class ActiveSync
    {
        public event ActiveHandler Active;

        // The stand-in's device stays while the program runs: nothing raises Disconnect.
        public event DisconnectHandler Disconnect;

        internal void RaiseActive()
        {
            Active?.Invoke();
        }
    }

    public class RAPI : IDisposable
    {
        private readonly string m_deviceRoot;

        public RAPI()
        {
            m_deviceRoot = Environment.GetEnvironmentVariable("RAPI_DEVICE_ROOT");
            ActiveSync = new ActiveSync();
        }

        public ActiveSync ActiveSync { get; }

        public bool DevicePresent => !string.IsNullOrEmpty(m_deviceRoot) && Directory.Exists(m_deviceRoot);

        public void Connect(bool waitForInit)
        {
            if (!DevicePresent)
            {
                throw new IOException("No device connected");
            }

            ActiveSync.RaiseActive();
        }

        public void CopyFileFromDevice(string localFileName, string remoteFileName, bool overwrite)
        {
            File.Copy(DevicePath(remoteFileName), localFileName, overwrite);
        }

        public bool DeviceFileExists(string remoteFileName)
        {
            return DevicePresent && File.Exists(DevicePath(remoteFileName));
        }

        public void DeleteDeviceFile(string remoteFileName)
        {
            File.Delete(DevicePath(remoteFileName));
        }

        // The stand-in holds no connection to release.
        public void Dispose()
        {
        }

        private string DevicePath(string remoteFileName)
        {
            var relative = remoteFileName.Replace('\\', Path.DirectorySeparatorChar).TrimStart(Path.DirectorySeparatorChar);
            return Path.Combine(m_deviceRoot ?? string.Empty, relative);
        }
    }
}
