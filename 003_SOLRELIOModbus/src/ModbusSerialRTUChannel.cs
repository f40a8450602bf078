/*
 * Parses a Modbus RTU reply incrementally from a shared receive buffer and checks outgoing RTU
 * requests. Each call to ProcessIncomingData handles one frame state, reading at
 * _ProcessCursorPosition in _DataBuffer and filling _ResponseFrame. The order of states comes from
 * an enumerator supplied by ModbusFrameStateMap: a generic start pattern at first, then a sequence
 * chosen by the function code. A state returns NotEnoughData without moving the cursor when its
 * bytes have not arrived. Completed is returned only when the reply's function code matches the
 * current request and its CRC is correct.
 */
namespace SOLRELIO.Modbus
{
    using System;
    using SOLRELIO.Network;
    using SOLRELIO.Common;
    //**********************************************************************

    public class ModbusSerialRTUChannel : ModbusSerialChannelMaster
    {
        //**********************************************************************

        public ModbusSerialRTUChannel(NamedProperties connectionProperties)
            : base(connectionProperties)
        {

        }

        //**********************************************************************

        public ModbusSerialRTUChannel()
        {
        }

        public override void Initialize(NamedProperties connectionProperties)
        { 
            // The mode is set first, so it is already Rtu while base.Initialize runs.
            _TransmissionMode = ModbusTransmissionMode.Rtu;
            base.Initialize(connectionProperties);
        }

        //**********************************************************************
        protected override FrameProcessStatus ProcessIncomingData()
        {
            switch (_FrameState)
            {

                case ModbusFrameState.None:
                    // No bytes are consumed here; this only loads the start pattern and moves to
                    // its first state.
                    _FrameEnum = ModbusFrameStateMap.GetEnumerator(ModbusFrameStateMap.GenericRtuStartPattern);
                    _FrameEnum.MoveNext();
                    _FrameState = _FrameEnum.Current;
                    return FrameProcessStatus.More; 

                case ModbusFrameState.SlaveAddress:
                    if (HasRequiredData(1))
                    {
                        // The CRC check later covers the bytes from here, the slave address, up to
                        // the CRC field.
                        _FrameStart = _ProcessCursorPosition;
                        _ResponseFrame.SlaveAddress = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More; 
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.FunctionCode:
                    if (HasRequiredData(1))
                    {
                        byte functionCode = _DataBuffer[_ProcessCursorPosition];
                         _ResponseFrame.FunctionCode = functionCode;
                        _ProcessCursorPosition++;
                        try
                        {
                            // The enumerator is replaced with the sequence for this function code.
                            // An unknown code makes the lookup throw, and the frame is then
                            // reported as an error.
                            _FrameEnum = ModbusFrameStateMap.GetEnumerator(functionCode);
                        }
                        catch (System.NotImplementedException NIE)
                        {
                            Log.Error("Invalid modbus function code " + NIE.Message);
                            return FrameProcessStatus.Error;
                        }
                        // write single coil and write single register always results in the two bytes of each
                        if (_ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleCoil ||
                            _ResponseFrame.FunctionCode == ModbusFunctionCode.WriteSingleRegister )
                        {
                            // These replies carry no byte count, so the length for the Data state
                            // is fixed here.
                            _ResponseFrame.DataCount = 2;
                        }
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Address:
                    if (HasRequiredData(2))
                    {
                        _ResponseFrame.Address = (short) ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.RegisterCount:
                    if (HasRequiredData(2))
                    {
                       _ResponseFrame.Quantity = (short) ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Exception:
                    if (HasRequiredData(1))
                    {
                        // The cursor is not moved. DataCount 1 lets a following Data state step
                        // over the single exception-code byte.
                        _ResponseFrame.DataCount = 1;
                        _ResponseFrame.IsErrorFrame = true;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.DataCount:
                    if(!HasRequiredData(1))return FrameProcessStatus.NotEnoughData;
                    break;
                
                case ModbusFrameState.ByteCount:
                    if (HasRequiredData(1))
                    {
                        // A single byte, so a reply carries at most 255 data bytes.
                        _ResponseFrame.DataCount = _DataBuffer[_ProcessCursorPosition];
                        _ProcessCursorPosition++;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

                case ModbusFrameState.Data:
                    if (HasRequiredData(_ResponseFrame.DataCount))
                    {
                        // Data bytes are not copied; they stay in _DataBuffer and the cursor only
                        // steps past them.
                        _ProcessCursorPosition += _ResponseFrame.DataCount;
                        _FrameEnum.MoveNext();
                        _FrameState = _FrameEnum.Current;
                        return FrameProcessStatus.More;
                    }
                    else return FrameProcessStatus.NotEnoughData;

               case ModbusFrameState.CheckByte:
                    if (HasRequiredData(2))
                    {
                        // Example: a read reply with two registers gives address, function, byte
                        // count 4 and four data bytes, so the CRC covers 7 bytes.
                        int checkSum = ModbusHelper.ModbusComputeRTUCRC(_DataBuffer, _FrameStart, _ProcessCursorPosition - _FrameStart);
                        _ResponseFrame.CheckSum = (int)ModbusHelper.ConvertRtuToInt(_DataBuffer, _ProcessCursorPosition, 2);
                        _ProcessCursorPosition += 2;
                        byte[] modbusRequestData = CurrentRequest.Data as byte[];
                        // Byte 1 of the request is its function code, after the address byte; the
                        // reply must carry the same code (an exception reply with its 0x80 bit set).
                        byte funcCode = modbusRequestData[1];		
                        // Masking with 0x7F lets an exception reply match its request: request
                        // code 0x03 and reply 0x83 both give 0x03. Unlike a CRC mismatch, this
                        // path leaves _FrameState unchanged.
                        if(funcCode != (_ResponseFrame.FunctionCode & 0x7F)) {
                            return FrameProcessStatus.Error;
                        }
                        if (checkSum != _ResponseFrame.CheckSum)
                        {
                            _FrameState = ModbusFrameState.Error;
                            return FrameProcessStatus.Error;
                        }
                        else
                        {
                            _FrameState = ModbusFrameState.Ready;
                            return FrameProcessStatus.Completed;
                        }
                    }
                    else return FrameProcessStatus.NotEnoughData;
            }
             // Reached for any state the switch does not return from, such as Ready, Error or
             // DataCount with a byte available.
             throw new Exception();
        }

        //**********************************************************************

       protected override bool IsValidRequest(IChannelQuery query)
        {
            // Data that is not a byte array becomes null here and is rejected below.
            byte[] data = query.Data as byte[];

            // byte array is nothing, so request is obviously invalid
            if (data == null)
                return false;

            // byte array is empty, so request is obviously invalid
            if (data.Length == 0)
                return false;

            // byte array is too big or too small (to be valid)
            if (data.Length < 4 || data.Length > 256)
                return false;

            // The CRC covers every byte except the trailing two that hold it.
            int checkSum = ModbusHelper.ModbusComputeRTUCRC(data, 0, data.Length - 2);

            int CheckSumInQuery = 0;

            // The stored CRC is read with the second-to-last byte as the high byte. For example,
            // trailing bytes 0x84 and 0x0A give 0x840A, which must equal the computed value.
            CheckSumInQuery = data[data.Length - 2] << 8 ;
            CheckSumInQuery |= data[data.Length - 1];

            if (CheckSumInQuery != checkSum)
                return false;
        
            return true;
        }

    }
}
