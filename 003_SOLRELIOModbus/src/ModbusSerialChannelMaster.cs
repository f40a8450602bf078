/*
 * Drives one request at a time over a serial port. Run takes a request from GetNextRequest, writes
 * its bytes, reads reply bytes into _DataBuffer and hands them to the derived parser until it
 * reports Completed or Error, then retries or answers the caller. Initialize must run before
 * Connect, which applies the line settings Initialize stored and then calls Startup. Reply bytes
 * lie in _DataBuffer: _FrameStart to _ProcessCursorPosition is the parsed frame, and
 * _CurrentPosition marks the end of what was read. GetFrameData cuts the frame from there for both
 * the answer and the traffic log.
 */
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

using System;
using System.Threading;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Modbus serial master (base of the RTU and ASCII channels) that runs a single request state
    /// machine: Ready, Send, Receive, Retry and Completed. The derived channel frames requests
    /// (PreProcessRequest) and parses replies (ProcessIncomingData).
    /// The port is a ModbusSerialPort unless the connection property SERIAL_PORT_TYPE names
    /// another ISerialPort class (built with the port name).
    /// </summary>
    public abstract class ModbusSerialChannelMaster : ModbusChannelBase, IChannel
    {
        #region Members

        /// <summary>
        /// Created in Connect, so it stays null until a Connect gets that far; Shutdown checks for
        /// this.
        /// </summary>
        protected ISerialPort _SerialPort;
        protected string _PortName;
        /// <summary>
        /// 9600 unless BAUDRATE is given; parity and stop bits stay 0 (none, one) unless given.
        /// </summary>
        protected UInt32 _BaudRate = 9600;
        protected byte _Parity;
        protected byte _StopBits;
        /// <summary>
        /// Message of the last exception Connect caught, passed on as the diagnostic's Data.
        /// </summary>
        private string _ExceptionMessage = string.Empty;

        #endregion

        #region Constructor

        public ModbusSerialChannelMaster() { }
        public ModbusSerialChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Initializes the serial channel: PORT, and BAUDRATE, PARITY and STOP_BITS (Win32 DCB
        /// values: parity 0 none, 1 odd, 2 even; stop bits 0 one, 2 two) where given.
        /// </summary>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
            // A missing PORT key throws here, before any port setting is read.
            Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", "PORT");

            _PortName = _ConnectionProperties.GetFailSafeString("PORT");
            if (_ConnectionProperties.ContainsKey("BAUDRATE"))
            {
                // Convert.ToUInt32 throws on text that is not a number, so a bad BAUDRATE fails
                // Initialize rather than Connect.
                _BaudRate = Convert.ToUInt32(_ConnectionProperties["BAUDRATE"]);
            }
            if (_ConnectionProperties.ContainsKey("PARITY"))
            {
                // Takes the DCB code as text; for example, "2" gives even parity, and a value
                // above 255 throws.
                _Parity = Convert.ToByte(_ConnectionProperties["PARITY"]);
            }
            if (_ConnectionProperties.ContainsKey("STOP_BITS"))
            {
                _StopBits = Convert.ToByte(_ConnectionProperties["STOP_BITS"]);
            }
        }

        /// <summary>
        /// Opens and sets up the port, then starts the master.
        /// </summary>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            // Starts as Bad and turns Good only once every step in the try has run; the catch
            // replaces it with code 5101.
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Bad;
            try
            {
                string portType = _ConnectionProperties.GetFailSafeString("SERIAL_PORT_TYPE");
                // The named type must implement ISerialPort and have a constructor taking the port
                // name; otherwise Activator or the cast throws into the catch below.
                _SerialPort = string.IsNullOrEmpty(portType)
                    ? new ModbusSerialPort(_PortName)
                    : (ISerialPort)Activator.CreateInstance(TypeLoader.LoadType(portType), _PortName);
                // The line settings are applied together between BeginCommStateUpdate and
                // CompleteCommStateUpdate.
                _SerialPort.BeginCommStateUpdate();
                _SerialPort.BaudRate = _BaudRate;
                // Eight data bits are fixed; no property changes them.
                _SerialPort.ByteSize = 8;
                _SerialPort.Parity = _Parity;
                _SerialPort.StopBits = _StopBits;
                _SerialPort.CompleteCommStateUpdate();
                _SerialPort.Purge();
                Startup();
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            catch (Exception ex)
            {
                _ExceptionMessage = ex.Message;
                // A failure in any step, Startup included, is reported as the port not being open,
                // with the connection properties and exception message attached.
                diagnosticInfo = new DiagnosticInfo(new StatusCode(5101), Namespace.Connection, SerialPortErrors.SerialPortNotOpen,
                    string.Format("Could not open serial port {0}.", _PortName));
                diagnosticInfo.PropertyString = NamedProperties.ToString(_ConnectionProperties);
                diagnosticInfo.Data = _ExceptionMessage;
            }
            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Running function for the serial channel
        /// </summary>
        protected override void Run()
        {
            try
            {
                // Stays true until the loop ends; Shutdown closes the port only once this is
                // false.
                _IsRunning = true;

                var CurrStatus = FrameProcessStatus.None;

                // Each pass handles one state and breaks, so StopMaster is checked between steps;
                // a request still in progress when it is set gets no answer from this loop.
                while (!StopMaster)
                {
                    switch (_SendState)
                    {
                        case ModbusMasterRequestState.None:
                            {
                                // Clears the error code so each request starts from 0.
                                this._SendState = ModbusMasterRequestState.Ready;
                                this._ErrorCode = (StatusCode)0;
                                break;
                            }
                        case ModbusMasterRequestState.Ready:
                            {
                                // With no request waiting the state stays Ready, and the next pass
                                // asks again.
                                CurrentRequest = GetNextRequest();
                                if (CurrentRequest != null)
                                {
                                    this._SendState = ModbusMasterRequestState.Send;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Send:
                            {
                                try
                                {
                                    // A new traffic record for each attempt, so each retry is
                                    // logged with its own request and response.
                                    this._CurrTrafficData = new IOBuffer();
                                    Send();
                                    // The timeout is measured from here, after Send has returned,
                                    // including its Delay.
                                    this._ResponseFrame = new ModbusFrame();
                                    this._Timer.Start(this._TimeoutPeriod);
                                    this._SendState = ModbusMasterRequestState.Receive;
                                }
                                catch (Exception)
                                {
                                    // A write failure ends the request at once with code 5101,
                                    // without retries.
                                    var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
                                    Result.Response.DiagnosticInfo = new DiagnosticInfo(5101);
                                    Result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                    this._ErrorCode = (StatusCode)5101;
                                    this._SendState = ModbusMasterRequestState.Completed;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Receive:
                            {
                                // Once the timer expires the request goes to Retry, even if part
                                // of a frame has arrived.
                                if (!this._Timer.IsExpired)
                                {
                                    try
                                    {
                                        // With nothing to read the loop sleeps 5 ms and looks
                                        // again on the next pass.
                                        if (_SerialPort.ReadBufferQueueLength() > 0)
                                        {
                                            _CurrentPosition += ReadAvailableData();
                                            do
                                            {
                                                // The parser is called repeatedly until it reports
                                                // Error or Completed; between calls, NotEnoughData
                                                // waits 5 ms for more bytes.
                                                CurrStatus = this.ProcessIncomingData();

                                                if (CurrStatus == FrameProcessStatus.NotEnoughData)
                                                {
                                                    Thread.Sleep(5);
                                                    if (_SerialPort.ReadBufferQueueLength() <= 0)
                                                    {
                                                        // No new bytes came: leave the inner loop with the
                                                        // state still Receive, so the next pass waits under
                                                        // the same timer.
                                                        break;
                                                    }
                                                    else if (_CurrentPosition >= _DataBuffer.Length)
                                                    {
                                                        // The buffer is full but the frame is unfinished, so
                                                        // the attempt counts as failed.
                                                        CurrStatus = FrameProcessStatus.Error;
                                                    }
                                                    else
                                                    {
                                                        _CurrentPosition += ReadAvailableData();
                                                    }
                                                }
                                            }
                                            while (CurrStatus != FrameProcessStatus.Error &&
                                                    CurrStatus != FrameProcessStatus.Completed);

                                            if (CurrStatus == FrameProcessStatus.Completed)
                                            {
                                                this._SendState = ModbusMasterRequestState.Completed;
                                            }

                                            if (CurrStatus == FrameProcessStatus.Error)
                                            {
                                                // A parse error is handled like a timeout: the
                                                // request is sent again while retries remain.
                                                this._SendState = ModbusMasterRequestState.Retry;
                                            }
                                        }
                                        else
                                        {
                                            Thread.Sleep(5);
                                        }
                                    }
                                    catch (Exception Err)
                                    {
                                        Log.Error("Error while reading from serial port " + Err.Message);
                                        // A read exception ends the request with 5101, without
                                        // retries.
                                        this._ErrorCode = (StatusCode)5101;
                                        this._SendState = ModbusMasterRequestState.Completed;
                                    }
                                }
                                else
                                {
                                    this._SendState = ModbusMasterRequestState.Retry;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Retry:
                            {
                                var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
                                // Each resend raises RetryCount by one; with NumberOfRetry 2 and
                                // RetryCount starting at 0, the request is sent at most three
                                // times.
                                if (Result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                                {
                                    // The failed attempt's bytes are logged as invalid before the
                                    // next Send replaces the traffic record.
                                    this.SetIOBufferResponse(false);
                                    Result.RetryCount++;
                                    this._ErrorCode = (StatusCode)0;
                                    Thread.Sleep(CurrentRequest.RetryDelay);
                                    this._SendState = ModbusMasterRequestState.Send;
                                }
                                else
                                {
                                    this._SendState = ModbusMasterRequestState.Completed;
                                    // Once retries run out the status is Timeout, whether the last
                                    // attempt timed out or failed to parse.
                                    _ErrorCode = (StatusCode)(int)ModbusStatusCode.Timeout;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Completed:
                            {
                                // Every path ends here, errors included; the response is logged as
                                // valid and the caller is answered, then None readies the loop for
                                // the next request.
                                SetIOBufferResponse();
                                Respond();
                                this._SendState = ModbusMasterRequestState.None;
                                break;
                            }
                    }
                }

                Log.Info("Modbus Channel on " + _PortName + " is closed");
            }
            catch (Exception Exe)
            {
                Log.Error("Exception Captured", Exe);
            }

            // Reached after StopMaster or an exception that escaped the loop; clearing the flag
            // first lets Shutdown close the port.
            this._IsRunning = false;

            Shutdown();
        }

        /// <summary>
        /// Shutdown the Channel
        /// </summary>
        public override void Shutdown()
        {
            // Called from outside and at the end of Run; while the loop still runs the port stays
            // open, and Run's own call to Shutdown closes it.
            base.Shutdown();
            try
            {
                // The port is closed once the master has left its loop, so a read in hand does
                // not meet a closed port.
                if (!_IsRunning && _SerialPort != null && !_SerialPort.IsClosed)
                {
                    _SerialPort.Close();
                }
            }
            catch (Exception Err)
            {
                Log.Error("Exception Captured", Err);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Parses the bytes between _ProcessCursorPosition and _CurrentPosition; Completed or Error
        /// ends the reading of this attempt, and any other status keeps it going.
        /// </summary>
        protected abstract FrameProcessStatus ProcessIncomingData();

        /// <summary>
        /// True when at least reqBytes unread bytes are buffered; with cursor 3 and 7 bytes read,
        /// reqBytes 4 gives 7 - 7 = 0, true, and 5 gives -1, false.
        /// </summary>
        protected bool HasRequiredData(int reqBytes)
        {
            return (_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0;
        }

        private int ReadAvailableData()
        {
            // Reads no more than fits between _CurrentPosition and the end of _DataBuffer, and
            // returns the count actually read so the caller can advance _CurrentPosition; a full
            // buffer reads nothing.
            int Count = Math.Min(_SerialPort.ReadBufferQueueLength(), _DataBuffer.Length - _CurrentPosition);
            if (Count <= 0)
            {
                return 0;
            }
            return _SerialPort.Read(_DataBuffer, _CurrentPosition, Count);
        }

        /// <summary>
        /// The frame from the slave address on, as RTU bytes (an ASCII frame without ':', LRC and
        /// CR LF is decoded).
        /// </summary>
        private byte[] GetFrameData()
        {
            // For 17 ASCII characters (':', 12 hex characters, LRC, CR LF), Size - 5 is 12
            // characters, decoded to 6 bytes; a Size below 7 decodes to an empty array.
            int Size = this._ProcessCursorPosition - this._FrameStart;
            if (this._TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                return ModbusHelper.ConvertAsciiToRtu(this._DataBuffer, this._FrameStart + 1, Size - 5);
            }
            // A cursor behind the frame start gives an empty array.
            byte[] Data = new byte[Math.Max(0, Size)];
            Array.Copy(_DataBuffer, _FrameStart, Data, 0, Data.Length);
            return Data;
        }

        private void Respond()
        {
            var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
            if (_FrameState == ModbusFrameState.Ready)
            {
                Result.Response.Data = GetFrameData();
            }
            Result.Response.StatusCode = _ErrorCode.Code;
            Result.IsCompleted = true;
        }

        internal void Send()
        {
            // Bytes left in the port are purged before writing, so they are not parsed as this
            // reply.
            _SerialPort.Purge();

            Reset();

            // _FrameState leaves Ready here, so a failed attempt never answers with the previous
            // frame.
            _FrameState = ModbusFrameState.None;
            // The request's Data must be the framed bytes as a byte array.
            byte[] transaction = CurrentRequest.Data as byte[];

            _SerialPort.Write(transaction, 0, transaction.Length);
            this.SetIOBufferRequest();
            // The request's Delay is spent here, inside the Send state, before the timeout timer
            // starts.
            Thread.Sleep(CurrentRequest.Delay);
        }

        protected override void SetIOBufferResponse(bool isValid = true)
        {
            // Logs whatever bytes the frame span holds, even for a failed attempt, with the record
            // filled under _TrafficeQueueLock.
            byte[] Data = GetFrameData();
            lock (_TrafficeQueueLock)
            {
                this._CurrTrafficData.ResponseData.Data = Data;
                this._CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                this._CurrTrafficData.ResponseData.IsValid = isValid;
            }
            base.EnqueueChannelTrafficData();
        }
        #endregion
    }
}
