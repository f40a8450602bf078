using System.Threading;
using System.Windows;

namespace MVScheduler
{
    /// <summary>
    /// An entry the main window adds to its system menu. Each item takes its own command id, which
    /// WM_SYSCOMMAND carries back when the entry is chosen.
    /// </summary>
    public class SystemMenuItem : Freezable
    {
        // System commands use ids from 0xF000 up, so the entries count up from 0x1000.
        private static int _LastId = 0x1000;
        private readonly int _Id = Interlocked.Increment(ref _LastId);

        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(SystemMenuItem));

        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public int Id
        {
            get { return _Id; }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new SystemMenuItem();
        }
    }
}
