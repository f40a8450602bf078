/*
 * Shows the about window. The constructor sets the same packaged icon as the image and the window
 * icon, then waits for Loaded to fill every label and the OK button from strings looked up by key
 * through Global.GetString. The OK button only closes the window.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace MVScheduler
{
    /// <summary>
    /// Interaction logic for AboutMeterVerification.xaml
    /// </summary>
    public partial class AboutMeterVerification : Window
    {
        /// <summary>
        /// Initializes a new instance of the AboutMeterVerification class.
        /// </summary>
        public AboutMeterVerification()
        {
            this.InitializeComponent();

            // The pack URI names a resource built into the MVScheduler assembly, so the icon
            // travels with the program and not as a loose file.
            this.Image.Source = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico"));
            this.Icon = new BitmapImage(new Uri("pack://application:,,,/MVScheduler;component\\Images\\GalravioMvScheduler.ico"));
            this.Loaded += new RoutedEventHandler(AboutMeterVerification_Loaded);
        }

        void AboutMeterVerification_Loaded(object sender, RoutedEventArgs e)
        {
            this.ApplyLabels();
        }

        private void ApplyLabels()
        {
            this.AboutWindow.Title = Global.GetString("AboutWindowTitle");
            this.lblMVSchedulerVer.Content = Global.GetString("MVSVersion");
            this.TxtBuild.Text = Global.GetString("BuildNumberRevUpdate");
            this.TxtCopyRight.Text = Global.GetString("CopyRight");
            this.TxtRightsReserved.Text = Global.GetString("AllRightsReserved");
            this.BtnOk.Content = Global.GetString("res_Ok");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

    }
}
