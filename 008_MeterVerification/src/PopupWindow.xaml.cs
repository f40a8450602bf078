using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Controls;
using SOLRELIO.Network;
using SOLRELIO.DortaTro;
using SOLRELIO.UI;


namespace MeterVerification
{
    /// <summary>
    /// Interaction logic for PopupWindow.xaml
    /// </summary>
    public partial class PopupWindow : WindowControl, IWidgetLauncher, IDisposable
    {
        #region Fields

        /// <summary>
        /// The Popup Device Info section
        /// </summary>
        private Section _DeviceInfoSection;

        /// <summary>
        /// Holds the tab launcher built by LaunchWidget; stays null when only LaunchMethodWidget
        /// has run, so OnApply and RemoveAll check it before use while Remove does not.
        /// </summary>
        private ITabWidgetLauncher _SelectedLauncher;
       
        public SOLRELIO.Common.WidgetDefinition widgetdef { get; set; }
        public SOLRELIO.UI.IDPIContainer _Container { get; set; }
        #endregion

        /// <summary>
        /// Must be set before any launch, since labels, widget definitions and the title all come
        /// from this device.
        /// </summary>
        public IDevice Device { get; set; }

        #region Constructor And Destructor

        System.Windows.Media.BrushConverter brushConverter = new System.Windows.Media.BrushConverter();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">The parent device</param>
        public PopupWindow(IDevice device)
        {
            InitializeComponent();
            // Manual sizing keeps the window at its set size instead of growing with the hosted
            // widget.
            this.SizeToContent = SizeToContent.Manual;
            this.ShowInTaskbar = true;
            // The icon is loaded from a pack URI in this assembly, so the image must stay built as
            // a resource at that path or construction throws.
            this.Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MeterVerification;component\\AppData\\Images\\GalravioMeterVerification.ico"));
            Device = device;
            // Labels are applied only after Device is assigned, because they are read from the
            // device's resource provider.
            ApplyLabel();
        }


        private void ApplyLabel()
        {
            btnApply.Content = Device.ResourceProvider.GetString("res_Apply");
            btnCancel.Content = Device.ResourceProvider.GetString("res_Cancel");
        }
        /// <summary>
        /// Destructor
        /// </summary>
        public void Dispose()
        {
        }

        #endregion

        /// <summary>
        /// Launch the widget by specifying name
        /// 
        /// 
        /// </summary>
        /// <param name="widgetSetName"></param>
        public void Launch(string widgetSetName)
        {
         
        }

        #region Events

        /// <summary>
        /// Event fired when the selection is changed on widget tab.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Controls.SelectionChangedEventArgs"/> instance containing the event data.</param>
        private void PopupWindow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Get the selected tabitem
            TabItem tabItem = (_SelectedLauncher as TabControl).SelectedItem as TabItem;

            // Selection can briefly be empty while tabs are cleared, so a null item is ignored.
            if (tabItem == null) return;

            //Cast the content as widget
            IWidget widget = tabItem.Content as IWidget;

            // Only named widgets drive the Apply state; an unnamed widget leaves the button as it
            // was.
            if (widget == null || String.IsNullOrEmpty(widget.WidgetName)) return;

            //Get the save enabled property of the widget definition from the content (Widget Definition) and check its state. 
            //if enabled then enable save else disable the save button.
            if ((widget.Definition as WidgetDefinition).CanSave)
            {
                btnApply.IsEnabled = true;
            }
            else
            {
                btnApply.IsEnabled = false;
            }

        }

        #endregion

        #region Launchers

        /// <summary>
        /// Launch the widget by specifying name
        /// </summary>
        /// <param name="widgetName">The name of the widget to launch.</param>
        public void LaunchWidget(string widgetName)
        {

            //Create Launcher 
            ITabWidgetLauncher launcher = new TabWidgetLauncher();
            // The launcher needs the device before any widget is added to it.
            launcher.Device = Device;
            //Create Widget Definition
            WidgetDefinition widgetDef = Device.DeviceConfiguration.GetWidgetDefinition(widgetName);
            
            // Unlike the method path, the tab widget is created without the container.
            IWidget widget = Device.ControlFactory.CreateWidget(null,Device, null, widgetDef);

            widget.WidgetName = widgetName;
            // Create Widget

            widget.EnableCloseWidget = true;

            //Add Widget to the Launcher
            TabItem item = new TabItem()
            {
                Header = Device.ResourceProvider.GetString(widgetDef.Label),
                Content = widget
            };
            // Tab navigation is turned off on the item so the Tab key does not cycle through the
            // tab headers.
            KeyboardNavigation.SetTabNavigation(item, KeyboardNavigationMode.None);
            (launcher as TabControl).Items.Add(item);

            //Add the Launcher to the launch content
            popupContent.Content = launcher;


            //Set the window title
            SetWindowTitle(Device.ResourceProvider.GetString(widgetDef.Label));

            //** Set the selected launcher
            _SelectedLauncher = launcher;

            //Get the selectionchanged's event of the underlying launcher content
            (_SelectedLauncher as TabControl).SelectionChanged += PopupWindow_SelectionChanged;
            // The Apply and Cancel panel is shown only for tab widgets; method widgets hide it and
            // use their own buttons.
            actionPanel.Visibility = Visibility.Visible;

            // Blocks until the window closes, so the caller resumes only after the user is done.
            ShowDialog();

        }

        /// <summary>
        /// Hosts a method widget; the window is shown only once the method path has loaded, through
        /// ShowMethodWindow.
        /// </summary>
        public void LaunchMethodWidget(string widgetName)
        {
            //Create Widget Definition
            MethodWidgetDefinition widgetDef = Device.DeviceConfiguration.GetWidgetDefinition(widgetName) as MethodWidgetDefinition;

            //Create Widget
            MethodWidget widget = Device.ControlFactory.CreateWidget(_Container,Device, null, widgetDef) as MethodWidget;

            //** Add the fininsh method event
            widget.FinishMethodClicked += OnMethodFinish;
            widget.WidgetName = widgetName;
            widget.EnableCloseWidget = true;
            widget.MethodWidgetDefinition = widgetDef;
            // The widget gets this window as its parent so its dialogs can be owned by it.
            widget.ParentWindow = this;
            //Set the launch content
            popupContent.Content = widget;
            // Method pages provide their own navigation, so the shared action buttons are hidden.
            actionPanel.Visibility = Visibility.Collapsed;
            // ChooseOrLoadMethodPath calls back into ShowMethodWindow, and that callback is what
            // opens the dialog.
            widget.ChooseOrLoadMethodPath(new GenericCallback(ShowMethodWindow));
        }
        private void OnMethodFinish(object sender, IMethodPage currentPage)
        {
            // Finishing the method closes the popup, which returns control to whoever called
            // ShowDialog.
            Close();
        }
        public void ShowMethodWindow(object methodLoaded)
        {
            // The loaded method object is not used; the callback only signals that it is time to
            // show the window.
            ShowDialog();
        }
        #endregion

        private void widget_FinishMethodClicked(object sender, IMethodPage currentPage)
        {
            Close();
        }

        private void SetWindowTitle(string windowName)
        {
            // Without a device name the title is only the widget label, with no leading separator.
            if (Device.DeviceName != null)
                this.Title = Device.DeviceName + " - " + windowName;
            else
                this.Title = windowName;

        }

        #region Implementation of ITabWidgetLauncher

        public void Remove(string widgetName)
        {
            // Assumes a tab launcher exists, so this applies only after LaunchWidget.
            _SelectedLauncher.Remove(widgetName);
        }

        private void DisposeMethodWidget()
        {
            //Unsubscribe from the event
            MethodWidget widget = popupContent.Content as MethodWidget;

            if (widget != null)
            {
                // The finish handler is detached before disposing so a late event cannot close a
                // window that is being torn down.
                widget.FinishMethodClicked -= OnMethodFinish;
                // Only a widget with a controller is disposed; one without a controller is just
                // unsubscribed.
                if (widget.Controller != null)
                {
                    widget.Dispose();
                    widget = null;
                }
            }
        }

        /// <summary>
        /// Dispose the widget.
        /// </summary>
        /// <param name="isDisposable">if true dispose else not dispose</param>
        protected override void Dispose(bool isDisposable)
        {
            // Only method widgets need explicit cleanup here; tab launcher content is not
            // disposed.
            if (isDisposable && popupContent.Content is MethodWidget)
            {
                DisposeMethodWidget();
            }
        }

        public void RemoveAll()
        {
            TabWidgetLauncher tabWidgetLauncher = _SelectedLauncher as TabWidgetLauncher;
            if (_SelectedLauncher != null)
            {
                // The tab items are cleared before the launcher's own RemoveAll runs.
                tabWidgetLauncher.Items.Clear();
                _SelectedLauncher.RemoveAll();
            }
        }
        #endregion

        #region Action Event Handlers
        /// <summary>
        /// Save the changes contained on the selected widget on the selected launcher.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnApply(object sender, RoutedEventArgs e)
        {
            if (_SelectedLauncher != null)
            {
                IWidget selectedWidget = _SelectedLauncher.GetActiveWidget();

                if (selectedWidget != null)
                {
                    // The controller is looked up by the widget's ToString value, so that value
                    // has to match the name the device registered it under.
                    IWidgetController controller = Device.GetWidget(selectedWidget.ToString());
                    // The write is asynchronous; the window stays open and the hot items are
                    // cleared only on a good status with results.
                    controller.AsyncIO.WriteHotItemsAsync(1, (writeResponse) =>
                    {
                        if (StatusCode.IsGood(writeResponse.Status) && writeResponse.ResultCollection != null)
                        {
                            Log.Debug("Write Value Sucessful");
                            controller.ClearHotItems(writeResponse.ResultCollection);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Launches the help for the method.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnHelp(object sender, RoutedEventArgs e)
        {
          
        }

        /// <summary>
        /// Cancel the operation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCancel(object sender, RoutedEventArgs e)
        {
            // Closing here leads to Dispose(bool), which releases a hosted method widget.
            this.Close();
        }
        #endregion







    }
}
