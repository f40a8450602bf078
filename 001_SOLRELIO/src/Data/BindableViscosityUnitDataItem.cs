/*
 * Presents a viscosity unit whose enumeration and value switch between kinematic and dynamic
 * viscosity units, based on two device variables: the referred viscosity method and the matrix
 * data unit. Four cached fields hold those two integers and the two unit codes as strings. The
 * constructor seeds them from current variable values, and both a shared value-changed handler and
 * an asynchronous read refresh them. Each refresh ends in one routine that chooses the
 * enumeration, sets the value and stores the text that GetFormatedText returns. Nothing is chosen
 * until all four fields are known.
 */
using System;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.Data
{
    public class BindableViscosityUnitDataItem : EnumDataItem
    {
        #region Private Members
        /// <summary>
        /// Holds the text returned by GetFormatedText; it stays empty until a unit has been chosen.
        /// </summary>
        private string _FormattedText = string.Empty;
        /// <summary>
        /// -1 means not yet read; together with the empty strings below, these are the unknown
        /// markers checked before a unit is chosen.
        /// </summary>
        private int _MatrixDataUnit = -1;
        private int _ViscosityMethod = -1;
        private string _KinematicViscosityUnit = string.Empty;
        private string _DynamicViscosityUnit = string.Empty;
        #endregion

        #region Public Constructor

        public BindableViscosityUnitDataItem(VariableDefinition dataItemDefinition, IDevice device, IResourceProvider stringProvider)
            : base(dataItemDefinition, device, stringProvider)
        {
            // One handler serves all four variables, and a change to any of them re-reads all four
            // and chooses the unit again.
            IVariable referredViscosityMethodVariable = _Device.GetOrCreateVariable("DEN_ReferredViscMethod");
            if (referredViscosityMethodVariable != null)
            {
                // Removing before adding leaves the handler attached only once, even if it was
                // already attached to this variable.
                referredViscosityMethodVariable.ValueChanged -= ReferredViscMethod_ValueChanged;
                referredViscosityMethodVariable.ValueChanged += ReferredViscMethod_ValueChanged;
                if (referredViscosityMethodVariable.Value != null)
                {
                    _ViscosityMethod = Convert.ToInt16(referredViscosityMethodVariable.Value);
                }
            }

            IVariable matrixUnitVariable = _Device.GetOrCreateVariable("MatrixDataUnit");
            if (matrixUnitVariable != null)
            {
                matrixUnitVariable.ValueChanged -= ReferredViscMethod_ValueChanged;
                matrixUnitVariable.ValueChanged += ReferredViscMethod_ValueChanged;
                if (matrixUnitVariable.Value != null)
                {
                    _MatrixDataUnit = Convert.ToInt16(matrixUnitVariable.Value);
                }
            }

            IVariable kinematicViscosityUnitVariable = _Device.GetOrCreateVariable("DEN_KinematicViscosityUnits");
            if (kinematicViscosityUnitVariable != null)
            {
                kinematicViscosityUnitVariable.ValueChanged -= ReferredViscMethod_ValueChanged;
                kinematicViscosityUnitVariable.ValueChanged += ReferredViscMethod_ValueChanged;
                if (kinematicViscosityUnitVariable.Value != null)
                {
                    _KinematicViscosityUnit = kinematicViscosityUnitVariable.Value.ToString();
                }
            }

            IVariable dynamicViscosityVariable = _Device.GetOrCreateVariable("DEN_DynamicViscosityUnits");
            if (dynamicViscosityVariable != null)
            {
                dynamicViscosityVariable.ValueChanged -= ReferredViscMethod_ValueChanged;
                dynamicViscosityVariable.ValueChanged += ReferredViscMethod_ValueChanged;
                if (dynamicViscosityVariable.Value != null)
                {
                    _DynamicViscosityUnit = dynamicViscosityVariable.Value.ToString();
                }
            }
            // The constructor only seeds from values already held by the variables; this read
            // fetches all four from the device.
            Initialize();
        }

        private void Initialize()
        {
            ItemCollection collection = new ItemCollection();
            collection.Add(new Item("DEN_ReferredViscMethod"));
            collection.Add(new Item("MatrixDataUnit"));
            collection.Add(new Item("DEN_KinematicViscosityUnits"));
            collection.Add(new Item("DEN_DynamicViscosityUnits"));

            _Device.ReadAsync(new OperationContext { Priority = 1 }, collection, (ReadResponse readResponse) =>
            {
                if (_Device == null || readResponse == null)
                {
                    return;
                }

                // Both integers are required before this response is used. The unit strings are
                // optional here, but if either is still empty afterward, the chooser returns
                // without changes.
                if (readResponse.ResultCollection != null &&
                    readResponse.ResultCollection.Contains("DEN_ReferredViscMethod") &&
                    readResponse.ResultCollection["DEN_ReferredViscMethod"].Value != null &&
                    readResponse.ResultCollection.Contains("MatrixDataUnit") &&
                    readResponse.ResultCollection["MatrixDataUnit"].Value != null)
                {
                    _ViscosityMethod = System.Convert.ToInt32(readResponse.ResultCollection["DEN_ReferredViscMethod"].Value);
                    _MatrixDataUnit = System.Convert.ToInt32(readResponse.ResultCollection["MatrixDataUnit"].Value);

                    if (readResponse.ResultCollection.Contains("DEN_KinematicViscosityUnits") &&
                        readResponse.ResultCollection["DEN_KinematicViscosityUnits"].Value != null)
                    {
                        _KinematicViscosityUnit = readResponse.ResultCollection["DEN_KinematicViscosityUnits"].Value.ToString();
                    }
                    if (readResponse.ResultCollection.Contains("DEN_DynamicViscosityUnits") &&
                        readResponse.ResultCollection["DEN_DynamicViscosityUnits"].Value != null)
                    {
                        _DynamicViscosityUnit = readResponse.ResultCollection["DEN_DynamicViscosityUnits"].Value.ToString();
                    }

                    HandleReferredVoscosityUnit();
                }

            });
        }
        #endregion

        #region Private Method

        private void ReferredViscMethod_ValueChanged(object sender, ValueChangedEventArgs args)
        {
            if (_Device == null)
            {
                return;
            }

            // Each variable is looked up again and only a non-null value updates its field, so the
            // sender and event args are not needed.
            IVariable eachVariable = _Device.GetVariable("DEN_ReferredViscMethod");
            if (eachVariable != null &&
                eachVariable.Value != null)
            {
                _ViscosityMethod = Convert.ToInt16(eachVariable.Value);
            }

            IVariable eachMatixUnitVariable = _Device.GetVariable("MatrixDataUnit");
            if (eachMatixUnitVariable != null &&
                eachMatixUnitVariable.Value != null)
            {
                _MatrixDataUnit = Convert.ToInt16(eachMatixUnitVariable.Value);
            }

            IVariable kinematicViscosityUnitVariable = _Device.GetVariable("DEN_KinematicViscosityUnits");
            if (kinematicViscosityUnitVariable != null && kinematicViscosityUnitVariable.Value != null)
            {
                _KinematicViscosityUnit = kinematicViscosityUnitVariable.Value.ToString();
            }

            IVariable dynamicViscosityVariable = _Device.GetVariable("DEN_DynamicViscosityUnits");
            if (dynamicViscosityVariable != null && dynamicViscosityVariable.Value != null)
            {
                _DynamicViscosityUnit = dynamicViscosityVariable.Value.ToString();
            }

            HandleReferredVoscosityUnit();
        }

        private void HandleReferredVoscosityUnit()
        {
            // Any unknown field aborts before RemoveAllEnumItems, so the item keeps its previous
            // enumeration and text until all four are known.
            if (_ViscosityMethod == -1 ||
                _MatrixDataUnit == -1 ||
                string.IsNullOrEmpty(_DynamicViscosityUnit) ||
                string.IsNullOrEmpty(_KinematicViscosityUnit))
            {
                return;
            }

            RemoveAllEnumItems();

            // Method 2 with matrix unit 163, and every method other than 2, use kinematic units;
            // method 2 with any other matrix unit uses dynamic units. For example, method 2 with
            // matrix unit 10 gives the dynamic enumeration and the dynamic unit code.
            if (_ViscosityMethod == 2)
            {
                if (_MatrixDataUnit == 163)
                {
                    AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration("DEN_KinematicViscosityUnitsEnumeration"));
                    // The text is formatted after the enumeration is attached because FormatText
                    // looks the code up in Enumeration.
                    _FormattedText = FormatText(_KinematicViscosityUnit, "DEN_KinematicViscosityUnits");
                    SetValue(_KinematicViscosityUnit);
                }
                else
                {
                    AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration("DEN_DynamicViscosityUnitsEnumeration"));
                    _FormattedText = FormatText(_DynamicViscosityUnit, "DEN_DynamicViscosityUnits");
                    SetValue(_DynamicViscosityUnit);
                }
            }
            else
            {
                AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration("DEN_KinematicViscosityUnitsEnumeration"));
                _FormattedText = FormatText(_KinematicViscosityUnit, "DEN_KinematicViscosityUnits");
                SetValue(_KinematicViscosityUnit);
            }
        }
        #endregion

        #region Public Override Method
        public override string GetFormatedText()
        {
            return _FormattedText;
        }
        #endregion

        #region Public Method
        /// <summary>
        /// Maps a unit code string to display text. Codes "253" and "255" read the variable named
        /// by the definition's SpecialUnit from the device. Other codes return the Text of the
        /// enumeration item whose value has the same string form, or the code itself when nothing
        /// matches. Errors and failed special reads give an empty string, as does a missing device.
        /// </summary>
        public string FormatText(string itemvalue, string name)
        {
            if (_Device == null)
            {
                return string.Empty;
            }

            try
            {
                if (itemvalue == "253" || itemvalue == "255")
                {
                    object result = null;
                    VariableDefinition definition = _Device.GetVariableDefinition(name);
                    if (definition == null)
                    {
                        return string.Empty;
                    }

                    StatusCode commResult = _Device.Read(definition.SpecialUnit, out result);
                    if (StatusCode.IsGood(commResult) && result != null)
                    {
                        string unit = result.ToString();
                        // NUL characters are removed before trimming, so "ab\0\0" becomes "ab".
                        unit = unit.Replace("\0", "");
                        return unit.Trim();
                    }
                }
                else
                {
                    try
                    {
                        // An exception during this lookup, such as one from an item with a null
                        // value, is swallowed and the raw code is returned.
                        foreach (EnumItem item in Enumeration)
                        {
                            if (item.Value.ToString() == itemvalue)
                            {
                                return item.Text;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    return itemvalue;
                }
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }
        #endregion
    }

}
