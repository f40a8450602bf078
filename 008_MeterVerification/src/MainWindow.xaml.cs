/*
 * Hosts a meter verification method widget in a window, adds its own entries to the native system
 * menu and routes help and close requests. The constructor builds one About entry, whose header
 * depends on a device feature flag, registers the window in the container and records it as the
 * static dialog owner. On Loaded the entries are inserted into the system menu and WndProc is
 * hooked, so that choosing the About entry opens the About dialog. LaunchMethodWidget builds the
 * widget from the device configuration and places it in popupContent. The window is shown modally
 * only when the widget calls back after choosing or loading its method path. Closing asks that
 * widget whether it may close before the process exits.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;

#endregion

namespace MeterVerification
{
    /// <summary>
    ///   Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow: WindowControl, IWidgetLauncher
    {
        /// <summary>
        /// Win32 message ids checked in WndProc: a system menu command, and a menu about to open.
        /// </summary>
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint WM_INITMENUPOPUP = 0x0117;

        /// <summary>
        /// With bRevert false this returns the handle of the window's own system menu, which
        /// InsertMenu and EnableMenuItem then modify.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32", SetLastError = true, CharSet = CharSet.Auto)]
        static extern bool InsertMenu(IntPtr hmenu, int position, uint flags, uint item_id, [MarshalAs(UnmanagedType.LPTStr)] string item_text);

        /// <summary>
        /// InsertMenu flags: with MF_BYPOSITION the position is an index, and -1 appends at the
        /// end; with MF_BYCOMMAND the position is read as a command id.
        /// </summary>
        const uint MF_SEPARATOR = 0x00000800;
        const uint MF_BYCOMMAND = 0x00000000;
        const uint MF_BYPOSITION = 0x00000400;
        const uint MF_STRING = 0x00000000;

        [DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        private const uint MF_ENABLED = 0x00000000;
        private const uint MF_DISABLED = 0x00000002;
        /// <summary>
        /// Handle of this window's system menu, set in MainWindow_Loaded; WndProc compares it with
        /// the wParam of WM_INITMENUPOPUP to tell the system menu from other popups.
        /// </summary>
        IntPtr systemMenu;

        private WindowInteropHelper windowintrohelper;

        private BrushConverter brushConverter = new BrushConverter();

        /// <summary>
        /// Custom system menu entries. WndProc and MainWindow_Loaded enumerate them, so the
        /// constructor assigns an empty collection before either can run.
        /// </summary>
        public static readonly DependencyProperty MenuItemsProperty =
            DependencyProperty.Register("MenuItems",
            typeof(FreezableCollection<SystemMenuItem>),
            typeof(MainWindow),
            new PropertyMetadata(OnMenuItemsChanged));

        public FreezableCollection<SystemMenuItem> MenuItems
        {
            get { return (FreezableCollection<SystemMenuItem>)GetValue(MenuItemsProperty); }
            set { SetValue(MenuItemsProperty, value); }
        }

        private static void OnMenuItemsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as MainWindow;
            if (window != null)
                if (e.NewValue != null)
                    window.MenuItems = e.NewValue as FreezableCollection<SystemMenuItem>;
        }

        /// <summary>
        /// Window hook added in MainWindow_Loaded. It returns zero for every message and sets
        /// handled only for the two cases below, so all other messages reach WPF's normal
        /// processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, Int32 msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch ((uint)msg)
            {
                case WM_SYSCOMMAND:
                    // For WM_SYSCOMMAND the wParam holds the id of the chosen command; ids that
                    // match no custom entry, such as the standard move or close commands, leave
                    // handled false.
                    SystemMenuItem FoundItem = MenuItems.Where(mi => mi.Id == wParam.ToInt32()).FirstOrDefault();
                    if (FoundItem != null)
                    {
                        // Compares against the exact header strings assigned in the constructor,
                        // so changing either text there needs the same change here.
                        if (FoundItem.Header == "About Meter Verification v3.0" || FoundItem.Header == "About Smart Meter Verification v3.0")
                        {
                            if (Device != null)
                            {
                                AboutMeterVerification am = new AboutMeterVerification(Device);
                                am.Owner = MeterVerificationWindowOwner.WindowOwner;
                                am.ShowDialog();
                            }
                        }
                        // Any matching entry is marked handled, even when Device is null and no
                        // dialog opens.
                        handled = true;
                    }
                    break;
                case WM_INITMENUPOPUP:
                    // Each time the system menu opens, every custom entry is enabled again by its
                    // id.
                    if (systemMenu == wParam)
                    {
                        foreach (SystemMenuItem item in MenuItems)
                        {
                            EnableMenuItem(systemMenu, (uint)item.Id, MF_ENABLED);
                        }
                        handled = true;
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        #region Public Members

        /// <summary>
        /// Topmost is set here and cleared in MainWindow_Loaded, so the window starts in front.
        /// MenuItems gets its one entry here, before Loaded reads it.
        /// </summary>
        public MainWindow(IDevice device, IDPIContainer SOLRELIOUnityContainer)
        {
            this.InitializeComponent();
            this.Topmost = true;
            MenuItems = new FreezableCollection<SystemMenuItem>();
            MeterVerificationWindowOwner.WindowOwner = this;
            SystemMenuItem newItem = new SystemMenuItem();

            // The feature flag selects one of the two About headers that WndProc recognises.
            if (device.IsFeatureEnabled("IsOnlineMV"))
            {
                newItem.Header = "About Smart Meter Verification v3.0";
            }
            else
            {
                newItem.Header = "About Meter Verification v3.0";
            }

            MenuItems.Add(newItem);
            this.ResizeMode = System.Windows.ResizeMode.CanMinimize;
            // Makes this window resolvable from the container under the name
            // "MeterVerificationWindow".
            SOLRELIOUnityContainer.RegisterInstanceWithLifetimeManager<MainWindow>("MeterVerificationWindow", this);
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ShowInTaskbar = true;
            Loaded += MainWindow_Loaded;
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/MeterVerification;component\\AppData\\Images\\GalravioMeterVerification.ico"));
            BitmapImage aboutImage = new BitmapImage(new Uri("pack://application:,,,/MeterVerification;component\\AppData\\Images\\GalravioMeterVerification.ico"));
            Device = device;
            Focus();
            this.Closing += MainWindow_Closing;
        }

        #endregion

        #region Private Methods

        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.Topmost = false;

            WindowInteropHelper w = new WindowInteropHelper(this);
            // The native handle exists only once the window has been created, which is why menu
            // work and hooking happen in Loaded rather than in the constructor.
            systemMenu = GetSystemMenu(w.Handle, false);

            // A separator is appended at the end of the system menu before the custom entries, and
            // only if there are any.
            if (MenuItems.Count > 0)
                InsertMenu(systemMenu, -1, MF_BYPOSITION | MF_SEPARATOR, 0, string.Empty);

            foreach (SystemMenuItem item in MenuItems)
            {
                // item.Id serves both as the insertion reference and as the command id that
                // WndProc later matches.
                InsertMenu(systemMenu, item.Id, MF_BYCOMMAND | MF_STRING, (uint)item.Id, item.Header);
            }

            HwndSource source = HwndSource.FromHwnd(w.Handle);
            source.AddHook(new HwndSourceHook(WndProc));
            // Binds ApplicationCommands.Help to HelpExecuted. CanHelpExecute always returns true,
            // so the command is always available.
            CommandBinding helpCommandBinding = new CommandBinding(ApplicationCommands.Help);
            helpCommandBinding.CanExecute += new CanExecuteRoutedEventHandler(CanHelpExecute);
            helpCommandBinding.Executed += new ExecutedRoutedEventHandler(HelpExecuted);
            CommandBindings.Add(helpCommandBinding);
        }
        private void CanHelpExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        private void HelpExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            String fileName = SnapOnApplication.GetAbsoultePath("\\MeterVerification.chm");
            // Default topic, kept when no method widget is shown, it has no active page, or the
            // page name matches none of the cases.
            String HelpTopicInChm = "Sensor and Transmitter Configuration Panel.htm";
            var activeWidget = popupContent.Content as MethodWidget;
            if (activeWidget != null)
            {
                var widget = activeWidget.GetActiveWidget();
                if (widget != null)
                {
                    // Display Help
                    switch (widget.Name)
                    {
                        case "DeviceInfoPage":
                            HelpTopicInChm = "Sensor and Transmitter Configuration Panel.htm";
                            break;
                        case "TestDefinitionPage":
                            HelpTopicInChm = "Test Definition Panel.htm";
                            break;
                        case "MVStartPage":
                            HelpTopicInChm = "Start Panel.htm";
                            break;
                        case "MVResultPage":
                            HelpTopicInChm = "Test Results Panel.htm";
                            break;
                        case "MVReportPage":
                            HelpTopicInChm = "Report Panel.htm";
                            break;
                    }
                }
            }

            // Opens the compiled help file at the chosen topic, with no parent control.
            Help.ShowHelp(null, fileName, HelpTopicInChm);
        }
        // Overriding the WindowClosing method
        public override void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Only a hosted MethodWidget can veto closing. If PrepareToClose returns false the
            // close is cancelled; with any other content the close goes ahead untouched.
            if (popupContent.Content is MethodWidget)
            {
                var methodWidget = popupContent.Content as MethodWidget;
                if (methodWidget.PrepareToClose())
                {
                    Disconnect();
                }
                else
                {
                    e.Cancel = true;
                }
            }
        }

        private void Disconnect()
        {
            // Sets the application exit flag and shuts down the COM server before ending the
            // process with exit code 0; an exception from Environment.Exit is logged.
            App.Exit = true;
            AMSComServer.Instance.Exit();
            try
            {
                System.Environment.Exit(0);
            }
            catch (Exception ex)
            {
                SOLRELIO.Log.Error("Exception Captured", ex);
            }
            Device.Stop();
            Device.Disconnect();
        }

        #region Implementation of IWidgetLauncher

        public void Launch(string widgetSetName)
        {
        }

        /// <summary>
        /// Resolves the definition by name, creates the widget through the device's control factory
        /// with _Container, and wires its finish event to close this window. It replaces
        /// popupContent and hides actionPanel. ShowMethodWindow is passed as the callback, so the
        /// window opens modally from there.
        /// </summary>
        public void LaunchMethodWidget(string widgetName)
        {
            MethodWidgetDefinition widgetDef = Device.DeviceConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;
            MethodWidget widget = Device.ControlFactory.CreateWidget(_Container, Device, null, widgetDef) as MethodWidget;
            widget.FinishMethodClicked += OnMethodFinish;
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            widget.MethodWidgetDefinition = widgetDef;
            widget.SetParentWindow(this);
            popupContent.Content = widget;
            actionPanel.Visibility = System.Windows.Visibility.Collapsed;
            widget.ChooseOrLoadMethodPath(ShowMethodWindow);
        }

        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            Close();
        }

        /// <summary>
        /// The methodLoaded argument is ignored; the call only opens the window as a dialog.
        /// </summary>
        public void ShowMethodWindow(object methodLoaded)
        {
            ShowDialog();
        }

        void widget_FinishMethodClicked(object sender, IMethodPage currentPage)
        {
            Close();
        }
        /// <summary>
        /// Prefixes the device name when there is one, e.g. DeviceName "X1" and windowName "Start"
        /// give the title "X1 - Start".
        /// </summary>
        private void SetWindowTitle(string windowName)
        {
            if (Device.DeviceName != null)
                Title = Device.DeviceName + " - " + windowName;
            else
                Title = windowName;
        }

        #endregion


        #region ITabWidgetLauncher Members

        public IDevice Device { get; set; }

        public IDPIContainer _Container { get; set; }

        private ITabWidgetLauncher _SelectedLauncher;

        /// <summary>
        /// Forwards to the selected tab launcher, which must be assigned before this is called.
        /// </summary>
        public void Remove(string widgetName)
        {
            _SelectedLauncher.Remove(widgetName);
        }

        /// <summary>
        /// Always unsubscribes OnMethodFinish, but disposes the widget only when it has a
        /// Controller.
        /// </summary>
        private void DisposeMethodWidget()
        {
            var activeWidget = popupContent.Content as MethodWidget;
            if (activeWidget != null)
            {
                activeWidget.FinishMethodClicked -= OnMethodFinish;

                if (activeWidget.Controller != null)
                {
                    activeWidget.Dispose();
                    activeWidget = null;
                }
            }

        }
        protected override void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                if (popupContent.Content is MethodWidget)
                {
                    DisposeMethodWidget();
                }
            }
        }

        /// <summary>
        /// _SelectedLauncher must be a TabWidgetLauncher, or the cast throws.
        /// </summary>
        public void RemoveAll()
        {
            //hack to remove all widgets for launcher tab (migration was risky to do more than simple work around)
            if (_SelectedLauncher != null)
            {
                ((TabWidgetLauncher)_SelectedLauncher).Items.Clear();
                // The tab items are cleared before the launcher's RemoveAll closes its widgets.
                _SelectedLauncher.RemoveAll();
            }
        }

        #endregion


        public WidgetDefinition widgetdef { get; set; }

        #region Private Utility Methods

        private void OnHelp(object sender, RoutedEventArgs e)
        {
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #endregion
    }

    /// <summary>
    /// Static holder for the most recently constructed MainWindow, used as the owner of the About
    /// dialog.
    /// </summary>
    public static class MeterVerificationWindowOwner
    {
        public static System.Windows.Window WindowOwner { get; set; }
    }
}
