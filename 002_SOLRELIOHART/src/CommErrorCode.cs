namespace SOLRELIO.HART
{
    class CommErrorCode
    {
        /// <summary>
        /// Every COM_ERR_ value is COMMUNICATION_ERROR's high bit plus one lower bit. For example,
        /// 0x88 = 0x80 | 0x08 and 0xC0 = 0x80 | 0x40.
        /// </summary>
        public static readonly byte COMMUNICATION_ERROR = (byte)0x80;  /* these are mutually exclusive, with */
        public static readonly byte COM_ERR_UNDEFINED = (byte)0x81;  /* each other.  The command response */
        public static readonly byte COM_ERR_BUFFER_OVERFLOW = (byte)0x82;  /* must contain 0 in bits 0-1 of response code */
        public static readonly byte COM_ERR_RESERVED = (byte)0x84;  /* to be true. Communications error bits */
        public static readonly byte COM_ERR_LONGITUD_PARITY = (byte)0x88;  /* validate the transfer of commands, data, and replys between client and server */
        public static readonly byte COM_ERR_FRAMING = (byte)0x90;
        public static readonly byte COM_ERR_RCVR_OVERRUN = (byte)0xA0;
        public static readonly byte COM_ERR_VERTICAL_PARITY = (byte)0xC0;

        /* Command Errors defintions */

        public static readonly byte ERR_NONE = (byte)0x00;
        /// <summary>
        /// Command error values stay below 0x80, so none of them has the communication error bit
        /// set.
        /// </summary>
        public static readonly byte ERR_INVALID_SELECTION = (byte)0x02;
        public static readonly byte ERR_PARAMETER_TOO_LARGE = (byte)0x03;
        public static readonly byte ERR_PARAMETER_TOO_SMALL = (byte)0x04;
        public static readonly byte ERR_TOO_FEW_DATA_BYTES = (byte)0x05;
        public static readonly byte ERR_XMTR_SPECIFIC = (byte)0x06;
        public static readonly byte ERR_WRITE_PROTECTED = (byte)0x07;
        public static readonly byte WARN_SET_NEAREST = (byte)0x08;
        public static readonly byte MULTIDROP_MODE = (byte)0x0B;
        public static readonly byte ERR_ACCESS_RESTRICTED = (byte)0x10;
        /* Response Code definitions */

        public static readonly byte ERR_BUSY = (byte)0x20;
        public static readonly byte ERR_NO_COMMAND = (byte)0x40;
    }
}
