/*
 * Puts a Modbus serial channel into ASCII mode: outgoing RTU-style requests are re-encoded as
 * ASCII frames, and incoming bytes are parsed by a resumable state machine. Each call to
 * ProcessIncomingData handles one state, moves _ProcessCursorPosition through _DataBuffer and
 * returns More, NotEnoughData, Error or Completed. The state sequence comes from
 * ModbusFrameStateMap enumerators: a generic start pattern, then one chosen by the received
 * function code, then a generic end pattern. IsValidRequest checks a whole ASCII frame's
 * delimiters, length and LRC at once.
 */
using System.IO;
using SOLRELIO.Network;
using SOLRELIO.Common;
using System.Linq;
using System;

namespace SOLRELIO.Modbus {
    public class ModbusSerialASCIIChannel : ModbusSerialChannelMaster {
        public ModbusSerialASCIIChannel(NamedProperties connectionProperties)
            : base(connectionProperties) {
        }

        public ModbusSerialASCIIChannel()
            : base() {
        }

        public override void Initialize(NamedProperties connectionProperties) {
            // The mode is set before the base initializes, so it is already Ascii during that
            // step; PreProcessRequest re-encodes only while the mode is Ascii.
            _TransmissionMode = ModbusTransmissionMode.Ascii;

            base.Initialize(connectionProperties);
        }

        protected override void PreProcessRequest(IChannelQuery query) {
            if (_TransmissionMode == ModbusTransmissionMode.Ascii) {
                byte[] buffer = query.Data as byte[];
                // The last two bytes of the request buffer, the RTU CRC, are left out, because the
                // ASCII frame carries an LRC instead.
                byte[] bufferAscii = ModbusHelper.ConvertRtuToAscii(buffer, 0, buffer.Length - 2);
                // The LRC is computed over the ASCII characters just produced and is kept to its
                // low byte.
                int lrc = ModbusHelper.ModbusComputeASCIILRC(bufferAscii, 0, bufferAscii.Length);
                lrc = lrc & 0xff;

                // The frame is ':' (0x3a), the ASCII payload, two LRC characters, then CR LF. For
                // example, an 8-byte RTU request (6 payload bytes plus CRC) gives 12 characters
                // and a 17-byte frame, at two characters per byte as the two-byte LRC write relies
                // on.
                MemoryStream requestFrame = new MemoryStream();
                requestFrame.WriteByte(0x3a);
                requestFrame.Write(bufferAscii, 0, bufferAscii.Length);
                requestFrame.Write(ModbusHelper.ConvertRtuToAscii(new byte[] { (byte)(lrc & 0xff) }, 0, 1), 0, 2);
                requestFrame.WriteByte(0x0d);
                requestFrame.WriteByte(0x0a);

                query.Data = requestFrame.ToArray();
            }
        }

        protected override FrameProcessStatus ProcessIncomingData() {
            switch (_FrameState) {
                case ModbusFrameState.None:
                    // Starting a frame loads the generic ASCII start sequence and moves to its
                    // first state without consuming any input.
                    _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericAsciiStartPattern);
                    _FrameEnum.MoveNext();
                    _FrameState = _FrameEnum.Current;
                    return FrameProcessStatus.More;
                case ModbusFrameState.Delimiter:
                    // Each state first checks that enough bytes are available. If not, it returns
                    // NotEnoughData with cursor and state unchanged, so the next call retries the
                    // same state.
                    if (HasRequiredData(1)) {
                        byte delimiter = _DataBuffer[_ProcessCursorPosition];
                        // The ':' position is remembered so CheckByte can compute the LRC over
                        // everything after it.
                        _FrameStart = _ProcessCursorPosition;
                        _ProcessCursorPosition++;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.SlaveAddress:
                    if (HasRequiredData(2)) {
                        // Every binary byte arrives as two ASCII characters, so each field
                        // consumes twice its byte size.
                        _ResponseFrame.SlaveAddress = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.FunctionCode:
                    if (HasRequiredData(2)) {
                        byte functionCode = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ResponseFrame.FunctionCode = functionCode;
                        _ProcessCursorPosition += 2;
                        // For single coil and single register writes, DataCount is preset to 2
                        // here rather than read from the frame.
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil || _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister) {
                            _ResponseFrame.DataCount = 2;
                        }
                        // The rest of the state sequence depends on the function code, so the
                        // enumerator is replaced with the one for this code.
                        _FrameEnum = ModbusFrameStateMap.GetEnumerator(functionCode);
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.ByteCount:
                    if (HasRequiredData(2)) {
                        // The byte count is the number of binary data bytes; the Data state later
                        // skips twice that many characters.
                        _ResponseFrame.DataCount = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.Exception:
                    if (HasRequiredData(2)) {
                        // The cursor is not advanced here. The two characters checked are left for
                        // the next state, and DataCount = 1 sizes a following Data state to
                        // exactly those two characters.
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;

                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.Data:
                    // Data bytes are skipped, not decoded; a byte count of 4, for example, skips 8
                    // characters.
                    if (HasRequiredData(_ResponseFrame.DataCount * 2)) {
                        _ProcessCursorPosition += _ResponseFrame.DataCount * 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.RegisterCount:
                    if (HasRequiredData(4)) {
                        ModbusHelper.ConvertASCIIToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        // The high byte comes first: characters "000A" give 0x00 shifted left 8,
                        // ORed with 0x0A, a quantity of 10.
                        _ResponseFrame.Quantity = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _ResponseFrame.Quantity <<= 8;
                        _ResponseFrame.Quantity |= ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.Address:
                    if (HasRequiredData(4)) {
                        ModbusHelper.ConvertASCIIToInt(_DataBuffer, _ProcessCursorPosition, 4);
                        _ResponseFrame.Address = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        _ResponseFrame.Address <<= 8;
                        _ResponseFrame.Address |= ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.CheckByte:
                    // Four characters are required, the two LRC characters and the two after them,
                    // though only the LRC pair is consumed here.
                    if (HasRequiredData(4)) {
                        ushort value = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        // The LRC covers the characters after ':' up to, but not including, the
                        // received LRC.
                        int lrc = ModbusHelper.ModbusComputeASCIILRC(_DataBuffer, _FrameStart + 1, _ProcessCursorPosition - _FrameStart - 1);
                        lrc = lrc & 0xff;
                        _ResponseFrame.CheckSum = ModbusHelper.ConvertASCIIToByte(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;

                        // The end pattern is loaded before the comparison, so on a mismatch the
                        // Error state set below overrides it.
                        _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericAsciiEndPattern);
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        if (lrc != _ResponseFrame.CheckSum) {
                            _FrameState = ModbusFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        return FrameProcessStatus.More;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                case ModbusFrameState.CRLF:
                    if (HasRequiredData(2)) {
                        // The two trailing bytes, CR LF in a well-formed frame, are stepped over,
                        // and the frame is marked Ready and Completed.
                        byte delimiter = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        delimiter = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameState = ModbusFrameState.Ready;
                        return FrameProcessStatus.Completed;
                    }
                    else {
                        return FrameProcessStatus.NotEnoughData;
                    }
                default:
                    throw new Exception("Invalid Frame received");
            }
        }

        protected override bool IsValidRequest(IChannelQuery query) {
            byte[] request = query.Data as byte[];
            if (request == null) {
                return false;
            }
            if (request.Length == 0) {
                return false;
            }
            // Five bytes is the smallest frame that can hold ':', two LRC characters and CR LF.
            if (request.Length < 5 || request.Length > 513) {
                return false;
            }
            if (request[0] != 0x3a) {
                return false;
            }
            if (request[request.Length - 2] != 0x0d || request[request.Length - 1] != 0x0a) {
                return false;
            }
            // The LRC spans Length - 5 characters from index 1, leaving out ':', the two LRC
            // characters and CR LF. In a 17-byte frame it covers indexes 1 to 12, with the LRC at
            // 13 and 14.
            int lrc = ModbusHelper.ModbusComputeASCIILRC(request, 1, request.Length - 5);
            lrc = lrc & 0xff;
            ushort requestLRC = ModbusHelper.ConvertASCIIToByte(request, request.Length - 4, 2);
            if (requestLRC != lrc) {
                return false;
            }
            return true;
        }
    }
}
