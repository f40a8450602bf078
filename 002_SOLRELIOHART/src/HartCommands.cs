/*
 * Reads and writes device values through a Modbus-over-HART passthrough on the shared
 * _HartDataSource. Every access first writes ModbusOverHartDataType (a type code) and
 * ModbusOverHartStartingAddress, then reads or writes ModbusDataValue. The compressibility and
 * density-offset commands hard-code their selection: type 4 at 4183, and type 1 at 441. The Simple
 * commands take the address and the data type from the data-item definition found through the
 * request tag, and GetDataTypeValue turns the type name into a code. Reads send the selection and
 * the value access as two calls, while writes send all three items in one Write.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
	/// <summary>
	/// Ignores the requested item names beyond the non-empty check, and always names its result
	/// UserDefinedCompressibility.
	/// </summary>
	public class ReadUserDefinedCompressabilityOverModbusCommand : HartCommand
	{
		public ReadUserDefinedCompressabilityOverModbusCommand()
		{
		}

		public ReadUserDefinedCompressabilityOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}

		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
			
			values = new ItemValueResultCollection();
			diagnosticInfo = null;

			ItemValueCollection setTypeAndAddress = new ItemValueCollection();
			ItemValue itemValue = new ItemValue("ModbusOverHartDataType", 4);
			setTypeAndAddress.Add(itemValue);
		
			itemValue = new ItemValue("ModbusOverHartStartingAddress", 4183);
			setTypeAndAddress.Add(itemValue);

			ItemResultCollection results = new ItemResultCollection();

			// The selection has to be written before ModbusDataValue is read, since the value is
			// read at the type and address that were set.
			StatusCode retVal = _HartDataSource.Write(context, setTypeAndAddress, out results, out diagnosticInfo);
			// When the selection fails, no read is attempted. One result carrying the failing
			// status is returned, and diagnosticInfo holds what Write produced.
			if (retVal.Code != StatusCode.Good.Code)
			{
				ItemValueResult failedResult = new ItemValueResult("UserDefinedCompressibility");
				failedResult.StatusCode = retVal;
				values.Add(failedResult);
				return retVal;
			}

			ItemValueResult itemResult = new ItemValueResult();
			DiagnosticInfo diagnosticInfo1 = new DiagnosticInfo();
			// The cast reaches the single-item Read overload. Its diagnostics land in
			// diagnosticInfo1 and are not passed out, so diagnosticInfo reports only the selection
			// write.
			retVal = ((DataSource)_HartDataSource).Read(context, new Item("ModbusDataValue"), out itemResult, out diagnosticInfo1);
			ItemValueResult valueToRead = new ItemValueResult("UserDefinedCompressibility");
			// The value is copied even when the read fails, and the status stored beside it tells
			// the caller whether to trust it.
			valueToRead.Value = itemResult.Value;
			valueToRead.StatusCode = retVal;
			
			values.Add(valueToRead);
			
			return retVal;
		}
	}
	/// <summary>
	/// Writes only itemsToWrite[0], so callers must pass at least one item. Any further items are
	/// ignored.
	/// </summary>
	public class WriteUserDefinedCompressabilityOverModbusCommand : HartCommand
	{
		public WriteUserDefinedCompressabilityOverModbusCommand()
		{
		}

		public WriteUserDefinedCompressabilityOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}
		
		public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
		{
			// Type and address come before the value in one collection, which is the same
			// selection order the read commands use.
			ItemValueCollection writeData = new ItemValueCollection();
			ItemValue item = new ItemValue("ModbusOverHartDataType", 4);
			writeData.Add(item);
		
			item = new ItemValue("ModbusOverHartStartingAddress", 4183);
			writeData.Add(item);
			
			item = new ItemValue("ModbusDataValue", itemsToWrite[0].Value);
			writeData.Add(item);
			
			// The out argument of the Write below replaces this collection.
			results = new ItemResultCollection();
					
			return _HartDataSource.Write(context, writeData, out results, out diagnosticInfo);
		}
	}
	/// <summary>
	/// Same three-item write as the compressibility write, but with type code 1 and address 441.
	/// Only the first item's value is used.
	/// </summary>
	public class WriteSaveDensityOffsetOverModbusCommand : HartCommand
	{
		public WriteSaveDensityOffsetOverModbusCommand()
		{
		}

		public WriteSaveDensityOffsetOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}
		
		public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
		{
			ItemValueCollection writeData = new ItemValueCollection();
			ItemValue item = new ItemValue("ModbusOverHartDataType", 1);
			writeData.Add(item);
		
			item = new ItemValue("ModbusOverHartStartingAddress", 441);
			writeData.Add(item);
			
			item = new ItemValue("ModbusDataValue", itemsToWrite[0].Value);
			writeData.Add(item);
			
			results = new ItemResultCollection();
					
			return _HartDataSource.Write(context, writeData, out results, out diagnosticInfo);
		}
	}
	/// <summary>
	/// Reads the density offset by setting type 1 and address 441, then reading ModbusDataValue,
	/// and returns it under the requested item's name.
	/// </summary>
	public class ReadSaveDensityOffsetOverModbusCommand : HartCommand
	{
		public ReadSaveDensityOffsetOverModbusCommand()
		{
		}

		public ReadSaveDensityOffsetOverModbusCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}

		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");
			
			values = new ItemValueResultCollection();
			diagnosticInfo = null;
			
			ItemValueCollection setTypeAndAddress = new ItemValueCollection();
			ItemValue itemValue = new ItemValue("ModbusOverHartDataType", 1);
			setTypeAndAddress.Add(itemValue);
		
			itemValue = new ItemValue("ModbusOverHartStartingAddress", 441);
			setTypeAndAddress.Add(itemValue);

			ItemResultCollection results = new ItemResultCollection();

			StatusCode retVal = _HartDataSource.Write(context, setTypeAndAddress, out results, out diagnosticInfo);
			if (retVal.Code != StatusCode.Good.Code)
			{
				// Unlike the compressibility read, both the failure and success results take the
				// first requested item's name.
				ItemValueResult failedResult = new ItemValueResult(itemsToRead[0].Name);
				failedResult.StatusCode = retVal;
				values.Add(failedResult);
				return retVal;
			}

			ItemValueResult itemResult = new ItemValueResult();
			DiagnosticInfo diagnosticInfo1 = new DiagnosticInfo();
			// This read follows the same order as the compressibility read.
			retVal = ((DataSource)_HartDataSource).Read(context, new Item("ModbusDataValue"), out itemResult, out diagnosticInfo1);
			ItemValueResult valueToRead = new ItemValueResult(itemsToRead[0].Name);
			valueToRead.Value = itemResult.Value;
			valueToRead.StatusCode = retVal;
			
			values.Add(valueToRead);
			
			return retVal;
		}
	}
	/// <summary>
	/// Writes each item to the address and type given by its data-item definition. It can also set
	/// a same-named property on HartDataSource directly.
	/// </summary>
	public class SimpleWriteValueOverModbus : HartCommand
	{
		public SimpleWriteValueOverModbus()
		{
		}

		public SimpleWriteValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}
		
		public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");
			
			diagnosticInfo = null;
			results = new ItemResultCollection();
			StatusCode retVal = StatusCode.Good;
			foreach (ItemValue itemValue in itemsToWrite)
			{
				// When HartDataSource has a public property named like the item, the value is
				// assigned to it by reflection, and SetValue throws if the value's type cannot be
				// assigned. This happens whether or not a definition exists.
				System.Reflection.PropertyInfo propertyInfo = typeof(HartDataSource).GetProperty(itemValue.Name);
				if (propertyInfo != null)
				{
					propertyInfo.SetValue(_HartDataSource, itemValue.Value, null);
				}
		
				// The item name is resolved through the request tag, and the tag's name keys the
				// configuration. The definition's DataType gives the type code and its Value is
				// used as the starting address.
				HartParameterTag itemTag = _Tag.Request.Find(itemValue.Name);
				VariableDefinition itemConfiguration = _Configuration.GetDataItemDefinition(itemTag.Name);
		
				// Without a definition nothing is sent and retVal keeps its previous status. For
				// example, if item A's write returns Bad and item B has no definition, B is
				// reported Bad too. A first item with no definition is reported Good.
				if (itemConfiguration != null)
				{
					ItemResultCollection itemResults = new ItemResultCollection();
					ItemValueCollection itemValues = new ItemValueCollection();
					// Replaced for every configured item, so only the last write's diagnostics
					// come out.
					diagnosticInfo = new DiagnosticInfoCollection();
		
					ItemValue itemValue1 = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(itemConfiguration.DataType));
					itemValues.Add(itemValue1);
		
					itemValue1 = new ItemValue("ModbusOverHartStartingAddress", itemConfiguration.Value);
					itemValues.Add(itemValue1);

					itemValue1 = new ItemValue("ModbusDataValue", itemValue.Value);
					itemValues.Add(itemValue1);
					
					retVal = _HartDataSource.Write(context, itemValues, out itemResults, out diagnosticInfo);
				}
				
				ItemResult result = new ItemResult(new ItemIdentifier(itemValue.Name));
				result.StatusCode = retVal.Code;
				results.Add(result);
			}

			// Returns the status of the last write performed, or Good if none ran. Per-item
			// outcomes are in results.
			return retVal;
		}
		/// <summary>
		/// Lower-cases the name first, so "Float" maps to 4. Any name not listed keeps the default
		/// 2, including byte, int24 and uint24, which the read command maps to 1 and 3.
		/// </summary>
		private int GetDataTypeValue(string DataType)
		{
			int retValue = 2;
			switch (DataType.ToLower())
			{
				case ("bool"):
					retValue = 1;
					break;
				case ("int16"):
				case ("uint16"):
					retValue = 2;
					break;
				case ("int32"):
				case ("uint32"):
					retValue = 3;
					break;
				case ("float"):
					retValue = 4;
					break;
			}
			return retValue;

		}
	}
	/// <summary>
	/// Reads each requested item by writing its type and address selection and then reading
	/// ModbusDataValue, adding one result per item.
	/// </summary>
	public class SimpleReadValueOverModbus : HartCommand
	{
		public SimpleReadValueOverModbus()
		{
		}

		public SimpleReadValueOverModbus(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
		:base(dataSource, tag, config, channel)
		{
		}

		public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfo)
		{
			Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

			// The guard guarantees at least one item, so the loop always assigns retVal before it
			// is returned.
			StatusCode retVal = null;

			diagnosticInfo = null;
			values = new ItemValueResultCollection();

			foreach (Item item in itemsToRead)
			{
				
				// finding the value and configuration information
				HartParameterTag itemTag = _Tag.Request.Find(item.Name);
				// Each requested item needs a definition here, because its DataType and Value are
				// dereferenced directly.
				VariableDefinition itemConfiguration = _Configuration.GetDataItemDefinition(itemTag.Name);

				// we have to set the address and element type to read in the value
				ItemValueCollection itemValues = new ItemValueCollection();
				ItemValue itemValue = new ItemValue("ModbusOverHartDataType", GetDataTypeValue(itemConfiguration.DataType));
				itemValues.Add(itemValue);
	
				itemValue = new ItemValue("ModbusOverHartStartingAddress", itemConfiguration.Value);
				itemValues.Add(itemValue);

				ItemResultCollection results = new ItemResultCollection();

				retVal = _HartDataSource.Write(context, itemValues, out results, out diagnosticInfo);
				// A failed selection records a result for this item and moves on to the next one
				// without reading.
				if (retVal.Code != StatusCode.Good.Code)
				{
					ItemValueResult failedResult = new ItemValueResult(itemTag.Name);
					failedResult.StatusCode = retVal;
					values.Add(failedResult);
					continue;
				}

				// we can now read the value set.
				ItemValueResult itemResult = new ItemValueResult();
				DiagnosticInfo diagnosticInfo1 = new DiagnosticInfo();
				// diagnosticInfo1 is discarded, so diagnosticInfo holds only the last selection
				// write's diagnostics.
				retVal = ((DataSource)_HartDataSource).Read(context, new Item("ModbusDataValue"), out itemResult, out diagnosticInfo1);
				// Results are named by the tag's name rather than the requested item's name.
				ItemValueResult valueToRead = new ItemValueResult(itemTag.Name);
				// 24-bit values travel as 32-bit registers; the top byte is masked off, e.g.
				// 0x12ABCDEF becomes 0x00ABCDEF. int24 is not sign-extended.
				if (itemConfiguration.DataType.ToLower() == "int24" || itemConfiguration.DataType.ToLower() == "uint24")
					valueToRead.Value = Convert.ToUInt32(itemResult.Value) & 0x00FFFFFF;
				else
					valueToRead.Value = itemResult.Value;
				// The value is stored even when the read fails, and this status marks it.
				valueToRead.StatusCode = retVal;
				
				values.Add(valueToRead);
			}
			
			// Only the last item's status is returned. If A fails and B succeeds, the call returns
			// Good, and A's failure shows only in values.
			return retVal;
		}
		/// <summary>
		/// Uses the same mapping as SimpleWriteValueOverModbus, so read and write pick the same
		/// code for a type; it adds byte as code 1 and int24/uint24 as the 32-bit code 3.
		/// </summary>
		private int GetDataTypeValue(string DataType)
		{
			// Names not listed, such as "double", fall back to code 2.
			int retValue = 2;
			switch (DataType.ToLower())
			{
				case ("bool"):
				case ("byte"):
					retValue = 1;
					break;
				case ("int16"):
				case ("uint16"):
					retValue = 2;
					break;
				case ("int32"):
				case ("uint32"):
				case ("int24"):
				case ("uint24"):
					retValue = 3;
					break;
				case ("float"):
					retValue = 4;
					break;
			}
			return retValue;
		}
	}
}
