/*
 * Carries a retry count, a priority and a session id as a data contract, and copies all three to
 * and from Common.OperationContext.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using SOLRELIO.Util;
using Common = SOLRELIO.Common;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    /// <summary>
    /// Contains parameters for Session based operation and contains other parameters such as:
    /// Priority, Number of retry.
    /// </summary>
    [DataContract()]
    public class WcfOperationContext
    {
        /// <summary>
        /// Constructed objects start with 3 retries, priority 4 and an empty session id.
        /// DataContractSerializer skips field initializers, so a message without these members
        /// yields 0, 0 and Guid.Empty instead.
        /// </summary>
        private int _NumberOfRetry = 3;
        private int _priority = 4;
        private Guid _SessionID = Guid.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="WcfOperationContext"/> class.
        /// </summary>
        public WcfOperationContext()
        {
        }

        [DataMember()]
        public int NumberOfRetry
        {
            get { return _NumberOfRetry; }
            set { _NumberOfRetry = value; }
        }

        [DataMember()]
        public int Priority
        {
            get { return _priority; }
            set { _priority = value; }
        }

        [DataMember()]
        public Guid SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        /// <summary>
        /// Neither int is range-checked, so zero or negative values pass through unchanged.
        /// </summary>
        public Common.OperationContext CloneToOperationContext()
        {
            Common.OperationContext operationContext = new Common.OperationContext();
            operationContext.NumberOfRetry = this.NumberOfRetry;
            operationContext.Priority = this.Priority;
            operationContext.SessionID = this.SessionID;
            return operationContext;
        }

        /// <summary>
        /// operationContext must be non-null. Its three values overwrite the defaults set by the
        /// field initializers.
        /// </summary>
        public static WcfOperationContext CloneToWcfOperationContext(Common.OperationContext operationContext)
        {
            WcfOperationContext wcfOperationContext = new WcfOperationContext();
            wcfOperationContext.NumberOfRetry = operationContext.NumberOfRetry;
            wcfOperationContext.Priority = operationContext.Priority;
            wcfOperationContext.SessionID = operationContext.SessionID;
            return wcfOperationContext;
        }
    }
}
