namespace MVScheduler
{
    /// <summary>
    /// The window that shows whether the scheduler service can be reached (the main window). Global
    /// holds it by this interface, so Global loads without WPF.
    /// </summary>
    public interface IServiceStatusWindow
    {
        void UpdateServiceComunicationStatus(bool Status);
    }
}
