using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Represents a data item whose formatted text is empty while it has no value
	/// </summary>
	public class BindableUnitDataItem : DataItem
	{
		#region Constructor
		public BindableUnitDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
			: base(dataItemDefinition, device, stringProvider)
		{

		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Get string representation of combined value with unit
		/// </summary>
		public override string GetFormatedText()
		{
			// With no value, the formatted text is empty instead of a unit shown with no number.
			if (Value == null)
			{
				return string.Empty;
			}

			return base.GetFormatedText();
		}
		#endregion


	}
}
