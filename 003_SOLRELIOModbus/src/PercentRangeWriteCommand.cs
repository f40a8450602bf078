/*
 * Scales a percentage into the device's raw range, then hands it to the composite-integer write,
 * which sets the bits of the target registers.
 */
using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Configuration;


namespace SOLRELIO.Modbus
{
	public class PercentRangeWriteCommand : CompositeIntegerWriteCommand
	{
		public PercentRangeWriteCommand(IModbusDataSource dataSource)
			: base(dataSource)
		{
			_DataSource = dataSource;
		}

		public override StatusCode Write(OperationContext context, ItemValue itemToWrite,
			out ItemResult result, out DiagnosticInfo diagnosticInfo)
		{
			StatusCode status = StatusCode.Bad;
			result = null;
			diagnosticInfo = null;

			try
			{
				ModbusCommandDefinition modbusCmdDefn = _DataSource.ModbusConfiguration.GetDataItemDefinition(itemToWrite.Name);

				// A null value is logged, and the method returns Bad with result and
				// diagnosticInfo left null.
				if (itemToWrite.Value != null)
				{
					object itemValue = itemToWrite.Value;
					//if the MU is gal/min and it is range of 0 to 5 the range be like 5000(r) * 4 / 100(s)
					if (modbusCmdDefn.Minimum >= 0 && modbusCmdDefn.Maximum > 0)
					itemToWrite.Value = Convert.ToDouble(Convert.ToSingle(itemValue) * Convert.ToSingle(modbusCmdDefn.Maximum) / Convert.ToDouble(modbusCmdDefn.ScalingFactor));

					// The scaled value overwrites Value on the caller's object. For 50 with
					// Maximum 4000 and ScalingFactor 100, it becomes 50 * 4000 / 100 = 2000, which
					// the base write converts with Convert.ToInt32.
					status = base.Write(context, itemToWrite, out result, out diagnosticInfo);
				}
				else
				{
					Log.Error(String.Format("PercentRangeWriteCommand::Write: Value for the item {0} is Null", itemToWrite.Name));
				}
			}
			
			catch (ConfigurationException configurationException)
			{
				Log.Error("Configuration Exception in Write:PercentRangeWriteCommand", configurationException);
			}

			return status;
		}
	}
}
