using Opc;
using Opc.Da;
using Opc.Dx;

namespace SOLRELIO.DortaTro
{
    /// <summary>
    /// Raw result codes returned by the asset-management server. The channel maps them to device
    /// diagnostic codes, so any code not listed here becomes plain Bad.
    /// </summary>
    public class AMSErrorCode
    {
        /// <summary>
        /// Invalid User Name is Used for the Session. Cause is typically Read must be used instead of 
        /// Write.
        /// </summary>
        public const long WRITE_ACCESS_DENIED_ERROR = -2147024891L;

        /// <summary>
        /// Other devices are also trying to communicate. Retry again.
        /// </summary>
        public const long COMM_ERROR_CODE = -2147160061L;

        /// <summary>
        /// Invalid Username used to write to a HART Command.
        /// </summary>
        public const long HART_RAWCOMMAND_WRITE_ACCESS_DENIED_ERROR = -2147024891L;

        /// <summary>
        /// Device is busy.
        /// </summary>
        public const long HART_RAWCOMMAND_COMM_ERROR = -1073479673L;

        /// <summary>
        /// Device is busy.
        /// </summary>
        public const long HART_RAWCOMMAND_COMM_ERROR1 = -2147160061L;

        /// <summary>
        /// Device is busy.
        /// </summary>
        public const long HART_RAWCOMMAND_COMM_ERROR2 = -2147160060L;
    }
}
