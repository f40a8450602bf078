using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;
using System.Text;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Writes an integer whose bits are spread over several registers by read, modify and write of
	/// each register involved.
	/// </summary>
	public class CompositeIntegerWriteCommand : WriteCommand
	{
		public CompositeIntegerWriteCommand(IModbusDataSource dataSource) : base(dataSource)
		{
		}

		public override StatusCode Write(OperationContext context, ItemValue itemToWrite,
			out ItemResult result, out DiagnosticInfo diagnosticInfo)
		{
			StatusCode statusCode = StatusCode.Bad;
			result = new ItemResult(new ItemIdentifier(itemToWrite.Name), 5100);
			diagnosticInfo = new DiagnosticInfo(5100);

			ItemValueResultCollection itemValueResCollection = new ItemValueResultCollection();
			ModbusItemResult itemResult = null;

			try
			{
				//First read the value and then alter it as needed in the register / state image
				ModbusItemCollection modbusReadItemColl = GetModbusItemCollection(itemToWrite, out itemValueResCollection, out diagnosticInfo);
				DiagnosticInfoCollection diagInfoCollection = null;
				ModbusItemValueResultCollection modbusItemValueResult = null;

				// The current register contents must be read first so bits outside the configured
				// fields keep their values.
				statusCode = _DataSource.Read(context, modbusReadItemColl, out modbusItemValueResult, out diagInfoCollection);

				if (!StatusCode.IsGood(statusCode))
				{
					Log.Error(String.Format("CompositeIntegerWriteCommand::Write: Read Item {0} before write is failed.", itemToWrite.Name));
					return statusCode;
				}
				//converting the value into byteArray

				byte[] data = BitConverter.GetBytes(Convert.ToInt32(itemToWrite.Value));
				//converting the array of bit into BitArray so that we can use set and get methode to change index value BitArray
				var bits = new BitArray(data);

				// offset in the bitArray which reads the all converted value starting from position 0.
				int positionInValue = 0;

				var modbusItemColl = new List<ModbusItemValue>();

				CompositeIntegerCommandDefinition compositeIntegerDataDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name) as CompositeIntegerCommandDefinition;

				// Check Null and report error
				if(null == compositeIntegerDataDefn)
				{
					Log.Error(String.Format("CompositeIntegerWriteCommand::Write: ModbusCompositeIntegerCommandDefinition is not defined for {0}.", itemToWrite.Name));
					statusCode = StatusCode.Bad;
					return statusCode;
				}

				// Compose the list of all registers that are being changed:
				foreach (BitItemDefinition bitItemDefinition in compositeIntegerDataDefn.BitItemDefinitions)
				{
					//fect the register information
					ModbusCommandDefinition modWriteRegDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefinition.Register);
					// A register shared by several bit fields is read and modified once, so the
					// later fields build on earlier changes.
					ModbusItemValue regMap = modbusItemColl.Where(I => I.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
					//check for all the modbusItems from previous iteration to find whether register is already added to collection.
					if (null == regMap)
					{
						// if it doesn't add the register name and register bit value into modbus collection and read from the device to do the
						// O-ring.
						// do not initialize with a value since we are only going to change some of the bits of that register.
						regMap = new ModbusItemValue(modWriteRegDefinition);
						modbusItemColl.Add(regMap);
						ModbusItemValueResult regMapRead = modbusItemValueResult.Where(RC => RC.Tag.Name == bitItemDefinition.Register).FirstOrDefault();
						//Converting the value of register map into Byte array to later perfom conversion into single 32 bit value.
						byte[] dataBytesArray = regMapRead.Value as byte[];
						regMap.Value = ConvertToInteger(dataBytesArray);
					}
					// Copies Size bits, starting at Index in the register, from the next unused
					// bits of the value. Example: value 6 with two fields of size 2 at index 4
					// then 0 sets register bits 4..5 to 0,1 and the next field's bits 0..1 to 1,0.
					for (int positionInRegister = bitItemDefinition.Index; positionInRegister - bitItemDefinition.Index < bitItemDefinition.Size; positionInRegister++)
					{
						//eg: SetPositionToOn(0) will set register with actual value with bit 0 position to 1 and SetPositionToOff(1) will set actual value with bit 1 position to 0.
						int intermediateValue = 1 << (positionInRegister);
						int previousValue = Convert.ToInt32(regMap.Value);
						regMap.Value = Convert.ToBoolean(bits.Get(positionInValue)) ? (previousValue | intermediateValue) : (previousValue & ~intermediateValue);
						positionInValue++;
					}
				}
				// Each changed register is written whole; writing stops at the first failed register
				// and the result keeps the status of the last write attempted.
				foreach (ModbusItemValue modbusItemValue in modbusItemColl)
				{
					statusCode = _DataSource.Write(context, modbusItemValue, out itemResult, out diagnosticInfo);
					result.StatusCode = itemResult.StatusCode;
					if (!StatusCode.IsGood(statusCode))
					{
						break;
					}
				}
				if (!StatusCode.IsGood(statusCode))
				{
					Log.Error(String.Format("CompositeIntegerWriteCommand::Write: Write is failed for {0}.", itemToWrite.Name));
				}
			}

			catch (ConfigurationException configurationException)
			{
				Log.Error("Exception Captured:", configurationException);
				result.StatusCode = configurationException.StatusCode;
				statusCode = configurationException.StatusCode;
				diagnosticInfo = configurationException.DiagnosticInfo;
			}
			return statusCode;
		}

		/// <summary>
		/// Builds one read entry per distinct register referenced by the bit fields; unknown
		/// registers are logged and skipped.
		/// </summary>
		private ModbusItemCollection GetModbusItemCollection(ItemValue itemToRead, out ItemValueResultCollection values,
			out DiagnosticInfo diagnosticInfo)
		{
			var modbusItemColl = new ModbusItemCollection();
			values = new ItemValueResultCollection();
			diagnosticInfo = new DiagnosticInfo();
			ModbusCommandDefinition compintDataItemDefinition = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToRead.Name);

			ItemValueResult valueResult = new ItemValueResult(new ItemIdentifier(itemToRead.Name), 0);
			DiagnosticInfo diagInfo = new DiagnosticInfo(0);
			valueResult.ClientHandle = itemToRead.ClientHandle;
			valueResult.ServerHandle = itemToRead.ServerHandle;

			foreach (BitItemDefinition bitItemDefn in compintDataItemDefinition.GetChildren().OfType<BitItemDefinition>())
			{
				try
				{
					ModbusCommandDefinition modbusRegDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(bitItemDefn.Register);
					if (null != modbusRegDefn)
					{
						var modbusItem = new ModbusItem(modbusRegDefn);
						{
							if (modbusItemColl.Find(p => p.Tag == modbusItem.Tag) == null)
							{
								modbusItemColl.Add(modbusItem);
							}
						}
					}
					else
					{
						Log.Debug(String.Format("CompositeIntegerWriteCommand::GetModbusItemCollection. ModbusDataItemDefinition is not found for {0} ",
							bitItemDefn.Register));
					}
				}
				catch (ConfigurationException configurationException)
				{
					Log.Error("Configuration Exception in Write:CompositeIntegerWriteCommand", configurationException);
					valueResult.StatusCode = configurationException.StatusCode;
					diagInfo = configurationException.DiagnosticInfo;
				}
			}
			values.Add(valueResult);
			diagnosticInfo = diagInfo;
			return modbusItemColl;
		}

		/// <summary>
		/// Bytes are taken big-endian. Example: {0x01, 0x02} gives 0x0102 = 258. More than four
		/// bytes shift the leading ones out.
		/// </summary>
		private int ConvertToInteger(byte[] data)
		{
			int integerValue = 0;
			for (int i = 0; i < data.Count(); i++)
			{
				integerValue <<= 8;
				integerValue |= data[i];
			}

			return integerValue;
		}
	}
}
