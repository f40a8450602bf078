/*
 * Writes one scheduler event through AuditTrail.WriteEventLog and checks that the newest entry
 * recorded by EvtWriteBrokerProxy carries the user, reason, group, category and source application
 * fields.
 */
using System.Collections.Generic;
using System.Linq;
using Emerson.AMS.Public.AmsAtTlb.Interop;
using Xunit;

namespace MVScheduler.Tests
{
    public class AuditTrailTests
    {
        /// <summary>
        /// A scheduler event (launch, exit) reaches the AMS audit trail with its user, reason,
        /// group and category.
        /// </summary>
        [Fact]
        public void EventReachesAuditTrail()
        {
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D", "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", "Meter Verification Scheduler launched", "jsmith");

            // Last() takes the most recently appended entry, so the entry written by the call
            // above must be the last one in Events; the source application is not passed to
            // WriteEventLog but is expected as a fixed name.
            IDictionary<string, string> logged = EvtWriteBrokerProxy.Events.Last();
            Assert.Equal("jsmith", logged["AmsUserName"]);
            Assert.Equal("Meter Verification Scheduler launched", logged["EventReason"]);
            Assert.Equal("82A7A793-91C7-11d5-A5B6-006008AF8E7D", logged["EventGroupProgID"]);
            Assert.Equal("2A41ADC0-9266-11d5-A5B7-006008AF8E7D", logged["EventCategoryProgID"]);
            Assert.Equal("Meter Verification Scheduler", logged["EventSourceApplication"]);
        }
    }
}
