using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
	/// <summary>
	/// The command that locates the device's state in a single register.
	/// </summary>
	public class BitIndexCommandDefinition : ModbusCommandDefinition
	{
		/// <summary>
		/// Bit offset within the single register that holds the device state.
		/// </summary>
		[ConfigXMLField("bitPosition")]
		public int BitPosition { get; set; }

		public BitIndexCommandDefinition()
		{
			this.ReadCommand = "BitwiseIndexReadCommand";
			this.WriteCommand = "BitwiseIndexWriteCommand";
		}
	}
}
