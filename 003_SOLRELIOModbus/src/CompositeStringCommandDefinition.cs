namespace SOLRELIO.Modbus
{
	/// <summary>
	/// Reads the return string value from the device from multiple registers.
	/// </summary>
	public class CompositeStringCommandDefinition : CompositeIntegerCommandDefinition
	{
		/// <summary>
		/// Only the command names differ from the composite integer definition, so the bit layout
		/// configuration is inherited unchanged.
		/// </summary>
		public CompositeStringCommandDefinition()
		{
			this.ReadCommand = "CompositeStringReadCommand";
			this.WriteCommand = "CompositeStringWriteCommand";
		}
	}
}
