/*
 * Fills an enumeration data item from the first condition group, in definition order, whose
 * condition the device reports as valid. Within that group, an item is kept when its IncludeIf is
 * empty or matches the device feature set. Kept items have their values converted to the
 * associated variable's data type, and their text is built from a localized prefix, a delimiter
 * and a localized label. Later groups are not consulted, even if their conditions are also valid.
 */
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using System;
using System.Collections.Generic;

namespace SOLRELIO.Data
{
	/// <summary>
	/// Represents Enumeration dataitem that fills different enumeration items depending on the first valid condition
	/// </summary>
	public class ConditionalEnumDataItem : EnumDataItem
	{
		#region Constructor
		public ConditionalEnumDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider) : base(dataItemDefinition, device, stringProvider)
		{
		}
		#endregion

		#region Methods
		public override void RefreshEnumItems()
		{
			List<string> conditions = new List<string>();
			// With no groups, the method adds nothing.
			if (_EnumerationDefinition.Children != null && _EnumerationDefinition.Children.Count > 0)
			{
				foreach (EnumGroupDefinition definition in _EnumerationDefinition.Children)
				{
					conditions.Add(definition.Condition);
				}

				foreach (string hartCondition in conditions)
				{
					// The group is always found below because its condition was taken from the
					// same list; when conditions repeat, the first group carrying that condition
					// is used.
					bool enableSubGroup = _Device.IsConditionValid(hartCondition);
					if (enableSubGroup)
					{
						EnumGroupDefinition def = GetEnumGroup(hartCondition);

						foreach (EnumItemDefinition enumItemDefinition in def.Children)
						{
							if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
							{
								VariableDefinition associatedDataItemDefinition = GetAssociatedDataItemDefinition();

								// The raw string is kept unless a case converts it. Failed parses
								// give false or 0, and unlisted types are parsed as int like the
								// integer types; for example, "12" on a UInt16 item becomes int
								// 12.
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
								// For example, a prefix resolving to "Channel", a delimiter ": "
								// and a label resolving to "A" give "Channel: A"; a blank prefix
								// leaves just the label text.
								if (!string.IsNullOrWhiteSpace(enumItemDefinition.PrefixLabel))
								{
									textToDisplay += _ResourceProvider.GetString(enumItemDefinition.PrefixLabel);
									textToDisplay += enumItemDefinition.Delimiter;
								}

								textToDisplay += _ResourceProvider.GetString(enumItemDefinition.Label);

								var enumItem = new EnumItem(enumItemDefinition.Name, itemValue, textToDisplay);
								enumItem.EnumItemDefinition = enumItemDefinition;
								AddEnumItem(enumItem);
							}
						}
						// The loop stops after the first valid condition, so items come from only
						// one group.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Finds the enumeration group matching the given condition
		/// </summary>
		/// <returns>The matching enumeration group, or null if none matches</returns>
		private EnumGroupDefinition GetEnumGroup(string conditionName)
		{
			// The comparison uses ==, so a null condition matches the first group whose condition
			// is also null.
			foreach (EnumGroupDefinition definition in _EnumerationDefinition.Children)
			{
				if (definition.Condition == conditionName)
				{
					return definition;
				}
			}

			return null;
		}
		#endregion
	}
}
