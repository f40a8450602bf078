using System.Windows;

namespace MeterVerification
{
    /// <summary>
    /// An entry the main window adds to its system menu (About); Id is the WM_SYSCOMMAND id.
    /// </summary>
    public class SystemMenuItem : Freezable
    {
        public string Header { get; set; }

        public int Id { get; set; }

        protected override Freezable CreateInstanceCore()
        {
            return new SystemMenuItem();
        }
    }
}
