using System;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
	[ComVisible(true)]
    public class OsRingBuffer
    {
        #region "constants"

        private const byte bRING_BUFFER_VERSION_MAJOR = 1;
        private const byte bRING_BUFFER_VERSION_MINOR = 1;
        private const int i32MAXSIZE = Int32.MaxValue;

        #endregion

        #region "structures"

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct RingBufferHeaderMemory
        {
            public byte bVersionMajor;
            public byte bVersionMinor;
            public int i32Size;
            public int i32FreeSpace;
            public int i32OffsetWriter;
            public int i32OffsetReader;
            public byte bWriteCounter;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] abReserved;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] abUserArea;
        };

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct RingBufferHeaderData
        {
            public int i32Bytes;
            public int i32BytesRead;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] abReserved;
        };

        #endregion

        #region "private data"

        //object sizes
        private int m_i32HeaderSizeMemory;
        private int m_i32HeaderSizeData;
        private int m_i32UserAreaSize;
        private static int ms_i32UserAreaSize = 64;

        //tools
        private OsMem m_osmem;
        private IntPtr m_ipMemory;

        //data
        private bool m_blWriter;
        private byte m_bWriteCounter;
        private RingBufferHeaderMemory m_ringbufferheadermemory;
        private RingBufferHeaderData m_ringbufferheaderdata;

        #endregion

        #region "construction/destruction"

        public OsRingBuffer()
        {
            //object sizes
            m_i32HeaderSizeMemory = OsMem.SizeOf(typeof(RingBufferHeaderMemory));
            m_i32HeaderSizeData = OsMem.SizeOf(typeof(RingBufferHeaderData));
            m_i32UserAreaSize = ms_i32UserAreaSize;

            //init variables
            m_bWriteCounter = 0;

            //create tools
            m_osmem = new OsMem();

            //init variables
            m_ipMemory = IntPtr.Zero;
        }

        ~OsRingBuffer()
        {
            //make sure memory is closed
            Close();
        }

        public int BufferOverhead()
        {
            //return the overhead
            return (m_i32HeaderSizeMemory + m_i32HeaderSizeData);
        }

        public int AvailableBytes()
        {
            //check parameters
            if (m_ipMemory == IntPtr.Zero || 
                m_blWriter == true)
            {
                OsLog.WriteMessage("memory not created/connected OR not setup as reader");
                return 0;
            }

            //read the memory header
            ReadRingBufferHeaderMemory();
            if (IsDataHeaderValid() == false)
            {
                return 0;
            }

            //read the reader header
            ReadRingBufferHeaderDataReader();

            //determine the bytes available to be read
            return m_ringbufferheaderdata.i32Bytes - m_ringbufferheaderdata.i32BytesRead;
        }

        #endregion

        #region "public functions"

        public OsStatus.OsSts Create(string a_strFile, bool a_blWriter, int a_i32Size)
        {
            //check to see if already created
            if (m_ipMemory != IntPtr.Zero ||
                String.IsNullOrEmpty(a_strFile) == true)
            {
                OsLog.WriteMessage("memory already created or connected to");
                return OsStatus.OsSts.Fail;
            }

            //check requested size
            if (a_i32Size > i32MAXSIZE - BufferOverhead())
            {
                OsLog.WriteMessage("requested size too large");
                return OsStatus.OsSts.Fail;
            }

            //determine the real size
            int i32Size = RoundUp(a_i32Size) + BufferOverhead();

            //recreate the tool if it was released by a close
            if (m_osmem == null)
            {
                m_osmem = new OsMem();
            }

            //create the memory
            m_ipMemory = m_osmem.SharedAlloc(OsMem.OsSharedAlloc.CreateNewTemp, a_strFile, (uint)i32Size, 0, (uint)i32Size, OsMem.OsSharedLock.Never);
            if (m_ipMemory == IntPtr.Zero)
            {
                OsLog.WriteMessage("unable to create the memory");
                return OsStatus.OsSts.Fail;
            }

            //lock the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                //close the memory
                Close();

                //return result
                OsLog.WriteMessage("unable to lock memory");
                return OsStatus.OsSts.Fail;
            }

            //read the header
            ReadRingBufferHeaderMemory();

            //init the header
            m_ringbufferheadermemory.bVersionMajor = bRING_BUFFER_VERSION_MAJOR;
            m_ringbufferheadermemory.bVersionMinor = bRING_BUFFER_VERSION_MINOR;
            m_ringbufferheadermemory.i32Size = i32Size;
            m_ringbufferheadermemory.i32FreeSpace = i32Size - m_i32HeaderSizeMemory;
            if (a_blWriter == true)
            {
                m_ringbufferheadermemory.i32OffsetWriter = m_i32HeaderSizeMemory;
            }
            else
            {
                m_ringbufferheadermemory.i32OffsetReader = m_i32HeaderSizeMemory;
            }
            m_ringbufferheadermemory.bWriteCounter = 0;

            //write the header
            WriteRingBufferHeaderMemory();

            //unlock the memory
            m_osmem.SharedUnlock();

            //store the settings
            m_blWriter = a_blWriter;

            //show we are good to go
            if (a_blWriter == true)
            {
                OsLog.WriteDebugMessage("created as a writer process");
            }
            else
            {
                OsLog.WriteDebugMessage("created as a reader process");
            }

            //return result
            return OsStatus.OsSts.Success;
        }
        
        public OsStatus.OsSts Connect(string a_strFile, bool a_blWriter)
        {
            //check to see if already connected
            if (m_ipMemory != IntPtr.Zero ||
                String.IsNullOrEmpty(a_strFile) == true)
            {
                OsLog.WriteMessage("memory already created or connected to");
                return OsStatus.OsSts.Fail;
            }

            //recreate the tool if it was released by a close
            if (m_osmem == null)
            {
                m_osmem = new OsMem();
            }

            //map a view of file
            m_ipMemory = m_osmem.SharedAlloc(OsMem.OsSharedAlloc.Open, a_strFile, 0, 0, 0, OsMem.OsSharedLock.Never);
            if (m_ipMemory == IntPtr.Zero)
            {
                //close the memory
                Close();

                //return result
                OsLog.WriteMessage("unable to map view of file");
                return OsStatus.OsSts.Fail;
            }

            //lock the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                Close();
                OsLog.WriteDebugMessage("memory is currently locked, need to retry");
                return OsStatus.OsSts.Busy;
            }

            //initialize the header
            InitRingBufferHeaderMemory();

            //read the header
            ReadRingBufferHeaderMemory();

            //check the version information
            if (m_ringbufferheadermemory.bVersionMajor > bRING_BUFFER_VERSION_MAJOR)
            {
                Close();
                OsLog.WriteMessage("version number not compatible");
                return OsStatus.OsSts.Fail;
            }
            else if (m_ringbufferheadermemory.bVersionMajor == bRING_BUFFER_VERSION_MAJOR)
            {
                //update the object sizes
                m_i32HeaderSizeMemory = OsMem.SizeOf(typeof(RingBufferHeaderMemory));
                m_i32HeaderSizeData = OsMem.SizeOf(typeof(RingBufferHeaderData));
                m_i32UserAreaSize = ms_i32UserAreaSize;
            }
            else
            {
                Close();
                OsLog.WriteMessage("version number not compatible");
                return OsStatus.OsSts.Fail;
            }

            //attatch as a reader or writer
            if (a_blWriter == true)
            {
                if (m_ringbufferheadermemory.i32OffsetWriter != 0)
                {
                    Close();
                    OsLog.WriteMessage("writer process is already in use");
                    return OsStatus.OsSts.Fail;
                }
                m_ringbufferheadermemory.i32OffsetWriter = m_i32HeaderSizeMemory;
            }
            else
            {
                if (m_ringbufferheadermemory.i32OffsetReader != 0)
                {
                    Close();
                    OsLog.WriteMessage("reader process is already in use");
                    return OsStatus.OsSts.Fail;
                }
                m_ringbufferheadermemory.i32OffsetReader = m_i32HeaderSizeMemory;
            }

            //write the header
            WriteRingBufferHeaderMemory();

            //unlock the memory
            m_osmem.SharedUnlock();

            //store the settings
            m_blWriter = a_blWriter;

            //show we are good to go
            if (a_blWriter == true)
            {
                OsLog.WriteDebugMessage("connected as a writer process");
            }
            else
            {
                OsLog.WriteDebugMessage("connected as a reader process");
            }

            //return result
            return OsStatus.OsSts.Success;
        }

        public OsStatus.OsSts Write(byte[] a_abData, int a_i32Offset, int a_i32Size, ref int a_pi32Bytes)
        {
            //check to see if all set up
            if (m_ipMemory == IntPtr.Zero ||
                m_blWriter == false ||
                a_abData == null ||
                a_i32Size == 0)
            {
                OsLog.WriteMessage("memory not created/connected OR not setup as writer");
                return OsStatus.OsSts.Fail;
            }

            //determine if we need we have exclusive access to the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                OsLog.WriteDebugMessage("memory is currently locked, need to retry");
                return OsStatus.OsSts.Busy;
            }

            //initialize headers
            InitRingBufferHeaderData();

            //read the memory header
            ReadRingBufferHeaderMemory();

            //get where we need to start looking
            IntPtr ipData = (IntPtr)((Int64)m_ipMemory + m_ringbufferheadermemory.i32OffsetWriter);

            //determine if we have enough room at the end to hold the data header
            if (((Int64)ipData + m_i32HeaderSizeData) > ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
            {
                //update the available size
                m_ringbufferheadermemory.i32FreeSpace -= (m_ringbufferheadermemory.i32Size - m_ringbufferheadermemory.i32OffsetWriter);

                //since no, then move us to the start of the data area
                m_ringbufferheadermemory.i32OffsetWriter = m_i32HeaderSizeMemory;
                ipData = (IntPtr)((Int64)m_ipMemory + m_i32HeaderSizeMemory);
            }

            //move us past the data header since our data pointer currently points to the header
            ipData = (IntPtr)((Int64)ipData + m_i32HeaderSizeData);

            //check to se if we have enough space to store at least 1 byte
            if (m_ringbufferheadermemory.i32FreeSpace < (m_i32HeaderSizeData + RoundUp(1)))
            {
                //unlock the memory
                m_osmem.SharedUnlock();

                //we need to retry
                OsLog.WriteDebugMessage("not enough free space, need to retry");
                return OsStatus.OsSts.NoData;
            }

            //determine the size that can currently be stored in the buffer
            int i32Size = a_i32Size;
            if (i32Size > (m_ringbufferheadermemory.i32FreeSpace - m_i32HeaderSizeData))
            {
                i32Size = m_ringbufferheadermemory.i32FreeSpace - m_i32HeaderSizeData;
            }

            //determine if the data will wrap in the memory block
            int i32First = 0;
            if (((Int64)ipData + i32Size) > ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
            {
                //get the amount of data that fits to the end of the buffer
                i32First = (int)((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size - (Int64)ipData);

                //write the data to the memory
                OsMem.Cpy(ipData, 0, a_abData, a_i32Offset, i32First);

                //move the data pointer to the start
                ipData = (IntPtr)((Int64)m_ipMemory + m_i32HeaderSizeMemory);
            }

            //write the remaining data to the memory block
            OsMem.Cpy(ipData, 0, a_abData, a_i32Offset + i32First, i32Size - i32First);

            //update the header
            m_ringbufferheaderdata.i32Bytes = i32Size;

            //move the pointer past the data stored in the memory
            ipData = (IntPtr)((Int64)ipData + RoundUp(i32Size - i32First));

            //determine if we went past the end
            if ((Int64)ipData >= ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
            {
                ipData = (IntPtr)((Int64)m_ipMemory + m_i32HeaderSizeMemory);
            }

            //write properties back to memory
            WriteRingBufferHeaderDataWriter();

            //update properties
            m_ringbufferheadermemory.i32FreeSpace -= m_i32HeaderSizeData;
            m_ringbufferheadermemory.i32FreeSpace -= RoundUp(i32Size);
            m_ringbufferheadermemory.i32OffsetWriter = (int)((Int64)ipData - (Int64)m_ipMemory);
            m_ringbufferheadermemory.bWriteCounter++;

            //write properties back to memory
            WriteRingBufferHeaderMemory();

            //unlock the memory
            m_osmem.SharedUnlock();

            //return the bytes written
            OsLog.WriteDebugMessage("wrote " + i32Size + " bytes to memory");
            if (a_pi32Bytes.Equals(null) == false) { a_pi32Bytes = i32Size; }
            return OsStatus.OsSts.Success;
        }

        public OsStatus.OsSts Read(byte[] a_abData, int a_i32Offset, int a_i32Size, ref int a_pi32Bytes, ref int a_pi32BytesLeft)
        {
            //check to see if all set up
            if (m_ipMemory == IntPtr.Zero ||
                m_blWriter == true ||
                a_abData == null || 
                a_i32Size == 0)
            {
                OsLog.WriteMessage("memory not created/connected OR not setup as reader");
                return OsStatus.OsSts.Fail;
            }

            //check the write counter
            ReadRingBufferHeaderMemory();
            if (m_ringbufferheadermemory.bWriteCounter == m_bWriteCounter &&
                IsDataHeaderValid() == false)
            {
                //no new data
                return OsStatus.OsSts.NoData;
            }

            //determine if we need we have exclusive access to the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                OsLog.WriteDebugMessage("memory is currently locked, need to retry");
                return OsStatus.OsSts.Busy;
            }

            //read the memory header
            ReadRingBufferHeaderMemory();

            //read the data header
            ReadRingBufferHeaderDataReader();

            //get where we need to start looking
            IntPtr ipData = (IntPtr)((Int64)m_ipMemory + m_ringbufferheadermemory.i32OffsetReader + m_i32HeaderSizeData + m_ringbufferheaderdata.i32BytesRead);

            //determine if the data is really valid
            if (IsDataHeaderValid() == false ||
                m_ringbufferheaderdata.i32Bytes == 0)
            {
                //unlock the memory
                m_osmem.SharedUnlock();

                //nothing to read
                OsLog.WriteDebugMessage("no data to read");
                return OsStatus.OsSts.NoData;
            }

            //make sure our data pointer is valid
            if ((Int64)ipData >= ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
            {
                ipData = (IntPtr)((Int64)ipData - m_ringbufferheadermemory.i32Size + m_i32HeaderSizeMemory);
            }

            //determine the size of the data that can be read
            int i32Size = m_ringbufferheaderdata.i32Bytes - m_ringbufferheaderdata.i32BytesRead;
            if (i32Size > a_i32Size)
            {
                i32Size = a_i32Size;
            }

            //determine if the data will wrap in the memory block
            int i32First = 0;
            if (((Int64)ipData + i32Size) > ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
            {
                //get the amount of data that fits to the end of the buffer
                i32First = (int)((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size - (Int64)ipData);

                //read the data from the memory
                OsMem.Cpy(a_abData, a_i32Offset, ipData, 0, i32First);

                //move the data pointer to the start
                ipData = (IntPtr)((Int64)m_ipMemory + m_i32HeaderSizeMemory);
            }

            //read the remaining data from the memory block
            OsMem.Cpy(a_abData, a_i32Offset + i32First, ipData, 0, i32Size - i32First);

            //update the header
            m_ringbufferheaderdata.i32BytesRead += i32Size;

            if (m_ringbufferheaderdata.i32BytesRead == m_ringbufferheaderdata.i32Bytes)
            {
                //determine the offset to the next position to write
                i32First = m_i32HeaderSizeData + RoundUp(m_ringbufferheaderdata.i32Bytes);

                //move the pointer past the data read from the memory
                ipData = (IntPtr)((Int64)m_ipMemory + m_ringbufferheadermemory.i32OffsetReader + i32First);
                if ((Int64)ipData >= ((Int64)m_ipMemory + m_ringbufferheadermemory.i32Size))
                {
                    ipData = (IntPtr)((Int64)ipData - m_ringbufferheadermemory.i32Size + m_i32HeaderSizeMemory);
                }

                //initialize properties
                InitRingBufferHeaderData();

                //write properties back to memory
                WriteRingBufferHeaderDataReader();

                //update properties
                m_ringbufferheadermemory.i32FreeSpace += i32First;
                m_ringbufferheadermemory.i32OffsetReader = (int)((Int64)ipData - (Int64)m_ipMemory);

                //write properties back to memory
                WriteRingBufferHeaderMemory();

                //check to see if we are all done
                i32First = 0;

                //increment the write counter
                m_bWriteCounter++;
            }
            else
            {
                //write properties back to memory
                WriteRingBufferHeaderDataReader();

                //check to see if we are all done
                i32First = m_ringbufferheaderdata.i32Bytes - m_ringbufferheaderdata.i32BytesRead;
            }

            //unlock the memory
            m_osmem.SharedUnlock();

            //return the bytes read
            OsLog.WriteDebugMessage("read " + i32Size + " bytes from memory");
            if (a_pi32Bytes.Equals(null) == false) { a_pi32Bytes = i32Size; }
            if (a_pi32BytesLeft.Equals(null) == false) { a_pi32BytesLeft = i32First; }
            return OsStatus.OsSts.Success;
        }

        public void Close()
        {
            //make sure memory is open
            if (m_ipMemory == IntPtr.Zero)
            {
                return;
            }

            //free the shared memory
            if(m_osmem != null)
            {
                m_osmem.Free();
                m_osmem = null;
            }

            //change to show nothing is open
            m_ipMemory = IntPtr.Zero;
        }

        public int UserAreaSize()
        {
            return m_i32UserAreaSize;
        }
        
        public OsStatus.OsSts UserAreaWrite(object a_objectData, int a_i32Size, ref int a_pi32Bytes)
        {
            //check to see if all set up
            if (m_ipMemory == IntPtr.Zero)
            {
                OsLog.WriteMessage("memory not created/connected");
                return OsStatus.OsSts.Fail;
            }

            //determine if we need we have exclusive access to the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                OsLog.WriteDebugMessage("memory is currently locked, need to retry");
                return OsStatus.OsSts.Busy;
            }

            //read the memory header
            ReadRingBufferHeaderMemory();

            //determine the number of byets to write to the buffer
            int i32Size = a_i32Size;
            if (i32Size > m_i32UserAreaSize)
            {
                i32Size = m_i32UserAreaSize;
            }

            //write the user area
            OsMem.Cpy(m_ringbufferheadermemory.abUserArea, a_objectData, i32Size);

            //write the header
            WriteRingBufferHeaderMemory();

            //unlock the memory
            m_osmem.SharedUnlock();

            //return the number of bytes written
            OsLog.WriteDebugMessage("wrote " + i32Size + " bytes to user area");
            if (a_pi32Bytes.Equals(null) == false) { a_pi32Bytes = i32Size; }
            return OsStatus.OsSts.Success;
        }
        
        public OsStatus.OsSts UserAreaRead(ref object a_pobjectData, Type a_typeData, ref int a_pi32Bytes)
        {
            //check to see if all set up
            if (m_ipMemory == IntPtr.Zero)
            {
                OsLog.WriteMessage("memory not created/connected");
                return OsStatus.OsSts.Fail;
            }

            //determine if we need we have exclusive access to the memory
            if (m_osmem.SharedLock() != OsMem.OsSharedLock.Success)
            {
                OsLog.WriteDebugMessage("memory is currently locked, need to retry");
                return OsStatus.OsSts.Busy;
            }

            //read the memory header
            ReadRingBufferHeaderMemory();

            //determine the number of bytes to read from buffer
            int i32Size = OsMem.SizeOf(a_typeData);
            if (i32Size > m_i32UserAreaSize)
            {
                i32Size = m_i32UserAreaSize;
            }

            //read the user area
            a_pobjectData = OsMem.StructureRead(a_typeData, m_ringbufferheadermemory.abUserArea, 0);

            //unlock the memory
            m_osmem.SharedUnlock();

            //return the number of bytes read
            OsLog.WriteDebugMessage("read " + i32Size + " bytes from user data");
            if (a_pi32Bytes.Equals(null) == false) { a_pi32Bytes = i32Size; }
            if (a_pobjectData != null)
            {
                return OsStatus.OsSts.Success;
            }
            return OsStatus.OsSts.Fail;
        }
        
        #endregion
        
        #region "private functions"

        private bool IsDataHeaderValid()
        {
            //check to see if any data has been written
            if (m_ringbufferheadermemory.i32OffsetWriter != m_ringbufferheadermemory.i32OffsetReader)
            {
                return true;
            }

            //check to see if any persial data filled is there
            if(m_ringbufferheadermemory.i32FreeSpace < (m_ringbufferheadermemory.i32Size - m_i32HeaderSizeMemory))
            {
                return true;
            }

            //not a valid header
            return false;
        }

        private void InitRingBufferHeaderMemory()
        {
            //initialize the structure
            m_ringbufferheadermemory = new RingBufferHeaderMemory();
            m_ringbufferheadermemory.abUserArea = new byte[m_i32UserAreaSize];
        }

        private void InitRingBufferHeaderData()
        {
            //initialize the structure
            m_ringbufferheaderdata = new RingBufferHeaderData();
        }

        private void ReadRingBufferHeaderMemory()
        {
            //read the structure
            m_ringbufferheadermemory = (RingBufferHeaderMemory)OsMem.StructureRead(typeof(RingBufferHeaderMemory), m_ipMemory, 0);
        }

        private void ReadRingBufferHeaderDataReader()
        {
            if (m_ringbufferheadermemory.i32OffsetReader + m_i32HeaderSizeData > m_ringbufferheadermemory.i32Size)
            {
                //update the available size
                m_ringbufferheadermemory.i32FreeSpace += (m_ringbufferheadermemory.i32Size - m_ringbufferheadermemory.i32OffsetReader);

                //since no, then move us to the start of the data area
                m_ringbufferheadermemory.i32OffsetReader = m_i32HeaderSizeMemory;
            }

            //read the structure
            m_ringbufferheaderdata = (RingBufferHeaderData)OsMem.StructureRead(typeof(RingBufferHeaderData), m_ipMemory, m_ringbufferheadermemory.i32OffsetReader);
        }
        
        private void WriteRingBufferHeaderMemory()
        {
            //write the structure
            OsMem.StructureWrite(m_ipMemory, 0, m_ringbufferheadermemory);
        }

        private void WriteRingBufferHeaderDataReader()
        {
            //write the structure
            OsMem.StructureWrite(m_ipMemory, m_ringbufferheadermemory.i32OffsetReader, m_ringbufferheaderdata);
        }

        private void WriteRingBufferHeaderDataWriter()
        {
            //write the structure
            OsMem.StructureWrite(m_ipMemory, m_ringbufferheadermemory.i32OffsetWriter, m_ringbufferheaderdata);
        }

        private int RoundUp(int a_i32Size)
        {
            return (((a_i32Size + 7) / 8) * 8);
        }
        
        #endregion
    }
}
