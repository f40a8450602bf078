/*
 * Sends a Modbus write through a HART device as a HART command. The constructor fills the request
 * parameters from the write collection and the response parameters from the read collection. Write
 * clears the request, takes the data type code and starting address from the items or the
 * configuration, and encodes the value into the parameter slot for that code. It then calls
 * ExecuteCommand, gives every item that command's status, and on success saves the written values
 * back into configuration definitions. GetModbusDataValue decodes the response parameters by the
 * same type codes.
 */
using System;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class WriteModbusOverHartCommand : HartCommand
    {
        #region constructors

        public WriteModbusOverHartCommand()
            : base()
        {
        }

        public WriteModbusOverHartCommand(IDataSource dataSource, HartCommandDefinition tag, HartConfiguration config, IChannel channel)
            : base(dataSource, tag, config, channel)
        {
            // Write fills _Request and GetModbusDataValue reads _Response, so both depend on the
            // collections assigned here.
            _Request.Parameters = this.GetWriteParameterCollection();
            _Response.Parameters = this.GetReadParameterCollection();
        }

        #endregion

        #region private methods

        /// <summary>
        /// Returns null when the type parameter is missing, when the code is not "1" to "4", or
        /// when the value parameter for that code is absent. Otherwise "1" yields a bool, "2" a
        /// UInt16, "3" two joined words and "4" a float.
        /// </summary>
        private Object GetModbusDataValue()
        {
            Object value = null;

            HartParameter hdtp = null;
            if (_Response.Parameters.Contains("ModbusHartDataType"))
            {
                hdtp = _Response.Parameters.Find("ModbusHartDataType");
            }

            if (hdtp == null)
                return value;

            if (hdtp.Value != null && hdtp.Value.ToString() == "1")
            {
                if (_Response.Parameters.Contains("ModbusCoilValue"))
                {
                    HartParameter hp = _Response.Parameters.Find("ModbusCoilValue");
                    value = Convert.ToBoolean(hp.Value);
                }
            }
            if (hdtp.Value != null && hdtp.Value.ToString() == "2")
            {
                if (_Response.Parameters.Contains("ModbusUInt16Value"))
                {
                    HartParameter hp = _Response.Parameters.Find("ModbusUInt16Value");
                    value = Convert.ToUInt16(hp.Value);
                }
            }
            if (hdtp.Value != null && hdtp.Value.ToString() == "3")
            {
                if (_Response.Parameters.Contains("ModbusUInt32Value_HiWord") && _Response.Parameters.Contains("ModbusUInt32Value_LoWord"))
                {
                    HartParameter hpHiWord = _Response.Parameters.Find("ModbusUInt32Value_HiWord");
                    HartParameter hpLoWord = _Response.Parameters.Find("ModbusUInt32Value_LoWord");

                    int hiWord = Convert.ToInt32(hpHiWord.Value);
                    int loWord = Convert.ToInt32(hpLoWord.Value);
                    // The uint mask widens the expression to long, so the boxed value is a
                    // non-negative long. For example, hiWord 0x0001 and loWord 0x0002 give
                    // 0x00010002, which is 65538.
                    value = ((hiWord << 16) & 0xFFFF0000) | (loWord & 0xFFFF);
                }
            }
            if (hdtp.Value != null && hdtp.Value.ToString() == "4")
            {
                if (_Response.Parameters.Contains("ModbusFloatValue"))
                {
                    HartParameter hp = _Response.Parameters.Find("ModbusFloatValue");
                    value = Convert.ToSingle(hp.Value);
                }
            }

            return value;
        }
        #endregion

        #region IChannelMethod Members

        /// <summary>
        /// Guard rejects a null context and a null or empty item collection before any parameter is
        /// touched.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection resultCollection, out DiagnosticInfoCollection diagnosticInfo)
        {
            Guard.ArgumentNotNull(context, "context");
            Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            StatusCode status = StatusCode.Good;
            resultCollection = new ItemResultCollection();
            diagnosticInfo = null;

            Object modbusDataCommandValue = null;
            if (itemsToWrite.Contains("ModbusDataValue"))
            {
                modbusDataCommandValue = itemsToWrite["ModbusDataValue"].Value;
            }

            // Resets every request parameter to 0 first, so slots left unset below, such as those
            // for other data types, go out as zero and not as values from an earlier call.
            foreach (HartParameter parameter in _Request.Parameters)
            {
                parameter.Value = 0;
            }

            int nModbusOverHartDataType = 0;
            HartParameter hp = _Request.Parameters.Find("ModbusHartDataType");
            VariableDefinition varDefn = null;
            // An item value overrides the configured default, and the item ModbusHartDataType maps
            // to the configuration key ModbusOverHartDataType. If this parameter is absent, the
            // type code stays 0 and no data value is encoded.
            if (hp != null)
            {
                if (itemsToWrite.Contains("ModbusHartDataType"))
                {
                    hp.Value = itemsToWrite["ModbusHartDataType"].Value;
                }
                else
                {
                    varDefn = this._Configuration.GetDataItemDefinition("ModbusOverHartDataType");
                    hp.Value = varDefn.Value;
                }
                nModbusOverHartDataType = Convert.ToInt16(hp.Value);
            }
            hp = _Request.Parameters.Find("ModbusStartingAddress");
            if (hp != null)
            {
                if (itemsToWrite.Contains("ModbusStartingAddress"))
                {
                    hp.Value = itemsToWrite["ModbusStartingAddress"].Value;
                }
                else
                {
                    varDefn = this._Configuration.GetDataItemDefinition("ModbusOverHartStartingAddress");
                    hp.Value = varDefn.Value;
                }
            }

            // The switch compares the code as text, so any code other than 1 to 4 leaves every
            // value slot at zero.
            if (modbusDataCommandValue != null)
            {
                switch (nModbusOverHartDataType.ToString())
                {
                    case "1":
                        hp = _Request.Parameters.Find("ModbusCoilValue");
                        if (hp != null)
                        {
                            // "true" or "1", in any letter case, gives true. Anything else, such
                            // as "yes" or "2", gives false.
                            string strValue = modbusDataCommandValue.ToString();
                            strValue = strValue.ToLower();
                            bool bResult = (strValue == "true" || strValue == "1");
                            if (bResult)
                            {
                                hp.Value = true;
                            }
                            else
                            {
                                hp.Value = false;
                            }
                        }
                        break;
                    case "2":
                        hp = _Request.Parameters.Find("ModbusUInt16Value");
                        if (hp != null)
                        {
                            if (modbusDataCommandValue != null)
                            {
                                // The value is passed through without conversion.
                                hp.Value = modbusDataCommandValue;
                            }
                        }
                        break;
                    case "3":
                        // The unchecked cast keeps the low 32 bits, so 4294967295 becomes -1 and
                        // still splits into 0xFFFF and 0xFFFF. The & 0xFFFF after the shift
                        // removes sign extension. For example, 70000 (0x00011170) gives hi 0x0001
                        // and lo 0x1170.
                        int nModbusUInt32Value = unchecked((int)Convert.ToInt64(modbusDataCommandValue));
                        HartParameter hpHiWord = _Request.Parameters.Find("ModbusUInt32Value_HiWord");
                        if (hpHiWord != null)
                        {
                            hpHiWord.Value = ((nModbusUInt32Value >> 16) & 0xFFFF);
                        }
                        HartParameter hpLoWord = _Request.Parameters.Find("ModbusUInt32Value_LoWord");
                        if (hpLoWord != null)
                        {
                            hpLoWord.Value = (nModbusUInt32Value & 0xFFFF);
                        }
                        break;
                    case "4":
                        hp = _Request.Parameters.Find("ModbusFloatValue");
                        if (hp != null)
                        {
                            hp.Value = modbusDataCommandValue;
                        }
                        break;
                }
            }

            // Every item result below carries this one status, whether or not that item changed a
            // request parameter.
            status = ExecuteCommand();

            ItemResult result = null;
            foreach (ItemValue itemValue in itemsToWrite)
            {
                result = new ItemResult(new ItemIdentifier(itemValue.Name));
                result.StatusCode = status;
                resultCollection.Add(result);
                // On success, each written value is stored as a string in its configuration
                // definition, so later writes that omit the type or address default to it. Two
                // item names are remapped to their ModbusOverHart configuration keys, which
                // replaces the first lookup.
                if (StatusCode.IsGood(status))
                {
                    varDefn = this._Configuration.GetDataItemDefinition(itemValue.Name);
                    if (itemValue.Name == "ModbusHartDataType")
                    {
                        varDefn = this._Configuration.GetDataItemDefinition("ModbusOverHartDataType");
                    }
                    else
                        if (itemValue.Name == "ModbusStartingAddress")
                        {
                            varDefn = this._Configuration.GetDataItemDefinition("ModbusOverHartStartingAddress");
                        }
                    // Items that have no configuration definition are skipped without affecting
                    // their result.
                    if (varDefn != null)
                    {
                        varDefn.Value = Convert.ToString(itemValue.Value);
                    }
                }
            }

            return status;
        }

        #endregion
    }
}
