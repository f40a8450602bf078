using System.Windows.Forms.Integration;
using Gigasoft.ProEssentials;
using SOLRELIO.Controls;

namespace MVSnapOnDB
{
    /// <summary>
    /// The trend graph control of the MV widgets: a Pego chart in a WindowsFormsHost. The pages
    /// take the chart with GetPego and hand it to MVTestResult or MVGraphSetting to fill.
    /// </summary>
    public class MVChartControl : DataControl
    {
        private readonly WindowsFormsHost _Host = new WindowsFormsHost();
        private Pego _Pego = new Pego();

        public MVChartControl()
        {
            _Host.Child = _Pego;
            Content = _Host;
        }

        public Pego GetPego()
        {
            return _Pego;
        }

        /// <summary>
        /// Takes the chart out of the host and disposes it.
        /// </summary>
        public override void Close()
        {
            if (_Pego != null)
            {
                _Host.Child = null;
                _Pego.Dispose();
                _Pego = null;
            }
            base.Close();
        }
    }
}
