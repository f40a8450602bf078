using System;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Client;
using SOLRELIO.Localization;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Windows;
using System.Windows;

namespace MeterVerification
{
    /// <summary>
    /// Operation to View Config Changes
    /// </summary>
    public class ViewConfigChanges : OperationBase, IOperation
    {

        #region Properties

        /// <summary>
        /// Has to be filled in before Execute, since the text shown is whatever it holds at that
        /// time.
        /// </summary>
        public String ConfigChangeDetails;
        private IWidgetController _Controller;
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">Controller</param>
        public ViewConfigChanges(IWidgetController controller)
            : base(controller)
        {
            //Store Controller reference
            this._Controller = controller;
        }
        #endregion

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public bool Execute()
        {
            // Marshalled to the UI thread; Invoke blocks until the user closes the message box.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
              new Action(() => DPIMessageBox.Show(ConfigChangeDetails, _Controller.ResourceProvider.GetString("ConfigChangedTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information)));
            // Done
            return true;

        }

    }
    /// <summary>
    /// Operation to View Zero Changes
    /// </summary>
    public class ViewZeroChanges : OperationBase, IOperation
    {

        #region Properties

        /// <summary>
        /// Has to be filled in before Execute, since this is the body of the message shown.
        /// </summary>
        public String ZeroChangeDetails;
        private IWidgetController _Controller;
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">Controller</param>
        public ViewZeroChanges(IWidgetController controller)
            : base(controller)
        {
            //Store Controller reference
            this._Controller = controller;
        }
        #endregion

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public bool Execute()
        {

            // Invoke blocks the caller until the dialog is closed.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            new Action(() => DPIMessageBox.Show(ZeroChangeDetails, _Controller.ResourceProvider.GetString("ZeroChangedTitle"), DPIMessageBoxButtons.OK, MessageBoxImage.Information)));
            // Done
            return true;

        }

    }

    /// <summary>
    /// Operation to View Previous Button Results
    /// </summary>
    public class ViewPreviousButtonResults : OperationBase, IOperation
    {

        #region Properties

        /// <summary>
        /// Not read by this operation.
        /// </summary>
        public String ZeroChangeDetails;
        private IWidgetController _Controller;
        #endregion

        #region Constructor and Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="controller">Controller</param>
        public ViewPreviousButtonResults(IWidgetController controller)
            : base(controller)
        {
            //Store Controller reference
            this._Controller = controller;
        }
        #endregion

        /// <summary>
        /// Executes the operation.
        /// </summary>
        public bool Execute()
        {
            // The popup gets a new window for each call, so no state is carried from one view to
            // the next.
            PopupWindow pw = new PopupWindow(_DeviceWidget.Device);
            // The popup builds its widget with the main window's container.
            MainWindow mainWindow = ((WidgetControl)_DeviceWidget.Widget).ParentWindow as MainWindow;
            pw._Container = mainWindow == null ? null : mainWindow._Container;
            // The owning widget is deactivated while the popup is open and activated again after
            // it closes.
            _DeviceWidget.Widget.DeactivateWidget();
            // Blocks when the method path loads, because the popup opens with ShowDialog; if no
            // dialog is shown, the widget is activated again at once.
            pw.LaunchMethodWidget("ViewPreviousTestResults");
            _DeviceWidget.Widget.ActivateWidget();
            return true;

        }

    }

}
