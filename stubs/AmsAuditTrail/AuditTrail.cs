// Stand-in for the AMS audit-trail COM objects (Emerson.AMS.Public.AmsAtTlb.Interop; ProgIDs
// AmsAtInter.EvtWriteIter and AmsAtInter.EvtWriteBrokerProxy): only what the SOLRELIO audit-trail
// writers call. An event iterator holds the named items of one event (an item set again takes the new
// value); the broker proxy logs an event by keeping a copy of its items in the audit trail
// (EvtWriteBrokerProxy.Events), shared by every proxy of the process as the AMS server's one audit trail.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Emerson.AMS.Public.AmsAtTlb.Interop
{
    /// <summary>Sets the named items of an event; 5000 (S_EWBP_METHOD_EXECUTION_SUCCESS) on success.</summary>
    public interface IIterByName
    {
        short SetItemByName(string name, string value);
    }

    /// <summary>The event data an iterator holds, as handed to the broker.</summary>
    public interface IData
    {
    }

    public interface IEventWriteBrokerProxy
    {
        short LogEvent(IData data);
    }

    internal static class EventResult
    {
        public const short Success = 5000;
        public const short WrongEventDetailedData = 5009;
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("AmsAtInter.EvtWriteIter")]
    public class EvtWriteIter : Velledex.AMS.Public.AmsAtTlb.Interop.IIterByName, Velledex.AMS.Public.AmsAtTlb.Interop.IData
    {
        internal readonly Dictionary<string, string> Items = new Dictionary<string, string>();

        public short SetItemByName(string name, string value)
        {
            Items[name] = value;
            return EventResult.Success;
        }
    }

    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("AmsAtInter.EvtWriteBrokerProxy")]
    public class EvtWriteBrokerProxy : Velledex.AMS.Public.AmsAtTlb.Interop.IEventWriteBrokerProxy
    {
        private static readonly List<IDictionary<string, string>> events = new List<IDictionary<string, string>>();

        /// <summary>The events logged so far, each as its named items, oldest first.</summary>
        public static IList<IDictionary<string, string>> Events
        {
            get { lock (events) return events.ToArray(); }
        }

        public short LogEvent(IData data)
        {
            var iterator = data as EvtWriteIter;
            if (iterator == null)
                return EventResult.WrongEventDetailedData;
            lock (events)
                events.Add(new Dictionary<string, string>(iterator.Items));
            return EventResult.Success;
        }
    }
}

namespace Velledex.AMS.Public.AmsAtTlb.Interop
{
    // 008 names the same type library under this namespace: the same interfaces.
    public interface IIterByName : Emerson.AMS.Public.AmsAtTlb.Interop.IIterByName
    {
    }

    public interface IData : Emerson.AMS.Public.AmsAtTlb.Interop.IData
    {
    }

    public interface IEventWriteBrokerProxy : Emerson.AMS.Public.AmsAtTlb.Interop.IEventWriteBrokerProxy
    {
    }
}
