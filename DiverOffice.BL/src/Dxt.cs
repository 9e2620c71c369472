/*
 * Gives callers a single object for talking to a DiverGate over a serial link by forwarding every
 * call to an ILoggerConnection, created as a SerialConnection in the constructor. The setters and
 * the connect, disconnect and scan calls return true whenever the forwarded call returns without
 * throwing, so failures show up only as exceptions. SendCommandToDxt and EmptyComportBuffer pass
 * the connection's own results back.
 */
using System;


namespace DiverOffice.BL
{
    public class Dxt
    {
        private ILoggerConnection m_conn;

        public Dxt()
        {
            // Any exception raised while creating the serial connection is passed on to the
            // caller, and no Dxt is built.
            try
            {
                m_conn = new SerialConnection();                                       
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        public bool SetConnectedDevice(TypeOfConnectedDevice connectedDevice)
        {
            m_conn.SetConnectedDevice(connectedDevice);

            return true;
        }

        public bool SetComportTimeout(int comportTimeout)
        {
            m_conn.SetComportTimeout(comportTimeout);

            return true;
        }

        public bool SetCommunicateToDiver(bool communicateToDiver)
        {
            m_conn.SetCommunicateToDiver(communicateToDiver);

            return true;
        }
        public bool SetDxtAddress(byte[] address)
        {
            m_conn.SetDxtAddress(address);

            return true;
        }

        public bool SetDiverGateInScanningMode(bool ScanOn)
        {
            m_conn.SetDiverGateInScanningMode(ScanOn);

            return true;
        }

        /// <summary>
        /// The return value and receivedData come straight from the connection's SendAndReceive,
        /// and expectedData is passed through unchanged.
        /// </summary>
        public bool SendCommandToDxt(byte[] sendCommand, byte[] expectedData, out byte[] receivedData)
        {
            return m_conn.SendAndReceive(sendCommand, expectedData, out receivedData);
        }

        public byte[] EmptyComportBuffer()
        {
            return m_conn.EmptyComportBuffer();
        }

        public bool TerminateScanningProcess()
        {
            m_conn.TerminateScanningProcess();

            return true;
        }

        public bool DisconnectFromDiverGate()
        {
            m_conn.Disconnect();

            return true;
        }

        public bool ConnectToDiverGate()
        {
            m_conn.Connect();

            return true;
        }
    }
}
