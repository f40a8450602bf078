/*
 * Acts as a Modbus TCP master over one TcpClient. Initialize takes the host and port, and Connect
 * opens the socket and its streams and then calls Startup. Run is a state machine that loops until
 * StopMaster is set: it takes the next request, sends it, polls the socket, and parses the reply
 * step by step with ProcessIncomingData. It retries on timeout or on a parse error, then logs the
 * traffic and completes the async result. PreProcessRequest wraps each outgoing request in a TCP
 * header with a rolling transaction identifier. Three buffer positions are shared between these
 * methods: _CurrentPosition counts received bytes, _ProcessCursorPosition counts parsed bytes, and
 * _FrameStart marks the slave address byte.
 */
using SOLRELIO.Common;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Util;

using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using Log = SOLRELIO.Util.Tracing;
namespace SOLRELIO.Modbus
{
    public class ModbusTcpChannelMaster : ModbusChannelBase, IChannel
    {
        #region Members

        protected TcpClient _Client;
        protected BinaryReader _Reader;
        protected BinaryWriter _Writer;
        protected Stream _Stream;
        protected string _Host;
        /// <summary>
        /// The default of 502 applies until Initialize reads PORT.
        /// </summary>
        protected int _Port = 502;
        /// <summary>
        /// This is the transaction identifier counter that PreProcessRequest advances for each
        /// request.
        /// </summary>
        protected ushort _Identifier;
        /// <summary>
        /// Holds the message of the last connection exception and is copied into the failure
        /// diagnostic.
        /// </summary>
        private string _ExceptionMessage = string.Empty;

        #endregion

        #region Constructor

        public ModbusTcpChannelMaster() { }
        public ModbusTcpChannelMaster(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Initializes the TCP Channel
        /// </summary>
        /// <param name="connectionProperties">Connection Properties for the TCP Channel</param>
        public override void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            // Host and port are read only while no host is set, so a later Initialize call keeps
            // the first host and port.
            if (string.IsNullOrEmpty(_Host))
            {
                Guard.ArgumentNotNull(connectionProperties, "connectionProperties");
                Guard.CollectionNotNullOrEmpty(connectionProperties, "connectionProperties");
                // Both IPADDRESS and PORT must be present, otherwise the guard rejects the
                // properties.
                Guard.ExpectedKeysPresentInDictionary(connectionProperties, "connectionProperties", "IPADDRESS", "PORT");

                _Host = _ConnectionProperties.GetFailSafeString("IPADDRESS");
                _Port = (int)_ConnectionProperties.GetAsInteger("PORT");
                // This timeout is passed to the timer that each send starts in Run.
                _TimeoutPeriod = 3000;
            }
        }

        /// <summary>
        /// Creates the TCP Channel
        /// </summary>
        /// <param name="diagnosticInfo">out Diagnostic info associated with the result</param>
        /// <returns>Status of the Connect</returns>
        public override StatusCode Connect(out DiagnosticInfo diagnosticInfo)
        {
            string additionalInfo = string.Empty;
            diagnosticInfo = new DiagnosticInfo();
            diagnosticInfo.StatusCode = StatusCode.Bad;
            try
            {
                // The constructor connects synchronously, so an unreachable host or a refused
                // connection surfaces as one of the exceptions caught below.
                _Client = new TcpClient(_Host, _Port);
                // Turning off Nagle batching lets each short request go out at once instead of
                // waiting to be coalesced.
                _Client.NoDelay = true;
                _Stream = _Client.GetStream();
                // The reader and writer share a single network stream, which Shutdown closes
                // through them.
                _Reader = new BinaryReader(_Stream);
                _Writer = new BinaryWriter(_Stream);
                Startup();
                diagnosticInfo.StatusCode = StatusCode.Good;
            }
            catch (ArgumentNullException ex)
            {
                additionalInfo = "The hostname parameter is null.";
                _ExceptionMessage = ex.Message;
                // Every failure type maps to status 5101; the branches differ only in the text
                // stored in additionalInfo.
                diagnosticInfo.StatusCode = new StatusCode(5101);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                additionalInfo = string.Format("The IP address {0} and port {1} parameter is not in range.", _Host, _Port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(5101);
            }
            catch (SocketException ex)
            {
                additionalInfo = string.Format("No connection could be made because the target machine actively refused it {0} : {1} ", _Host, _Port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(5101);
            }
            catch (Exception ex)
            {
                additionalInfo = string.Format("Error occured while conncting to IP address {0} and port {1}.", _Host, _Port);
                _ExceptionMessage = ex.Message;
                diagnosticInfo.StatusCode = new StatusCode(5101);
            }
            finally
            {
                // On any failure the diagnostic is rebuilt to carry the message, the connection
                // properties and the exception text, so the caller sees why Connect failed.
                if (!StatusCode.IsGood(diagnosticInfo.StatusCode))
                {
                    diagnosticInfo = new DiagnosticInfo(diagnosticInfo.StatusCode, Namespace.Connection, SerialPortErrors.SerialPortNotOpen, additionalInfo);
                    diagnosticInfo.PropertyString = _ConnectionProperties.ToString();
                    diagnosticInfo.Data = _ExceptionMessage.ToString();
                }
            }

            return diagnosticInfo.StatusCode;
        }

        /// <summary>
        /// Running function for TCP Channel
        /// </summary>
        protected override void Run()
        {
            try
            {
                //Initialize
                _IsRunning = true;

                var CurrStatus = FrameProcessStatus.None;

                // Each pass handles one state, then loops back. While it waits in Receive it polls
                // every 5 ms instead of blocking, so the timer can be checked between polls.
                while (!StopMaster)
                {
                    switch (_SendState)
                    {
                        case ModbusMasterRequestState.None:
                            {
                                this._SendState = ModbusMasterRequestState.Ready;
                                // Clearing the error code at the start of each request keeps a
                                // previous request's error from being reported for this one.
                                this._ErrorCode = (StatusCode)0;
                                break;
                            }
                        case ModbusMasterRequestState.Ready:
                            {
                                // CurrentRequest stays fixed from here until the next Ready state;
                                // Send, CheckByte, Retry and Respond all read it.
                                CurrentRequest = GetNextRequest();
                                this._SendState = ModbusMasterRequestState.Send;
                                break;
                            }
                        case ModbusMasterRequestState.Send:
                            {

                                try
                                {
                                    // A new traffic record is created for each attempt, so every
                                    // retry logs its own request and response pair.
                                    this._CurrTrafficData = new IOBuffer();
                                    Send();
                                    this._ResponseFrame = new ModbusFrame();
                                    // The timer starts after Send returns, which includes its
                                    // Delay sleep, so the timeout counts only the time spent
                                    // waiting for the reply.
                                    this._Timer.Start(this._TimeoutPeriod);
                                    this._SendState = ModbusMasterRequestState.Receive;
                                }
                                catch (Exception)
                                { 

                                    // A failed write completes the request at once with error
                                    // 5101, with no retries.
                                    var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
                                    Result.Response.DiagnosticInfo = new DiagnosticInfo(this._ErrorCode);
                                    Result.Response.DiagnosticInfo.AdditionalInfo = "Error While writing to serial port";
                                    this._ErrorCode = (StatusCode)5101;
                                    this._SendState = ModbusMasterRequestState.Completed;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Receive:
                            {
                                if (!this._Timer.IsExpired)
                                {
                                    try
                                    {
                                        // Checking Available before reading keeps the loop from
                                        // blocking on the socket, so timer expiry is still
                                        // noticed.
                                        var CurrLength = _Client.Available;
                                        if (CurrLength > 0)
                                        {
                                            var ReadBytes = ReadAvailableData();
                                            // _CurrentPosition is the count of bytes stored in
                                            // _DataBuffer for this request, and ReadAvailableData
                                            // appends after it.
                                            _CurrentPosition += ReadBytes;
                                            do
                                            {
                                                CurrStatus = this.ProcessIncomingData();
                                                
                                                // When the parser needs more bytes it waits 5 ms. If
                                                // nothing arrived, the do loop ends with the state
                                                // still Receive, and the next pass resumes from the
                                                // same frame state and cursor.
                                                if (CurrStatus == FrameProcessStatus.NotEnoughData)
                                                {
                                                    Thread.Sleep(5);
                                                    if (_Client.Available <= 0 )
                                                    {
                                                        break;
                                                    }
                                                    else if (_CurrentPosition >= _DataBuffer.Length)
                                                    {
                                                        // When the buffer is full and the frame is still
                                                        // incomplete, the attempt becomes an error, which
                                                        // moves to Retry.
                                                        CurrStatus = FrameProcessStatus.Error;
                                                    }
                                                    else
                                                    {
                                                        ReadBytes = ReadAvailableData();
                                                        _CurrentPosition += ReadBytes;
                                                    }
                                                }
                                            }
                                            // A More status keeps the loop parsing the bytes
                                            // already buffered without reading the socket again.
                                            while (CurrStatus != FrameProcessStatus.Error &&
                                                    CurrStatus != FrameProcessStatus.Completed);

                                            if (CurrStatus == FrameProcessStatus.Completed)
                                            {
                                                this._SendState = ModbusMasterRequestState.Completed;
                                            }

                                            if (CurrStatus == FrameProcessStatus.Error)
                                            {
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
                                        // A socket error while reading completes the request with
                                        // 5101 instead of retrying.
                                        Log.Error("Error while reading from serial port " + Err.Message);
                                        this._ErrorCode = (StatusCode)5101;
                                        this._SendState = ModbusMasterRequestState.Completed;
                                    }

                                }
                                else
                                {
                                    // When the timer expires before a complete frame arrives, the
                                    // attempt goes to Retry.
                                    this._SendState = ModbusMasterRequestState.Retry;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Retry:
                            {
                                var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
                                // Say NumberOfRetry is 2: RetryCount goes 0 to 1 to 2, and the
                                // third failure fails the check, so the request is sent at most
                                // three times.
                                if (Result.RetryCount < CurrentRequest.Context.NumberOfRetry)
                                {
                                    // The response of the failed attempt is logged and marked
                                    // invalid before the request is sent again.
                                    this.SetIOBufferResponse(false);
                                    Result.RetryCount++;
                                    this._ErrorCode = (StatusCode)0;
                                    Thread.Sleep(CurrentRequest.RetryDelay);
                                    this._SendState = ModbusMasterRequestState.Send;
                                }
                                else
                                {
                                    this._SendState = ModbusMasterRequestState.Completed;
                                    // Once the retries run out, Timeout is reported even when the
                                    // last failure was a parse error.
                                    _ErrorCode = (StatusCode)(int)ModbusStatusCode.Timeout;
                                }
                                break;
                            }
                        case ModbusMasterRequestState.Completed:
                            {
                                // Completing logs the response traffic, fills and completes the
                                // async result, and then returns to None for the next request.
                                SetIOBufferResponse();
                                Respond();
                                this._SendState = ModbusMasterRequestState.None;
                                break;
                            }
                    }
                }
                
                Log.Info("Modbus Channel on " + _Port + " is closed");
            }
            catch (Exception Exe)
            {
                Log.Error("Exception Captured", Exe);
            }

            //Shutdown
            this._IsRunning = false;

            // Shutdown runs after the loop ends, whether it stopped normally or on an exception,
            // so the socket is closed either way.
            Shutdown();
        }

        #endregion

        #region Methods

        private int ReadAvailableData()
        {
            // At most the free space left in the buffer is read; for example, 20 bytes available
            // with 6 free slots reads 6, and a full buffer reads 0.
            int Count = Math.Min(_Client.Available, _DataBuffer.Length - _CurrentPosition);
            if (Count <= 0)
            {
                return 0;
            }
            return _Reader.Read(_DataBuffer, _CurrentPosition, Count);
        }

        private void Respond()
        {
            var Result = CurrentRequest.AsyncResult as AsyncQueryResult;
            // Frame bytes are copied into the response only when parsing reached Ready through a
            // successful CheckByte; otherwise only the status code is set.
            if (_FrameState == ModbusFrameState.Ready)
            {
                // Size runs from the slave address byte to the parse cursor; for example,
                // _FrameStart 6 and a cursor of 13 give 7 bytes.
                var Size = (this._ProcessCursorPosition - this._FrameStart);
                
                if (Size < 4 && !_ResponseFrame.IsErrorFrame)
                {
                    SOLRELIO.Util.Tracing.Info("Couldn't read complete data...");
                }
                Result.Response.Data = new byte[Size];
                Array.Copy(_DataBuffer, _FrameStart, Result.Response.Data, 0, Size);

                // A reply shorter than 4 bytes gets diagnostic 5106, with the number of retries
                // used added to its text.
                if (Result.Response.Data == null || Result.Response.Data.Length < 4)
                {
                    Result.Response.DiagnosticInfo = new DiagnosticInfo(5106);
                    Result.Response.DiagnosticInfo.AdditionalInfo = "Failed to perform Modbus IO Operation : Number of retries " + Result.RetryCount;
                }


            }
            // The status is 0 on the success path, and 5101 or Timeout when the attempt ended in
            // failure.
            Result.Response.StatusCode = _ErrorCode.Code;
            Result.IsCompleted = true;
        }
        internal void Send()
        {
            try
            {
                // Leftover bytes from an earlier or late reply are read and dropped first, so they
                // are not parsed as the reply to this request.
                int available = _Client.Available;
                if (available > 0)
                {
                    var Res = new byte[available];
                    _Reader.Read(Res, 0,available);
                    Res = null;
                }

                Reset();

                // Setting the frame state to None makes ProcessIncomingData start again at the TCP
                // header pattern.
                _FrameState = ModbusFrameState.None;
                byte[] transaction = CurrentRequest.Data as byte[];

                _Writer.Write(transaction, 0, transaction.Length);
                this.SetIOBufferRequest();
                // The Delay sleep comes after the request is logged and before Run starts the
                // reply timer.
                Thread.Sleep(CurrentRequest.Delay);
            }
            catch (Exception err)
            {
                Tracing.Error("Error while writing to serial port ", err);
                // The exception is rethrown so that Run's Send case completes the request with
                // error 5101.
                throw;
            }
        }

        protected override void SetIOBufferRequest()
        {
            var IsLockTaken = false;
            try
            {
                // Passing IsLockTaken by ref means Exit runs only if Enter actually acquired
                // _TrafficeQueueLock.
                Monitor.Enter(_TrafficeQueueLock, ref IsLockTaken);

                this._CurrTrafficData.RequestData.Data = CurrentRequest.Data;
                this._CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
            }
            finally
            {
                if (IsLockTaken)
                {
                    Monitor.Exit(_TrafficeQueueLock);
                }
            }
        }

        /// <summary>
        /// Retry passes false so the partial reply of a failed attempt is logged as invalid;
        /// Completed uses the default true.
        /// </summary>
        protected override void SetIOBufferResponse(bool isValid = true)
        {
          
            byte[] Data = null;
            int Size = (this._ProcessCursorPosition - this._FrameStart);
            // In ASCII mode the frame is converted to RTU bytes before it is logged; in other
            // modes the raw bytes starting at _FrameStart are copied.
            if (this._TransmissionMode == ModbusTransmissionMode.Ascii)
            {
                Data = ModbusHelper.ConvertAsciiToRtu(this._DataBuffer, this._FrameStart + 1, Size - 5);
            }
            else
            {
                Data = new byte[Size];
                Array.Copy(_DataBuffer, _FrameStart, Data, 0, Size);
            }

            var IsLockTaken = false;
            try
            {
                Monitor.Enter(_TrafficeQueueLock, ref IsLockTaken);
                this._CurrTrafficData.ResponseData.Data = Data;
                this._CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
                this._CurrTrafficData.ResponseData.IsValid = isValid;
            }
            finally
            {
                if (IsLockTaken)
                {
                    Monitor.Exit(_TrafficeQueueLock);
                }
            }

            // The traffic record is queued after the lock is released, one record per attempt.
            base.EnqueueChannelTrafficData();
        }

        protected bool HasRequiredData(int reqBytes)
        {
            // Checks that n bytes are received but not yet parsed; for example, position 9, cursor
            // 7 and n of 2 give 9 - 9 = 0, which is true.
            if ((_CurrentPosition - (_ProcessCursorPosition + reqBytes)) >= 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each call handles one frame state. It returns More after consuming a field,
        /// NotEnoughData while waiting for bytes, and Error or Completed at the end of the frame.
        /// </summary>
        private FrameProcessStatus ProcessIncomingData()
        {
            switch (_FrameState)
            {
                case ModbusFrameState.None:
                    {
                        // Every reply starts with the generic TCP pattern from
                        // ModbusFrameStateMap, and the enumerator is advanced to its first state.
                        this._FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericTcpPattern);
                        this._FrameEnum.MoveNext();
                        this._FrameState = this._FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                case ModbusFrameState.Identifier:
                    {
                        Int16 Id;
                        if (HasRequiredData(2))
                        {
                            // The two bytes are combined high byte first. Id is a local that is
                            // never stored, so this step only moves the cursor past the
                            // transaction identifier.
                            Id = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            Id = (Int16)(Id << 8);
                            Id = (Int16)(Id | _DataBuffer[_ProcessCursorPosition]);
                            _ProcessCursorPosition++;

                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        break;
                    }
                case ModbusFrameState.Protocol:
                    {
                        Int16 Protocol;
                        if (HasRequiredData(2))
                        {
                            Protocol = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            Protocol = (Int16)(Protocol << 8);
                            Protocol = (Int16)(Protocol | _DataBuffer[_ProcessCursorPosition]);
                            _ProcessCursorPosition++; 

                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        break;
                    }
                case ModbusFrameState.MessageLength:
                    {
                        Int16 FrameLen;
                        if (HasRequiredData(2))
                        {
                            FrameLen = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            FrameLen = (Int16)(FrameLen << 8);
                            FrameLen = (Int16)(FrameLen | _DataBuffer[_ProcessCursorPosition]);
                            _ProcessCursorPosition++;

                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        break;
                    }
                case ModbusFrameState.SlaveAddress:
                    {
                        if (HasRequiredData(1))
                        {
                            // Marking the slave address as the frame start means Respond and the
                            // traffic log leave out the six header bytes before it.
                            _FrameStart = _ProcessCursorPosition;
                            _ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }

                case ModbusFrameState.FunctionCode:
                    {
                        if (HasRequiredData(1))
                        {
                            var Code = _DataBuffer[this._ProcessCursorPosition];
                            _ResponseFrame.FunctionCode = Code;
                            _ProcessCursorPosition++;

                            try
                            {
                                // From here on the state sequence comes from the pattern for this
                                // function code; an unknown code throws NotImplementedException,
                                // which gives Error and then Retry.
                                _FrameEnum = ModbusFrameStateMap.GetEnumerator(Code);
                            }
                            catch (NotImplementedException Err)
                            {
                                SOLRELIO.Util.Tracing.Error("Invalid modbus function code " + Err); ;
                                return FrameProcessStatus.Error;
                            }
                            // Single coil and single register writes get a preset DataCount of 2,
                            // the count that a later Data step waits for.
                            if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister)
                            {
                                _ResponseFrame.DataCount = 2;
                            }
                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }


                case ModbusFrameState.Address:
                    {
                        if (HasRequiredData(2))
                        {
                            // The two bytes at the cursor are decoded with ConvertRtuToInt and
                            // stored as the frame's address.
                            _ResponseFrame.Address = (Int16)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                            _ProcessCursorPosition = _ProcessCursorPosition + 2;

                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }
                case ModbusFrameState.RegisterCount:
                    {
                        if (HasRequiredData(2))
                        {
                            _ResponseFrame.Quantity = (Int16)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                            _ProcessCursorPosition = _ProcessCursorPosition + 2;

                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }
                case ModbusFrameState.Exception:
                    {
                        if (HasRequiredData(1))
                        {

                            // The exception code byte is only read here and the cursor does not
                            // move past it; DataCount is set to 1 for the bytes that follow.
                            _ResponseFrame.DataCount = 1;
                            _ResponseFrame.IsErrorFrame = true;
                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            var ExceptionCode = _DataBuffer[this._ProcessCursorPosition];
                            SOLRELIO.Util.Tracing.Error("Process Exception, Modbus Exception code = " + ExceptionCode);
                            return FrameProcessStatus.More;

                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }
                case ModbusFrameState.DataCount:
                    {
                        if (!HasRequiredData(1))
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                        break;
                    }
                case ModbusFrameState.ByteCount:
                    {
                        if (HasRequiredData(1))
                        {
                            // The byte count read here sets how many bytes the Data state waits
                            // for.
                            _ResponseFrame.DataCount = _DataBuffer[this._ProcessCursorPosition];
                            _ProcessCursorPosition++;
                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }
                case ModbusFrameState.Data:
                    {
                        // The data bytes are skipped, not copied; they stay in _DataBuffer, and
                        // Respond copies them out with the rest of the frame.
                        if (HasRequiredData(_ResponseFrame.DataCount))
                        {
                            _ProcessCursorPosition = _ProcessCursorPosition + _ResponseFrame.DataCount;
                            this._FrameEnum.MoveNext();
                            this._FrameState = this._FrameEnum.Current;
                            return FrameProcessStatus.More;
                        }
                        else
                        {
                            return FrameProcessStatus.NotEnoughData;
                        }
                    }
                case ModbusFrameState.CheckByte:
                    {
                        var Req = CurrentRequest.Data as byte[];
                        // Byte 7 is the function code, coming after the 7-byte TCP header that
                        // PreProcessRequest prepends (an exception reply carries it with its 0x80
                        // bit set); a mismatch ends in a retry.
                        var FunCode = Req[7];
                        if (FunCode != (this._ResponseFrame.FunctionCode & 0x7F))
                        {
                            this._FrameState = ModbusFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        this._FrameState = ModbusFrameState.Ready;
                        return FrameProcessStatus.Completed;
                    }
            }
            throw new Exception();
        }

        /// <summary>
        /// Shutdown the Channel
        /// </summary>
        public override void Shutdown()
        {
            // Setting the stop flag ends Run's loop. Each close sits in its own try so that a
            // failure in one does not stop the others.
            this._StopMaster = true;
            try
            {
                if (_Reader != null)
                {
                    _Reader.Close();
                }
            }
            catch (Exception Err)
            {
                SOLRELIO.Util.Tracing.Error("Exception Captured", Err);
            }

            try
            {
                if (_Writer != null)
                {
                    _Writer.Close();
                }
            }
            catch (Exception Err)
            {
                SOLRELIO.Util.Tracing.Error("Exception Captured", Err);
            }

            try
            {
                if (_Client != null)
                {
                    _Client.Close();
                }
            }
            catch (Exception Err)
            {
                SOLRELIO.Util.Tracing.Error("Exception Captured", Err);
            }
        }

        protected override bool IsValidRequest(IChannelQuery query)
        {
            // Every query is accepted.
            return true;
        }

        protected override void PreProcessRequest(IChannelQuery query)
        {
            // The identifier cycles from 1 to 65531: once it has reached 65531, the next call
            // resets it to 0 and then increments it to 1.
            if (_Identifier > 65530)
            {
                _Identifier = 0;
            }
            _Identifier++;
            var Request = query.Data as byte[];
            var TcpStream = new MemoryStream();
            TcpStream.WriteByte((byte)(_Identifier >> 8));
            TcpStream.WriteByte((byte)(_Identifier & 0xFF));
            // The protocol identifier is two zero bytes, and the high byte of the length is also
            // zero.
            TcpStream.WriteByte((byte)0x0);
            TcpStream.WriteByte((byte)0x0);
            TcpStream.WriteByte((byte)0x0);
            // The length byte counts the request without its last two bytes; an 8-byte request
            // gives a length of 6 and a 12-byte frame in total.
            TcpStream.WriteByte((byte)(Request.Length - 2));
            TcpStream.Write(Request, 0, Request.Length - 2);
            TcpStream.Seek(0, SeekOrigin.Begin);
            // query.Data is replaced by the wrapped frame, which is what Send writes and what
            // CheckByte indexes into.
            query.Data = TcpStream.ToArray();
        }
        #endregion
    }
}
