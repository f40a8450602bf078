/*
 * Fills an enumeration data item from its definition, keeping only items whose IncludeIf is empty
 * or matches the device feature set. Item values are converted to the associated variable's data
 * type. Display text comes from a localized label, or from a value read from the device when
 * SpecialEnumName is set. When RememberableItem is set, its value is read synchronously before the
 * items are built and written back afterward, so the value held before the item reads is restored
 * once they are issued.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using System;
using System.Linq;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Represents an enumeration data item whose item texts may be read from the device
	/// </summary> 
	public class BindableSpecialEnumVariable : EnumDataItem
	{
		#region Constructor
		public BindableSpecialEnumVariable(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : base(dataItemDefinition, device, stringProvider)
		{
		}
		#endregion
		#region Methods
		/// <summary>
		/// Refresh the attached enumeration with latest enumItem values
		/// </summary>
		public override void RefreshEnumItems()
		{
			//Get the Teach Mode value from the device
			object teachMode = null;
			// This read happens first so the value captured before the item reads below can be
			// written back at the end; if the read yields nothing, null is written.
			if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
			{
				ItemCollection collection = new ItemCollection();
				collection.Add(new Item(_EnumerationDefinition.RememberableItem));
				DiagnosticInfoCollection diagnosticCollection = null;
				ItemValueResultCollection resultCollection = _Device.ReadSync(new OperationContext(), collection, out diagnosticCollection);
				if (resultCollection != null)
				{
					ItemValueResult result = resultCollection.FirstOrDefault();
					if (result != null)
					{
						teachMode = result.Value;
					}
				}
			}

			//Add enumeration items based on the configured condition and add it to the enum control
			if (_EnumerationDefinition != null)
			{
				foreach (EnumItemDefinition enumItemDefinition in _EnumerationDefinition.Children)
				{
					if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
					{
						VariableDefinition associatedDataItemDefinition = GetAssociatedDataItemDefinition();

						// The value stays the raw string unless a case below converts it; a failed
						// parse leaves 0 or false, so "abc" for an Int item becomes 0.
						object itemValue = enumItemDefinition.Value;
						if (associatedDataItemDefinition.DataType == "Bool")
						{
							if (!string.IsNullOrEmpty(enumItemDefinition.Value))
							{
								bool result = false;
								bool.TryParse(enumItemDefinition.Value, out result);
								itemValue = result;
							}
						}
						else
						{
							switch (associatedDataItemDefinition.DataType)
							{
								// All listed integer types, and any unlisted type in the default
								// case, are stored as int; for example, "7" for a Byte item
								// becomes int 7.
								case "Int":
								case "Int32":
								case "Byte":
								case "UInt16":
								case "UInt32":
									{
										if (!string.IsNullOrEmpty(enumItemDefinition.Value))
										{
											int result = 0;
											int.TryParse(enumItemDefinition.Value, out result);
											itemValue = result;
										}
										break;
									}
								case "String":
									{
										itemValue = enumItemDefinition.Value;
										break;
									}
								case "Float":
									{
										if (!string.IsNullOrEmpty(enumItemDefinition.Value))
										{
											float result = 0;
											float.TryParse(enumItemDefinition.Value, out result);
											itemValue = result;
										}
										break;
									}
								default:
									{
										if (!string.IsNullOrEmpty(enumItemDefinition.Value))
										{
											int result = 0;
											int.TryParse(enumItemDefinition.Value, out result);
											itemValue = result;
										}
										break;
									}
							}
						}

						string textToDisplay = string.Empty;
						if (!string.IsNullOrEmpty(enumItemDefinition.SpecialEnumName))
						{
							ItemCollection itemCollection = new ItemCollection();
							itemCollection.Add(new Item(enumItemDefinition.SpecialEnumName));
							// The item is added only inside this callback and only if the device
							// returned a non-null value, so it can appear after this method
							// returns or not at all. Because itemValue and enumItemDefinition are
							// declared per iteration, each callback builds its own item.
							_Device.ReadAsync(new OperationContext(), itemCollection, (ReadResponse readResponse) =>
							{
								if (_Device == null)
								{
									return;
								}

								if (readResponse != null && readResponse.ResultCollection != null && readResponse.ResultCollection.Contains(enumItemDefinition.SpecialEnumName))
								{
									var value = readResponse.ResultCollection[enumItemDefinition.SpecialEnumName].Value;
									if (value != null)
									{
										textToDisplay = value.ToString();
										if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
										{
											// Unlike the localized label below, the prefix is used
											// as is and joined with a single space.
											textToDisplay = enumItemDefinition.PrefixLabel + " " + textToDisplay;
										}

										var enumItem = new EnumItem(enumItemDefinition.Name, itemValue, textToDisplay);
										AddEnumItem(enumItem);
									}
								}
							});
						}
						else
						{
							textToDisplay = _ResourceProvider.GetString(enumItemDefinition.Label);
							if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
							{
								textToDisplay = enumItemDefinition.PrefixLabel + " " + textToDisplay;
							}
							var enumItem = new EnumItem(enumItemDefinition.Name, itemValue, textToDisplay);
							AddEnumItem(enumItem);
						}
					}
				}
			}

			//remove CurrentEnumDataValue if its no longer available in the Enumeration
			if (CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
			{
				// Items that wait on pending device reads may not be in Enumeration yet, so a
				// current value that only those items would supply can be cleared here too.
				CurrentEnumDataValue = null;
			}

			//save the teach mode back to the device
			if (!string.IsNullOrEmpty(_EnumerationDefinition.RememberableItem))
			{
				ItemValueCollection collection = new ItemValueCollection();
				collection.Add(new ItemValue(_EnumerationDefinition.RememberableItem, teachMode));
				// The write result is ignored.
				_Device.WriteAsync(new OperationContext(), collection, (WriteResponse writeResponse) =>
				{
					return;
				});
			}
		}
		#endregion
	}
}
