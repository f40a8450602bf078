using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Frees the polling slots that hold a polled variable: each of the four polled-variable-code
    /// slots that holds SourceValue is set to the "not used" code.
    /// </summary>
    public class ClearSlots
    {
        #region Fields
        public static readonly string[] SlotNames = { "PolledVariableCode1", "PolledVariableCode2", "DEN_PolledVariable_Code3", "DEN_PolledVariable_Code4" };
        public const short NotUsedCode = 250;

        private HartDataSource _HartDataSource;
        #endregion

        #region Constructors
        public ClearSlots(int sourceValue, HartDataSource dataSource)
        {
            SourceValue = (short)sourceValue;
            _HartDataSource = dataSource;
        }
        #endregion

        public short SourceValue { get; set; }

        #region Methods
        /// <summary>
        /// Reads the four slots and clears each that holds SourceValue. Returns the status of the
        /// read, or of the first clearing write that failed.
        /// </summary>
        public StatusCode ClearSourceSlots(OperationContext context, DiagnosticInfo diagnosticInfo)
        {
            ItemCollection slots = new ItemCollection();
            foreach (string name in SlotNames)
            {
                slots.Add(new Item(name));
            }
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnosticInfos;
            StatusCode status = _HartDataSource.Read(context, slots, out values, out diagnosticInfos);
            if (!StatusCode.IsGood(status))
            {
                return status;
            }

            foreach (string name in SlotNames)
            {
                if (values.Contains(name) && values[name].Value != null && Convert.ToInt16(values[name].Value) == SourceValue)
                {
                    ItemResult result;
                    status = _HartDataSource.Write(context, new ItemValue(name, NotUsedCode), out result, out diagnosticInfo);
                    if (!StatusCode.IsGood(status))
                    {
                        return status;
                    }
                }
            }
            return status;
        }
        #endregion
    }
}
