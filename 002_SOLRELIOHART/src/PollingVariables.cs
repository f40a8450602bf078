using System;
using SOLRELIO.Common;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    /// <summary>
    /// Tells whether a polled variable (PollingValue) sits in one of the four polling slots, and
    /// in which.
    /// </summary>
    public class PollingVariables
    {
        private HartDataSource _HartDataSource;

        public PollingVariables(HartDataSource dataSource)
        {
            _HartDataSource = dataSource;
        }

        public short PollingValue { get; set; }

        public bool PollingAssignedtoAnySlot()
        {
            return GetPollingSlot() >= 0;
        }

        /// <summary>
        /// The slot (0 to 3) that holds PollingValue, or -1 when none does or the slots cannot be read.
        /// </summary>
        public int GetPollingSlot()
        {
            ItemCollection slots = new ItemCollection();
            foreach (string name in ClearSlots.SlotNames)
            {
                slots.Add(new Item(name));
            }
            ItemValueResultCollection values;
            DiagnosticInfoCollection diagnosticInfos;
            if (StatusCode.IsGood(_HartDataSource.Read(new OperationContext(), slots, out values, out diagnosticInfos)))
            {
                for (int slot = 0; slot < ClearSlots.SlotNames.Length; slot++)
                {
                    ItemValueResult value = values[ClearSlots.SlotNames[slot]];
                    if (value != null && value.Value != null && Convert.ToInt16(value.Value) == PollingValue)
                    {
                        return slot;
                    }
                }
            }
            return -1;
        }
    }
}
