/*
 * Drives the start page of a meter verification widget. The constructor caches two device feature
 * flags. Initialize uses the online flag to pick the output-behaviour radio choice and starts a
 * polling thread. Each user value change refreshes the icon and warning note for the chosen output
 * behaviour. The polling thread shows or hides the communication status text until the application
 * exits, and AfterSubscribe hides the waiting text after the base subscription step has run.
 */
using SOLRELIO;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Localization;
using System.Threading;
using SOLRELIO.UI;
using System.Windows.Media.Imaging;
using System;
using SOLRELIO.Client;

namespace MeterVerification
{
    public class MVStartPageMediator:WidgetMediatorBase
    {
        #region Feature Flags
        /// <summary>
        /// Read once in the constructor. It decides which radio button is preselected and which
        /// family of warning texts (SMV or MV) is shown.
        /// </summary>
        private bool IsOnlineMV;
        private bool IsHARTDevice;
        #endregion

        #region Contructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Mediator name.</param>
        /// <param name="controller">Widget controller.</param>
        /// <param name="widgetDefinition">Mediator widget definition.</param>
        public MVStartPageMediator(string name, IWidgetController controller, WidgetDefinition widgetDefinition):base(name, controller, widgetDefinition)
        {
            IsOnlineMV = controller.Device.IsFeatureEnabled("IsOnlineMV");
            IsHARTDevice = controller.Device.IsFeatureEnabled("IsHARTDevice");
        }
        #endregion


        public override void Initialize()
        {
            // With the online flag set, the continue-measuring option stays visible and checked.
            // Otherwise it is hidden, outputs-held is checked instead, and UpdateOutputType is
            // called directly so the image and note match that preselected choice.
            RadioButton ContinueMeasuring = _DeviceWidget.GetControl("ContinueMeasuring") as RadioButton;
            // We need to show the radio choice to user for SMV, for LMV we set it to LMV values only
            if (IsOnlineMV)
                ContinueMeasuring.SetDataItemChecked(true);
            else
            {
                ContinueMeasuring.Visible = false;
                RadioButton OutputHeldatLMV = _DeviceWidget.GetControl("OutputsHeldatLMV") as RadioButton;
                OutputHeldatLMV.SetDataItemChecked(true);
                UpdateOutputType("OutputsHeldatLMV");
            }
            // Polling runs on its own thread so the two-second sleep does not block Initialize;
            // the loop ends only when App.Exit becomes true.
            Thread th = new Thread(new ThreadStart(UpdateCommunicationStatus));
            th.Start();
        }


        public override void AfterSubscribe(object sender, SOLRELIO.Client.SubscriptionEvent eventArgs)
        {
            base.AfterSubscribe(sender, eventArgs);
            _DeviceWidget.HideControl(_DeviceWidget.GetControl("ScreenWaitTxt"));
        }


        private void UpdateCommunicationStatus()
        {
            StaticTextBlock ConnectedTime = _DeviceWidget.GetControl("CommunicationStatus") as StaticTextBlock;
            while (!App.Exit)
            {
                try
                {
                    // A status of 1 makes the communication status text visible and any other
                    // value hides it; the check repeats every 2000 ms.
                    int CommStatus = Device.DataSource.GetCommunicationStatus();

                    if (CommStatus == 1)
                    {
                        if (ConnectedTime != null)
                            ConnectedTime.Visible = true;
                    }
                    else
                    {
                        if (ConnectedTime != null)
                            ConnectedTime.Visible = false;
                    }
                    Thread.Sleep(2000);
                }
                catch (Exception) { }
            }
        }

        public override void UserValueChanged(object sender, DataItemEventArgs eventArgs)
        {
            base.UserValueChanged(sender, eventArgs);
            // The changed item's name selects the output behaviour. Names other than the three
            // radio choices reach the default case and leave the image and note as they were.
            UpdateOutputType(eventArgs.Item.Name);
        }

        private void UpdateOutputType(string Name)
        {
            ImageControl OutputBehaviourImage = _DeviceWidget.GetControl("Output_Behaviour_Image") as ImageControl;
            StaticTextBlock OutputBehaviourNote = _DeviceWidget.GetControl("Output_Behaviour_Note") as StaticTextBlock;
            // BeginInit must come before UriSource is set and EndInit after it. The default case
            // returns before EndInit, so no image is assigned in that case.
            BitmapImage Source = new BitmapImage();
            Source.BeginInit();
            switch (Name)
            {
                case "ContinueMeasuring":
                    {
                        Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/TickMark.ico", UriKind.Relative);
                        OutputBehaviourNote.SetLabelText(_DeviceWidget.ResourceProvider.GetString("Continue_Measure_warning"));

                        break;
                    }
                case "OutputsHeldatLMV":
                    {
                        Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/ExlamatoryMark.ico", UriKind.Relative);
                        // With IsOnlineMV true the key is SMV_Outputs_at_LMV_warning, and
                        // otherwise MV_Outputs_at_LMV_warning. The fault case below makes the same
                        // choice.
                        OutputBehaviourNote.SetLabelText(_DeviceWidget.ResourceProvider.GetString(IsOnlineMV ? "SMV_Outputs_at_LMV_warning" : "MV_Outputs_at_LMV_warning"));
                        break;
                    }
                case "OutputsatFault":
                    {
                        Source.UriSource = new Uri("/MeterVerification;component/AppData/Images/ExlamatoryMark.ico", UriKind.Relative);
                        OutputBehaviourNote.SetLabelText(_DeviceWidget.ResourceProvider.GetString(IsOnlineMV ? "SMV_Outputs_at_fault_warning" : "MV_Outputs_at_fault_warning"));
                        break;
                    }
                default:
                    return;
            }
            Source.EndInit();
            OutputBehaviourImage.Source = Source;
        }

    }
}
