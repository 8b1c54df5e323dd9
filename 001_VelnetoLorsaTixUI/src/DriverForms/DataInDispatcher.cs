/*
 * Opens one connection to a given address and port, then reads exact-sized blocks of bytes from it
 * until it is closed. Start creates and connects the socket only if none is held. ReceiveData
 * needs that socket and blocks until the requested count has arrived. Stop, which the finalizer
 * also runs, closes the socket and clears the field so Start can connect again.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.UI.DriverForms
{
    [ComVisible(true)]

    public class DataInDispatcher
    {
        ~DataInDispatcher()
        {
            Stop();
        }

        public bool Start(string a_strAddress, string a_strPort)
        {
            // A second Start while connected returns true without comparing the address or port
            // with the open connection.
            if (m_ossocket != null) return true;

            if (a_strAddress == null || a_strAddress == "")
            {
            OsLog.WriteMessage("No address");
            return false;
            }

            if (a_strPort == null || a_strPort == "")
            {
                OsLog.WriteMessage("No port");
                return false;
            }

            m_ossocket = new OsSocket();
            
            if (m_ossocket == null)
            {
                OsLog.WriteMessage("Failed to new OsSocket");
                return false;
            }

            if (m_ossocket.Connect(a_strAddress, a_strPort) != OsStatus.OsSts.Success)
            {
                OsLog.WriteMessage("Can't connect to the socket "+a_strAddress+":"+a_strPort);
                // Clearing the field on a failed connect lets a later Start try again and makes
                // ReceiveData refuse to run.
                m_ossocket = null;
                return false;
            }

            return true;
        }

        public void Stop()
        {
            if (m_ossocket != null)
            {
                m_ossocket.Close();
                // Nulling the field lets a later Start open a fresh connection, and a second Stop
                // does nothing.
                m_ossocket = null;
            }
        }

        public byte[] ReceiveData(int a_iByteCount)
        {
            if (m_ossocket == null)
            {
                OsLog.WriteMessage("Must call Start before RecieveData");
                return null;
            }

            if (a_iByteCount < 0)
            {
                OsLog.WriteMessage("Byte count to receive is negative");
                return null;
            }

            // A count of zero gives an empty array at once, since the loop below ends before any
            // read.
            byte[] bytearray = new byte[a_iByteCount];

            if (bytearray == null)
            {
                OsLog.WriteMessage("Failed to allocated data buffer");
                return null;
            }

            int iOffset = 0;

            while (iOffset != a_iByteCount)
            {
                int iReceivedByteCount = 0;

                // Each read asks for at most 131072 bytes; e.g. 300000 bytes are requested as
                // 131072, 131072 and 36928, and a short read is made up on the next pass.
                int iBytesToSend = 131072;
                if (iBytesToSend > a_iByteCount - iOffset) iBytesToSend = a_iByteCount - iOffset;

                // The number of bytes actually read comes back through the ref argument and may be
                // less than requested.
                OsStatus.OsSts ossts = m_ossocket.Read(bytearray, iOffset, iBytesToSend, ref iReceivedByteCount, -1);

                if (ossts != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("Failed to read...");
                    // A failed read ends the whole process with exit code -88 instead of returning
                    // to the caller.
                    System.Environment.Exit(-88);
                }

                iOffset += iReceivedByteCount;

            }

            return bytearray;

        }

        OsSocket m_ossocket = null;

    }
}
