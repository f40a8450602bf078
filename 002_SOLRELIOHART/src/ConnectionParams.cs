using System;
using System.Collections.Generic;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The connection parameter.
    /// </summary>
    public class ConnectionParams : Dictionary<String,Object>
    {
        /// <summary>
        /// The PORT.
        /// </summary>
        public static readonly String PORT = "PORT";

        /// <summary>
        /// The TYPE.
        /// </summary>
        public static readonly String TYPE = "TYPE";

        /// <summary>
        /// The STOP_BITS.
        /// </summary>
        public static readonly String STOP_BITS = "STOP_BITS";

        /// <summary>
        /// The PARITY.
        /// </summary>
        public static readonly String PARITY = "PARITY";

        /// <summary>
        /// The BAUD_RATE.
        /// </summary>
        public static readonly String BAUD_RATE = "BAUDRATE";

        /// <summary>
        /// The ADDRESS.
        /// </summary>
        public static readonly String ADDRESS = "ADDRESS";

        /// <summary>
        /// The TOGGLES_RTS.
        /// </summary>
        public static readonly String TOGGLES_RTS = "TOGGLES_RTS";

        /// <summary>
        /// The MASTER_TYPE.
        /// </summary>
        public static readonly String MASTER_TYPE = "MASTER_TYPE";
    }
}
