/*
 * Drives the device information page of the wizard. On entry it shares the device identity with
 * AuditTrail and records a launch event. On Next it may ask the user about an unfinished sync,
 * refreshes the tag for some devices, and then lets the wizard advance through the callback.
 */
using System;
using SOLRELIO;
using SOLRELIO.Configuration;
using SOLRELIO.UI;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Core;
using System.Linq;

using SOLRELIO.DortaTro;
using System.Windows;
using SOLRELIO.Windows;


namespace MeterVerification
{
    class DeviceInfoPage : MethodPage
    {
        private AMSDeviceIdentity _Identity;
        
        bool IsFFDevice;
        
        public override void Enter()
        {
            base.Enter();
            // The identity must be an AMSDeviceIdentity, because the as cast gives null otherwise
            // and its properties are read in the next lines.
            _Identity = Controller.Device.Identity as AMSDeviceIdentity;

            // Assigned before the write below so that this event and later ones carry the user
            // name and tag.
            MeterVerification.AuditTrail.Identity = _Identity;

            // The resource string's placeholders {0} to {3} receive the device model, device ID,
            // sensor model and sensor serial number, in that order.
            string message = String.Format(Controller.ResourceProvider.GetString("MVSnapOnLaunched"),
                _Identity.DeviceModel, _Identity.DeviceID,
               _Identity.SensorModel, _Identity.SensorSerialNumber);
            AuditTrail.WriteEventLog("82A7A793-91C7-11d5-A5B6-006008AF8E7D",
                "2A41ADC0-9266-11d5-A5B7-006008AF8E7D", message);

            IsFFDevice = Controller.Device.IsFeatureEnabled("IsFFDevice");

        }

        public override void OnNext(LoadNextCallback callback)
        {
            //Check that building meter configuration completed or not
            var mediators = (Controller as WidgetController).MediatorCollection;
            var deviceInfoMediator = mediators["DeviceInfoPageMediator"] as DeviceInfoPageMediator;
            // The question is asked only when sync is unfinished and online verification is
            // enabled. Answering No sets StopSync and moves on, while Yes returns without calling
            // callback, so the page stays.
            if (!deviceInfoMediator.SyncCompleted && Controller.Device.IsFeatureEnabled("IsOnlineMV"))
            {
                DPIMessageBoxResults result =
                 DPIMessageBox.Show(Controller.ResourceProvider.GetString("SyncWarning"),
                 Controller.ResourceProvider.GetString("MVSnapOnVersion"),
                 DPIMessageBoxButtons.YesNo, MessageBoxImage.Question);
                if (result == DPIMessageBoxResults.No)
                {
                    deviceInfoMediator.StopSync = true;
                }
                else
                    return;

            }

            //If the software revision of the FF device is 5 or 6, then get the device Tag from Tag_Str8.
            if (IsFFDevice)
            {
                // Other revisions keep the tag already held in the identity.
                if (Controller.Device.Identity.SoftwareRevision == 5 || Controller.Device.Identity.SoftwareRevision == 6)
                {
                    _Identity.DeviceTag = Convert.ToString(Controller.GetValue("Tag_Str8"));
                }

            }

            Wizard.SetButtonState(MethodPageButtonState.Enabled | MethodPageButtonState.Visible);

            var r = (Controller as WidgetController).BindableItemCollection;
            // Calling the callback is what lets the wizard go to the next page.
            callback();
        }

        public override void OnCancel()
        {
            base.OnCancel();
        }
    }
}
