using System.Windows;
using System.Windows.Controls;

namespace MeterVerification
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class Splash : Window
    {
        /// <summary>
        /// Splash window containing one image, imgSplash. No image source is set in this class.
        /// </summary>
        public Splash()
        {
            InitializeComponent();
        }
    }
}
