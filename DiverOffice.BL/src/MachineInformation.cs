/*
 * Finds the COM ports of connected USB reading units and checks free disk space, through a single
 * shared instance. Port lookups read the SERIALCOMM device map from the registry. For reading
 * units, each port is also matched against Windows PnP entities through WMI, which picks a
 * descriptor from a static VID/PID table and stores it in GetUsbReadingUnit. Results are cached:
 * DiverGateRemoved and ReadingUnitRemoved start true, a lookup clears its flag, and later calls
 * return the cached port until a caller sets the flag again. GetUsbReadingUnit holds whatever the
 * most recent lookup assigned.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace DiverOffice.BL
{
    public class MachineInformation : IDisposable
    {
        private const string DIVERGATEID = "VID_0525&PID_A4A7";
        /// <summary>
        /// Minimum free bytes for HasEnoughSpace; fewer than 10,000,000 available bytes counts as
        /// not enough.
        /// </summary>
        private const uint LIMIT = 10000000;

        //readingunit VID&PID is VID_0403+PID_C4A1
         private const string READINGUNITWITHBAROSENSORID = "VID_0403+PID_C4A1";
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE that lists serial devices; the value names are
        /// device names and the values are COM port names.
        /// </summary>
        private const string SERIALCOMM = @"HARDWARE\DEVICEMAP\SERIALCOMM";

        /// <summary>
        /// Created on the first GetInstance call and then reused.
        /// </summary>
        private static MachineInformation m_machineInformation;

        private string m_currentDiverGatePortName = string.Empty;

        private string m_currentReadingUnitPortName = string.Empty;

        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern int GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        public bool DiverGateRemoved { get; set; } = true;

        public bool ReadingUnitRemoved { get; set; } = true;

        /// <summary>
        /// GetUSBReadingUnitComPort reads this only when USBPortSelected is false.
        /// </summary>
        public string SelectedPortName { get; set; } = "COM0";

        public int SelectedPortNumber { get; set; } = -1;

        public bool USBPortSelected { get; set; } = true;

        private MachineInformation()
        {
        }

        public UsbReadingUnit GetUsbReadingUnit { get; private set; }

        public static MachineInformation GetInstance()
        {
            if (m_machineInformation == null)
            {
                m_machineInformation = new MachineInformation();
            }

            return m_machineInformation;
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion

        public string[] GetAllSerialPorts()
        {
            var portNames = SerialPort.GetPortNames();
            return portNames;
        }

        /// <summary>
        /// On a rescan, the last registry value whose name contains USBSER wins. If none does, the
        /// previously cached port (empty at first) is returned. The DiverGate descriptor is
        /// assigned whether or not a port was found.
        /// </summary>
        public string GetDiverGateComPort()
        {
            var port = m_currentDiverGatePortName;
            if (DiverGateRemoved)
            {
                var ser = Registry.LocalMachine.OpenSubKey(SERIALCOMM);
                var valueNames = ser?.GetValueNames() ?? new string[0];

                foreach (var valueName in valueNames)
                {
                    if (valueName.Contains("USBSER"))
                    {
                        port = ser.GetValue(valueName).ToString();
                    }
                }

                ser?.Dispose();

                GetUsbReadingUnit = new UsbReadingUnit
                {
                    VidPid = DIVERGATEID,
                    PartNo = "AS345",
                    Type = TypeOfReadingUnit.DiverGate
                };
                m_currentDiverGatePortName = port;
                DiverGateRemoved = false;
            }

            return port;
        }

        /// <summary>
        /// With USBPortSelected false, SelectedPortName is returned directly, and neither the cache
        /// nor GetUsbReadingUnit is touched.
        /// </summary>
        public string GetUSBReadingUnitComPort()
        {
            var currentPort = m_currentReadingUnitPortName;
            var portNames = new List<string>();
            if (!USBPortSelected)
            {
                currentPort = SelectedPortName;
                return currentPort;
            }

            if (ReadingUnitRemoved)
            {
                var ser = Registry.LocalMachine.OpenSubKey(SERIALCOMM);
                var valueNames = ser?.GetValueNames() ?? new string[0];

                foreach (var valueName in valueNames)
                {
                    // The SER test also matches names containing USBSER, so this list can include
                    // ports that GetDiverGateComPort also picks up.
                    if (valueName.Contains("VCP") || valueName.Contains("SER"))
                    {
                        portNames.Add(ser.GetValue(valueName).ToString());
                    }
                }

                ser?.Dispose();

                // The first table entry is the fallback descriptor when no PnP entity identifies
                // the port.
                currentPort = SetUsbReadingUnit(currentPort, portNames, m_usbReadingUnitList[0]);
                m_currentReadingUnitPortName = currentPort;
                ReadingUnitRemoved = false;
            }

            return currentPort;
        }

        /// <summary>
        /// Checks space on the root of the given path; lpFreeBytesAvailable is the number of bytes
        /// available to the calling user.
        /// </summary>
        public bool HasEnoughSpace(string strFolderName)
        {
            var driveLetter = Path.GetPathRoot(strFolderName);
            ulong freeBytesAvailable;
            ulong totalNumberOfBytes;
            ulong totalNumberOfFreeBytes;
            GetDiskFreeSpaceEx(driveLetter, out freeBytesAvailable, out totalNumberOfBytes, out totalNumberOfFreeBytes);
            if (freeBytesAvailable < LIMIT)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns "COMx" when no ports were found. Otherwise, for each candidate port it finds a
        /// PnP entity whose lowercased Caption contains the port in parentheses, e.g. "(com3)". It
        /// then extracts a VID/PID with either pattern from DeviceID and looks it up in
        /// m_usbReadingUnitList. The first known match sets GetUsbReadingUnit and returns that
        /// port. If no caption matches any port, currentPort is returned with the default
        /// descriptor set.
        /// </summary>
        private string SetUsbReadingUnit(string currentPort, List<string> portNames,
            UsbReadingUnit defaultReadingUnit)
        {
            if (!portNames.Any())
            {
                return "COMx";
            }

            GetUsbReadingUnit = defaultReadingUnit;
            var regexFtdiUsbIdentifier = @"VID_0403\+PID_[A-F0-9]{4}";
            var regexTiUsbIdentifier = @"VID_2047&PID_0AB9";
            using (var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity"))
            for (var i = 0; i < portNames.Count; i++)
            {
                // The WMI query runs again for every candidate port, and each result set is
                // disposed after its scan.
                using (var results = searcher.Get())
                foreach (var mo in results.OfType<ManagementObject>())
                {
                    if (mo["Caption"]?.ToString().ToLower().Contains("(" + portNames[i].ToLower() + ")") ?? false)
                    {
                        var matchFtdi = Regex.Match(mo["DeviceID"].ToString(), regexFtdiUsbIdentifier,
                            RegexOptions.IgnoreCase);
                        var matchTexasInstruments = Regex.Match(mo["DeviceID"].ToString(), regexTiUsbIdentifier,
                            RegexOptions.IgnoreCase);
                        var usbReadingUnitList = m_usbReadingUnitList
                            .Where(usb => usb.VidPid.Equals(matchFtdi.Value) ||
                                          usb.VidPid.Equals(matchTexasInstruments.Value)).ToList();
                        if (usbReadingUnitList.Count > 0)
                        {
                            GetUsbReadingUnit = usbReadingUnitList[0];
                        }
                        else
                        {
                            // An unknown VID/PID on the last candidate port throws
                            // CommunicationExceptionInvalidPort. On earlier ports, continue moves
                            // on to the next PnP entity in that port's scan.
                            if (i >= portNames.Count - 1)
                            {
                                throw new CommunicationExceptionInvalidPort(
                                    "(010)::SetUsbReadingUnit(string currentPort, List<string> portNames, UsbReadingUnit defaultReadingUnit)");
                            }

                            continue;
                        }

                        return portNames[i];
                    }
                }
            }

            return currentPort;
        }

        /// <summary>
        /// Known adapters by VID/PID, in lookup order: the first entry whose VidPid equals an
        /// extracted identifier wins, and entry 0 is the fallback. Matching is plain string
        /// equality, so each entry keeps the '+' or '&amp;' separator exactly as the regexes
        /// capture it.
        /// </summary>
        private static readonly List<UsbReadingUnit> m_usbReadingUnitList = new List<UsbReadingUnit>(new[]
        {
            new UsbReadingUnit {VidPid = "VID_0403+PID_6001", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_C4A0", PartNo = "AS330", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_2047&PID_0AB9", PartNo = "AS330", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit
            {
                VidPid = READINGUNITWITHBAROSENSORID, PartNo = "AS346",
                Type = TypeOfReadingUnit.InterfaceCableWithBaroSensor
            },
            new UsbReadingUnit
            {
                VidPid = "VID_0403+PID_C4A4", PartNo = "AS327",
                Type = TypeOfReadingUnit.InterfaceCable
            },
            new UsbReadingUnit {VidPid = "VID_0403+PID_0232", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_6010", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_8372", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_6001", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_6007", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_6008", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = "VID_0403+PID_6009", PartNo = "AS***", Type = TypeOfReadingUnit.ReadingUnit},
            new UsbReadingUnit {VidPid = DIVERGATEID, PartNo = "AS345", Type = TypeOfReadingUnit.DiverGate}
        });
    }
}
