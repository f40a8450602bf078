/*
 * Shows an About window for the meter verification tool, with all of its texts taken from the
 * device's resource provider. The constructor stores the device and its resource provider. It
 * loads the same embedded icon into the image element and the window icon, and leaves label
 * filling to the Loaded event. There, ApplyLabels picks the online or the standard title and
 * version strings by the device's "IsOnlineMV" feature. The OK button closes the window.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SOLRELIO.Network;
using SOLRELIO.Localization;

namespace MeterVerification
{
    /// <summary>
    /// Interaction logic for AboutMeterVerification.xaml
    /// </summary>
    public partial class AboutMeterVerification : Window
    {
        /// <summary>
        /// Taken from the device in the constructor; every label string set in ApplyLabels comes
        /// from this provider.
        /// </summary>
        private IResourceProvider _ResourceProvider;
        private IDevice _Device;

        /// <summary>
        /// Initializes the instance of AboutMeterVerification class.
        /// </summary>
        /// <param name="Device">IDevice instance</param>
        public AboutMeterVerification(IDevice Device)
        {
            InitializeComponent();
            _Device = Device;
            _ResourceProvider = Device.ResourceProvider;
            // Pack URI into this assembly's embedded resources; the same icon is loaded again for
            // the window icon on the next line.
            Image.Source = new BitmapImage(new Uri(@"pack://application:,,,/MeterVerification;component\AppData\Images\GalravioMeterVerification.ico"));
            this.Icon = new BitmapImage(new Uri(@"pack://application:,,,/MeterVerification;component\AppData\Images\GalravioMeterVerification.ico"));
            this.Loaded += new RoutedEventHandler(AboutMeterVerification_Loaded);
        }

        void AboutMeterVerification_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Applying localized labels to the window
        /// </summary>
        private void ApplyLabels()
        {
            if (_Device.IsFeatureEnabled("IsOnlineMV"))
            {
                MVAboutWindow.Title = _ResourceProvider.GetString("MVSmartAboutWindowTitle");
                lblMVVersion.Content = _ResourceProvider.GetString("MVOnlineVersion");
            }
            else
            {
                MVAboutWindow.Title = _ResourceProvider.GetString("MVAboutWindowTitle");
                lblMVVersion.Content = _ResourceProvider.GetString("MVVersion");
            }
            TxtBuild.Text = _ResourceProvider.GetString("BuildNumberRevUpdate");
            TxtCopyRight.Text = _ResourceProvider.GetString("CopyRight");
            TxtRightsReserved.Text = _ResourceProvider.GetString("AllRightsReserved");
            BtnOk.Content = _ResourceProvider.GetString("res_Ok");

        }

        /// <summary>
        /// Button OK click event handler
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">Routed Event Argument</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
