namespace SOLRELIO.Windows
{
    /// <summary>
    /// Holds the captions of the buttons that are displayed on a message box.
    /// </summary>
    public static class DPIMessageBoxButton
    {
        /// <summary>
        /// Shared captions set once for all message boxes, for example from localized text. They
        /// are null until assigned.
        /// </summary>
        public static string btn_OK { get; set; }

        public static string btn_Cancel { get; set; }

        public static string btn_Yes { get; set; }

        public static string btn_No { get; set; }

        public static string btn_Apply { get; set; }

        public static string btn_Discard { get; set; }
    }
}
