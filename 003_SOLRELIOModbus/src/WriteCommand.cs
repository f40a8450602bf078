/*
 * Writes one item by looking up its Modbus definition, wrapping the value in a ModbusItemValue and
 * passing it to the data source. GetParameters also turns a batch of item values into
 * ModbusItemValues. Subclasses such as CompositeIntegerWriteCommand override Write and reach the
 * data source through the protected _DataSource.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;

namespace SOLRELIO.Modbus
{
	public class WriteCommand : Command, IWriteCommand
	{
		protected IModbusDataSource _DataSource;

		public WriteCommand(IModbusDataSource dataSource)
		{
			_DataSource = dataSource;
		}

		#region IWriteCommand Members


		public virtual SOLRELIO.Common.StatusCode Write(SOLRELIO.Common.OperationContext context, SOLRELIO.Data.ItemValue itemToWrite, out SOLRELIO.Data.ItemResult result, out SOLRELIO.Common.DiagnosticInfo diagnosticInfo)
		{
			StatusCode statusCode = StatusCode.Bad;
			result = new ItemResult(new ItemIdentifier(itemToWrite.Name));
			// This status stays on the result when the definition is missing or the data source
			// returns a null ModbusItemResult.
			result.StatusCode = (StatusCode)5110;
			diagnosticInfo = null;
			try
			{
				ModbusCommandDefinition modbusCmdDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name);
				// A missing definition is logged and the write returns a bad status.
				if (modbusCmdDefn == null)
				{
					Log.Error(String.Format( "WriteCommand::Write: ModbusCommandDefinition is not found for {0}",itemToWrite.Name));
					return statusCode;
				}

				ModbusItemValue modbusWriteItem = new ModbusItemValue(modbusCmdDefn) { Value = itemToWrite.Value };
				ModbusItemResult modbusResult = null;

				statusCode = _DataSource.Write(context, modbusWriteItem, out modbusResult, out diagnosticInfo);

				if(null != modbusResult)
				{
					result.StatusCode = modbusResult.StatusCode;
				}

				if (!StatusCode.IsGood(statusCode))
				{
					Log.Error(String.Format( "WriteCommand::Write: Write item {0} is failed ",modbusCmdDefn.Name));
				}
			}
			catch (ConfigurationException configurationException)
			{
				Log.Error("Configuration Exception in Write:WriteCommand", configurationException);
				result.StatusCode = configurationException.StatusCode;
				diagnosticInfo = configurationException.DiagnosticInfo;
			}
			// After a ConfigurationException, the returned status is whatever statusCode held,
			// which is Bad if the exception came before the data-source write.
			return statusCode;
		}

		#endregion
		#region Command Overrides
		public ModbusItemValueCollection GetParameters(ItemValueCollection itemsToWrite)
		{
			var modbusValues = new ModbusItemValueCollection();
			foreach (ItemValue itemValue in itemsToWrite)
			{
				try
				{
					ModbusCommandDefinition modbusCmdDefinition = 
						_DataSource.ModbusConfiguration.GetDataItemDefinition(itemValue.Name);
					var modbusItem = new ModbusItemValue(modbusCmdDefinition) { Value = itemValue.Value };
					// When two items map to Tags that compare equal with ==, only the first item's
					// value is kept.
					if (modbusValues.Find(p => p.Tag == modbusItem.Tag) == null)
					{
						modbusValues.Add(modbusItem);
					}
				}
				catch (ConfigurationException configurationException)
				{
					// A failing item is logged and left out, so the returned collection can be
					// shorter than itemsToWrite.
					Log.Error("", configurationException);
				}
				catch (Exception ex)
				{
					Log.Error("", ex);
				}
			}
			return modbusValues;
		}
		#endregion
	}
}
