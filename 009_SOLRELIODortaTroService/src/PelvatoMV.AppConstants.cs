using SOLRELIO.DortaTro;

namespace PelvatoMV
{
    /// <summary>
    /// Codes of the meter verification run the service reads back from the device.
    /// </summary>
    public class AppConstants
    {
        /// <summary>
        /// The 2500 transmitter (HART 7) whose output board may be a Config I/O board.
        /// </summary>
        public enum COREDEVICETYPE
        {
            CORE_700 = GalravioTransmitter.TYPE_HART7_2500_2700C
        }

        /// <summary>
        /// OutputOptionBoard value of a Config I/O output board.
        /// </summary>
        public enum Output
        {
            EventConfigOutput = 5
        }

        /// <summary>
        /// StateAtAbort with abort code 0: 1 while the run goes on, 16 at its end.
        /// </summary>
        public enum StateAtAbort
        {
            Run_State = 1,
            Complete_State = 16
        }
    }
}
