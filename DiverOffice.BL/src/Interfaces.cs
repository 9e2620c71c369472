/*
 * Declares four interfaces: a CSV column modifier (name, value conversion, type); a logger
 * connection with settings, connect, disconnect and three SendAndReceive overloads; a progress
 * sink; and a COM-exposed project creator.
 */
using System;
using System.Runtime.InteropServices;

namespace DiverOffice.BL
{
    public interface ICsvModifier
    {
        string ColumnName();
        object GetData(object inputData);
        Type GetDataType();
    }

    public interface ILoggerConnection
    {
        void SetLoggerTypeId(int typeID);
        DxtController.DiverType GetDxtDiverType();
        TypeOfConnectedDevice GetConnectedDevice();
        UsbReadingUnit GetUsbReadingUnit();
        void SetDxtDiverType(DxtController.DiverType diverType);
        void SetConnectedDevice(TypeOfConnectedDevice connectedDevice);
        void SetUsbReadingUnit(UsbReadingUnit usbReadingUnit);
        void SetComportTimeout(int comportTimeout);
        void SetCommunicateToDiver(bool communicateToDiver);
        void SetDxtAddress(byte[] dxtAddress);
        bool Connect();
        void Disconnect();
        bool ConnectForDataDownload(Baudrate baudRate);
        void TerminateScanningProcess();
        void SetDiverGateInScanningMode(bool scanOn);
        /// <summary>
        /// Only this overload reports success. It takes a raw command and expected bytes, while the
        /// string overloads take an expected length and return bytes or text through out.
        /// </summary>
        bool SendAndReceive(byte[] bytesCommand, byte[] expectedData, out byte[] obytesReceived);
        void SendAndReceive(string strCommand, int nExpectedDataLength, out byte[] obytesReceived);
        void SendAndReceive(string strCommand, int nExpectedDataLength, out string ostrReceived);
        byte[] EmptyComportBuffer();
    }

    public interface IProgressBar
    {
        void Increment(int value, string description);
        void SetMaxValue(int value);
    }

    /// <summary>
    /// Dual interface: COM clients can call through IDispatch or the vtable, and DispId fixes
    /// CreateProjectDHO at dispatch id 1.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IProjectController
    {
        [DispId(1)]
        bool CreateProjectDHO(string dbConnectionStr, string strProjectName);
    }
}
