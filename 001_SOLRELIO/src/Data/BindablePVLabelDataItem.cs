/*
 * Turns a received enumeration value into the localized name of the matching item for display, and
 * shows the localized None text for a raw value of 251.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System.Text;

namespace SOLRELIO.Data
{
    public class BindablePVLabelDataItem : EnumDataItem
    {
		public BindablePVLabelDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
			: base(dataItemDefinition, device, stringProvider)
		{
		}

        public override void UpdateRelatedItem(ItemValueResult itemValueResult)
		{
			Guard.ArgumentNotNull(itemValueResult, "itemValueResult");
			foreach (EnumItem enumItem in Enumeration)
			{
				if (enumItem.Value == null || itemValueResult.Value == null)
				{
					Log.Error("Enumeration item value missing");
					return;
				}

                int ItemValue = 0;
                int.TryParse(itemValueResult.Value.ToString(),out ItemValue);

				// Value is set to None here, but a later iteration that matches an item overwrites
				// it. Non-numeric input parses to 0 and never takes this branch.
				if (ItemValue == 251)
				{
					Value = _ResourceProvider.GetString("None");
				}

                if (enumItem.Value.ToString() == itemValueResult.Value.ToString())
				{
					Value = _ResourceProvider.GetString(enumItem.Name);
					break;
				}
			}
		}
    }
}
