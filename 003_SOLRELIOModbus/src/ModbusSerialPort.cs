/*
 * Drives a Windows serial port through kernel32 calls on a raw file handle. The constructor opens
 * the port at once, with exclusive access and fixed read timeouts. Line settings go through a
 * cached DCB: the properties only edit that copy, and the device sees the edits when the outermost
 * CompleteCommStateUpdate writes it back. Read and Write are synchronous, check their buffer
 * bounds and pin the array for the native call. The purge, cancel and error-clearing helpers act
 * on the device queues directly.
 */
using System;
using System.Runtime.InteropServices;

namespace SOLRELIO.Modbus
{
    public class ModbusSerialPort : ISerialPort
    {
        #region Private variables
        /// <summary>
        /// IntPtr.Zero means closed; Read, Write, SetTimeouts and CompleteCommStateUpdate throw
        /// IOException while it holds.
        /// </summary>
        private IntPtr m_FileHandle = IntPtr.Zero;
        private string m_FileName;

        /// <summary>
        /// Seconds needed to send one character, recomputed after each successful write of the DCB.
        /// </summary>
        private float _CharacterTime;
        /// <summary>
        /// Nesting depth of Begin/Complete pairs; the DCB is read at depth 0 and written back when
        /// the count returns to 0.
        /// </summary>
        private int _CommStateUpdateLockCount;
        private bool _CommStateDirty;
        /// <summary>
        /// Cached device control block, shared by every line-setting property.
        /// </summary>
        public DCB _CommState;
        #endregion

        #region 
        /// <summary>
        /// Every import sets SetLastError, so the parameterless Win32Exception constructor used
        /// below reports the failing call's error code.
        /// </summary>
        [DllImport(@"kernel32.dll", EntryPoint = "CreateFileW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        private static extern IntPtr CreateFile(string filename, uint access, uint sharemode, uint security_attributes, uint creation, uint flags, uint template);

        [DllImport(@"kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static unsafe extern bool WriteFile(IntPtr hFile, byte* dataBuffer, uint nNumberOfBytesToWrite, out uint lpNumberOfBytesWritten, IntPtr lpOverlapped);

        [DllImport(@"kernel32.dll", EntryPoint = "ReadFile", SetLastError = true)]
        private static unsafe extern bool ReadFile(IntPtr hFile, byte* dataBuffer, uint nNumberOfBytesToRead, out uint lpNumberOfBytesRead, IntPtr lpOverlapped);

        [DllImport(@"kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport(@"kernel32.dll", EntryPoint = "SetCommTimeouts", SetLastError = true)]
        private static extern bool SetCommTimeouts(IntPtr hFile, ref SerialTimeouts lpCommTimeouts);

        [DllImport(@"kernel32.dll", EntryPoint = "GetCommTimeouts", SetLastError = true)]
        private static extern bool GetCommTimeouts(IntPtr hFile, out SerialTimeouts lpCommTimeouts);

        [DllImport(@"kernel32.dll", EntryPoint = "SetCommState", SetLastError = true)]
        private static extern bool SetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport(@"kernel32.dll", EntryPoint = "GetCommState", SetLastError = true)]
        private static extern bool GetCommState(IntPtr hFile, ref DCB lpDCB);

        [DllImport(@"kernel32.dll", EntryPoint = "EscapeCommFunction", SetLastError = true)]
        private static extern bool EscapeCommFunction(IntPtr hFile, uint dwFunc);

        [DllImport(@"kernel32.dll", EntryPoint = "PurgeComm", SetLastError = true)]
        private static extern bool PurgeComm(IntPtr hFile, uint dwFlags);

        [DllImport(@"kernel32.dll", EntryPoint = "ClearCommError", SetLastError = true)]
        private static extern bool ClearCommError(IntPtr hFile, out uint error, ref COMSTAT commStatus);

        [DllImport(@"kernel32.dll", EntryPoint = "GetLastError", SetLastError = true)]
        private static extern int GetLastError();

        #region Structures
        /// <summary>
        /// Sequential layout so the struct matches the Win32 DCB field order when marshalled to
        /// GetCommState and SetCommState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DCB
        {
            public Int32 DCBlength;
            public UInt32 BaudRate;
            /// <summary>
            /// Packs the one- and two-bit switches that the properties below read and write by
            /// shift and mask.
            /// </summary>
            public UInt32 Flags;

            public UInt16 wReserved;
            public UInt16 XonLim;
            public UInt16 XoffLim;

            public Byte ByteSize;
            public Byte Parity;
            public Byte StopBits;

            public SByte XonChar;
            public SByte XoffChar;
            public SByte ErrorChar;
            public SByte EofChar;
            public SByte EvtChar;

            public UInt16 wReserved1;

            /// <summary>
            /// Setters OR the value in without masking it, so one-bit fields accept only 0 or 1; a
            /// larger value spills into neighbouring bits.
            /// </summary>
            public UInt32 fBinary
            {
                get { return Flags & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000001)) | value;
                }
            }
            public UInt32 fParity
            {
                get { return (Flags >> 1) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000002)) | (value << 1);
                }
            }
            public UInt32 fOutxCtsFlow
            {
                get { return (Flags >> 2) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000004)) | (value << 2);
                }
            }
            public UInt32 fOutxDsrFlow
            {
                get { return (Flags >> 3) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000008)) | (value << 3);
                }
            }
            public UInt32 fDtrControl
            {
                // Two-bit field in bits 4-5. Setting 2 clears 0x30 and ORs in 0x20, and the getter
                // then returns (Flags >> 4) & 3 = 2.
                get { return (Flags >> 4) & 0X00000003; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000030)) | (value << 4);
                }
            }
            public UInt32 fDsrSensitivity
            {
                get { return (Flags >> 6) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000040)) | (value << 6);
                }
            }
            public UInt32 fTXContinueOnXoff
            {
                get { return (Flags >> 7) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000080)) | (value << 7);
                }
            }
            public UInt32 fOutX
            {
                get { return (Flags >> 8) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000100)) | (value << 8);
                }
            }
            public UInt32 fInX
            {
                get { return (Flags >> 9) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000200)) | (value << 9);
                }
            }
            public UInt32 fErrorChar
            {
                get { return (Flags >> 10) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000400)) | (value << 10);
                }
            }
            public UInt32 fNull
            {
                get { return (Flags >> 11) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00000800)) | (value << 11);
                }
            }
            public UInt32 fRtsControl
            {
                // Two-bit field in bits 12-13, handled the same way as fDtrControl.
                get { return (Flags >> 12) & 0X00000003; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00003000)) | (value << 12);
                }
            }
            public UInt32 fAbortOnError
            {
                get { return (Flags >> 14) & 0X00000001; }
                set
                {
                    Flags = (Flags & (~(UInt32)0X00004000)) | (value << 14);
                }
            }
            /// <summary>
            /// Lists the fields one per line, separated by CRLF, with a trailing CRLF.
            /// </summary>
            public override string ToString()
            {
                string s = "DCBlength: " + DCBlength;
                s += "\r\nBaudRate: " + BaudRate;
                s += "\r\nfBinary: " + fBinary;
                s += "\r\nfParity: " + fParity;
                s += "\r\nfOutxCtsFlow: " + fOutxCtsFlow;
                s += "\r\nfOutxDsrFlow: " + fOutxDsrFlow;
                s += "\r\nfDtrControl: " + fDtrControl;
                s += "\r\nfDsrSensitivity: " + fDsrSensitivity;
                s += "\r\nfTXContinueOnXoff: " + fTXContinueOnXoff;
                s += "\r\nfOutX: " + fOutX;
                s += "\r\nfInX: " + fInX;
                s += "\r\nfErrorChar: " + fErrorChar;
                s += "\r\nfNull: " + fNull;
                s += "\r\nfRtsControl: " + fRtsControl;
                s += "\r\nfAbortOnError: " + fAbortOnError;
                s += "\r\nXonLim: " + XonLim;
                s += "\r\nXoffLim: " + XoffLim;
                s += "\r\nByteSize: " + ByteSize;
                s += "\r\nParity: " + Parity;
                s += "\r\nStopBitsType: " + StopBits;
                s += "\r\nXonChar: " + XonChar;
                s += "\r\nXoffChar: " + XoffChar;
                s += "\r\nEofChar: " + EofChar;
                s += "\r\nEvtChar: " + EvtChar;
                s += "\r\n";
                return s;
            }
        }


        /// <summary>
        /// Mirrors the Win32 COMMTIMEOUTS structure; all values are in milliseconds.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SerialTimeouts
        {
            public UInt32 ReadIntervalTimeout;
            public UInt32 ReadTotalTimeoutMultiplier;
            public UInt32 ReadTotalTimeoutConstant;
            public UInt32 WriteTotalTimeoutMultiplier;
            public UInt32 WriteTotalTimeoutConstant;
            public SerialTimeouts(UInt32 r1, UInt32 r2, UInt32 r3, UInt32 w1, UInt32 w2)
            {
                ReadIntervalTimeout = r1;
                ReadTotalTimeoutMultiplier = r2;
                ReadTotalTimeoutConstant = r3;
                WriteTotalTimeoutMultiplier = w1;
                WriteTotalTimeoutConstant = w2;
            }

            public override string ToString()
            {
                string s = "ReadIntervalTimeout: " + ReadIntervalTimeout;
                s += "\r\nReadTotalTimeoutMultiplier: " + ReadTotalTimeoutMultiplier;
                s += "\r\nReadTotalTimeoutConstant: " + ReadTotalTimeoutConstant;
                s += "\r\nWriteTotalTimeoutMultiplier: " + WriteTotalTimeoutMultiplier;
                s += "\r\nWriteTotalTimeoutConstant: " + WriteTotalTimeoutConstant;
                s += "\r\n";

                return s;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct COMSTAT
        {
            /// <summary>
            /// Error and status bits come first so that the queue counts line up with the native
            /// layout.
            /// </summary>
            private UInt32 flags;
            private UInt32 cbInQue;
            private UInt32 cbOutQue;
            /// <summary>
            /// Number of received bytes waiting in the driver's input queue.
            /// </summary>
            public UInt32 CbInQue
            {
                get { return cbInQue; }
                set { cbInQue = value; }
            }
            public UInt32 CbOutQue
            {
                get { return cbOutQue; }
                set { cbOutQue = value; }
            }
        }
        #endregion

        public string FileName
        {
            get { return m_FileName; }
        }

        /// <summary>
        /// Each setter only changes the cached DCB and marks it dirty. Set these after
        /// BeginCommStateUpdate, because Begin at depth 0 reloads the DCB from the device and
        /// discards earlier edits.
        /// </summary>
        public UInt32 BaudRate
        {
            get { return _CommState.BaudRate; }
            set { _CommState.BaudRate = value; _CommStateDirty = true; }
        }
        public bool Binary
        {
            get { return _CommState.fBinary != 0; }
            set { _CommState.fBinary = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public bool ParityCheck
        {
            get { return _CommState.fParity != 0; }
            set { _CommState.fParity = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public bool OutxCtsFlow
        {
            get { return _CommState.fOutxCtsFlow != 0; }
            set { _CommState.fOutxCtsFlow = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public bool OutxDsrFlow
        {
            get { return _CommState.fOutxDsrFlow != 0; }
            set { _CommState.fOutxDsrFlow = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        /// <summary>
        /// The value goes straight into a two-bit field, so values above 3 spill over; for example,
        /// 4 shifted by 4 sets bit 6, which is fDsrSensitivity.
        /// </summary>
        public byte DtrControl
        {
            get { return (byte)_CommState.fDtrControl; }
            set { _CommState.fDtrControl = value; _CommStateDirty = true; }
        }
        public bool OutX
        {
            get { return _CommState.fOutX != 0; }
            set { _CommState.fOutX = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public bool InX
        {
            get { return _CommState.fInX != 0; }
            set { _CommState.fInX = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public bool Null
        {
            get { return _CommState.fNull != 0; }
            set { _CommState.fNull = (uint)(value ? 1 : 0); _CommStateDirty = true; }
        }
        public byte RtsControl
        {
            get { return (byte)_CommState.fRtsControl; }
            set { _CommState.fRtsControl = value; _CommStateDirty = true; }
        }
        public byte ByteSize
        {
            get { return _CommState.ByteSize; }
            set { _CommState.ByteSize = value; _CommStateDirty = true; }
        }
        public byte Parity
        {
            get { return _CommState.Parity; }
            set { _CommState.Parity = value; _CommStateDirty = true; }
        }
        public byte StopBits
        {
            get { return _CommState.StopBits; }
            set { _CommState.StopBits = value; _CommStateDirty = true; }
        }
        #endregion

        public bool IsClosed
        {
            // True when the handle is Zero, which holds after Close or a failed Open.
            get { return m_FileHandle.ToInt32() <= 0; }
        }

        #region Control Lines
        /// <summary>
        /// Write-only. Throws Win32Exception when EscapeCommFunction fails.
        /// </summary>
        public bool Dtr
        {
            set
            {
                //SETDTR : CLRDTR
                if (!EscapeCommFunction(m_FileHandle, (uint)(value ? 5 : 6)))
                    throw new System.ComponentModel.Win32Exception();
            }
        }
        public bool Rts
        {
            set
            {
                //SETRTS : CLRRTS
                if (!EscapeCommFunction(m_FileHandle, (uint)(value ? 3 : 4)))
                    throw new System.ComponentModel.Win32Exception();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Only the outermost call reads the device's DCB. On success it marks the cache dirty, so
        /// the matching Complete writes it back even when nothing was changed. The count rises even
        /// if the read failed.
        /// </summary>
        public bool BeginCommStateUpdate()
        {
            bool success = true;
            if (_CommStateUpdateLockCount == 0)
            {
                success = GetCommState(m_FileHandle, ref _CommState);
                if (success) _CommStateDirty = true;
            }
            _CommStateUpdateLockCount++;
            return success;
        }
        /// <summary>
        /// Returns false without touching the device when no Begin is pending. Nested calls only
        /// decrement, and the write happens once the depth returns to 0.
        /// </summary>
        public bool CompleteCommStateUpdate()
        {
            if (m_FileHandle == IntPtr.Zero)
                throw new System.IO.IOException("Invalid handle. Port is not opened");

            bool success = true;
            if (_CommStateUpdateLockCount == 0)
                return false;
            _CommStateUpdateLockCount--;
            if (_CommStateUpdateLockCount == 0 && _CommStateDirty)
            {
                success = SetCommState(m_FileHandle, ref _CommState);
                if (success)
                {
                    //bytelength with 1 start bit + 8 data bits + 1 parity bit + 2 stop bits
                    int bytelength = (1 + _CommState.ByteSize) + (_CommState.Parity == 0 ? 0 : 1) + (_CommState.StopBits == 0 ? 1 : 2);
                    // At 9600 baud, 11 bits give about 0.001146 seconds. BaudRate 0 gives positive
                    // infinity here, since float division does not throw.
                    _CharacterTime = ((float)bytelength) / (float)_CommState.BaudRate;
                }
            }
            return success;
        }
        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Rejects null or empty names, adds the device namespace prefix (e.g. COM3 becomes
        /// \\.\COM3) and opens the port before returning.
        /// </summary>
        public ModbusSerialPort(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            if (fileName == string.Empty)
                throw new ArgumentException("fileName should not empty", "fileName");

            m_FileName = fileName;
            if (!m_FileName.StartsWith(@"\\.\")) m_FileName = @"\\.\" + m_FileName;
            Open();
        }        
        #endregion

        #region Internal/external methods
        internal void Open()
        {
            m_FileHandle = CreateFile(
                m_FileName,
                0xC0000000, //Read|Write
                0, //Exclusive access
                0, //No security inherit
                3, //Open existing
                0, //No creation attribute
                0); //No template file

            // CreateFile signals failure with -1. The handle is reset to Zero so that IsClosed and
            // the open checks treat the port as closed.
            if (m_FileHandle.ToInt64() == -1L)
            {
                m_FileHandle = IntPtr.Zero;
                throw new System.ComponentModel.Win32Exception();
            }

            //setting the com port timeout duration
            SetTimeouts(uint.MaxValue, uint.MaxValue, 257, 0, 0);
        }

        /// <summary>
        /// Replaces all five timeouts at once.
        /// </summary>
        public void SetTimeouts(UInt32 ReadIntervalTimeout, UInt32 ReadTotalTimeoutMultiplier, UInt32 ReadTotalTimeoutConstant, UInt32 WriteTotalTimeoutMultiplier, UInt32 WriteTotalTimeoutConstant)
        {
            if (m_FileHandle == IntPtr.Zero)
                throw new System.IO.IOException("Invalid handle. Port is not opened");

            SerialTimeouts CommTimeouts = new SerialTimeouts(ReadIntervalTimeout,
            ReadTotalTimeoutMultiplier,
            ReadTotalTimeoutConstant,
            WriteTotalTimeoutMultiplier,
            WriteTotalTimeoutConstant);
            SetCommTimeouts(m_FileHandle, ref CommTimeouts);
        }
        /// <summary>
        /// Reads the current timeouts first, so the other four values are kept.
        /// </summary>
        public void SetReadIntervalTimeout(UInt32 ReadIntervalTimeout)
        {
            if (m_FileHandle == IntPtr.Zero)
                throw new System.IO.IOException("Invalid handle. Port is not opened");

            SerialTimeouts CommTimeouts; GetCommTimeouts(m_FileHandle, out CommTimeouts);
            CommTimeouts.ReadIntervalTimeout = ReadIntervalTimeout;
            SetCommTimeouts(m_FileHandle, ref CommTimeouts);
        }
        /// <summary>
        /// After this, Read, Write and SetTimeouts throw IOException until a new instance is
        /// created.
        /// </summary>
        public void Close()
        {
            CloseHandle(m_FileHandle);
            m_FileHandle = IntPtr.Zero;
            m_FileName = null;
        }
        public bool PurgeRead()
        {
            return PurgeComm(m_FileHandle, 8); //RXCLEAR
        }
        public bool PurgeWrite()
        {
            return PurgeComm(m_FileHandle, 4); //TXCLEAR
        }
        /// <summary>
        /// Always returns true; the results of the two purges are dropped.
        /// </summary>
        public bool Purge()
        {
            PurgeRead(); PurgeWrite();
            return true;
        }

        /// <summary>
        /// Clears the device error state, which can otherwise block further transfers, then aborts
        /// pending operations and empties both queues. Both results are discarded.
        /// </summary>
        public void ClearPath()
        {
            uint dwErrorFlags;
            COMSTAT cs = new COMSTAT();
            bool bRet = ClearCommError(m_FileHandle, out dwErrorFlags, ref cs);            
            bRet = PurgeComm(m_FileHandle, 15); //TXABORT|RXABORT|TXCLEAR|RXCLEAR
        }

        public bool CancelRead()
        {
            return PurgeComm(m_FileHandle, 2); //RXABORT
        }
        public bool CancelWrite()
        {
            return PurgeComm(m_FileHandle, 1); //TXABORT
        }
        public bool CancelAll()
        {
            // Always returns true, whatever the two cancels report.
            CancelRead(); CancelWrite();
            return true;
        }

        //READ pulling method
        public virtual unsafe int Read(byte[] buffer, int index, int count)
        {
            // Index must fall inside the buffer and index + count must not pass its end. With a
            // 10-byte buffer, index 8 and count 3 give 11 and are rejected, and index 10 is
            // rejected even when count is 0.
            if (m_FileHandle == IntPtr.Zero)
                throw new System.IO.IOException("Invalid handle. Port is not opened");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length == 0)
                throw new ArgumentException("buffer should not empty", "buffer");
            if (index < 0 || buffer.Length <= index)
                throw new ArgumentOutOfRangeException("index out of range", "index");
            if (count < 0 || count > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient count", "count");
            if (index + count > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient memory", "buffer");
            UInt32 nNumberOfBytesRead = 0;

            //Read does not change buffer's address in memory
            fixed (byte* pBuffer = buffer)
            {
                if (!ReadFile(m_FileHandle, pBuffer + index, (uint)count, out nNumberOfBytesRead, IntPtr.Zero))
                    throw new System.ComponentModel.Win32Exception();
                // May be fewer than count, or 0, when the read timeout set in Open runs out first.
                return (int)nNumberOfBytesRead;
            }
        }

        /// <summary>
        /// ClearCommError is used for its COMSTAT output; it also resets the device error flags as
        /// a side effect.
        /// </summary>
        public int ReadBufferQueueLength()
        {
            uint dwErrorFlags;
            COMSTAT cs = new COMSTAT();
            ClearCommError(m_FileHandle, out dwErrorFlags, ref cs);
            return (int)cs.CbInQue;            
        }

        //WRITE nonpulling method
        public unsafe void Write(byte[] buffer, int offset, int count)
        {
            // Applies the same bound checks as Read, with offset in place of index.
            if (m_FileHandle == IntPtr.Zero)
                throw new System.IO.IOException("Invalid handle. Port is not opened");
            if (buffer == null)
                throw new ArgumentNullException("buffer");
            if (buffer.Length == 0)
                throw new ArgumentException("buffer should not empty", "buffer");
            if (offset < 0 || buffer.Length <= offset)
                throw new ArgumentOutOfRangeException("offset out of range", "offset");
            if (count < 0 || count > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient count", "count");
            if (offset + count > buffer.Length)
                throw new ArgumentOutOfRangeException("insufficient memory", "buffer");
            UInt32 nNumberOfBytesWritten = 0;

            //Write does not change buffer's offset in memory
            fixed (byte* pBuffer = buffer)
            {
                // Throws Win32Exception when WriteFile fails; the count of bytes written is not
                // passed back to the caller.
                if (!WriteFile(m_FileHandle, pBuffer + offset, (uint)count, out nNumberOfBytesWritten, IntPtr.Zero))
                    throw new System.ComponentModel.Win32Exception();
            }
        }
        #endregion
    }
}
