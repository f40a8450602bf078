/*
 * Defines boolean device features that each compute their flag once in InitializeFeature from the
 * device identity or from other features the device reports, then return that cached flag from
 * IsFeatureEnabled whatever name is passed. Several depend on others through
 * _Device.IsFeatureEnabled, such as "Is8XX", "IsHARTDevice", "IsFFDevice" and "IsOnlineMV", so
 * their result reflects those features as the device reports them when this one initializes; later
 * changes are not picked up.
 */
namespace SOLRELIO.DortaTro
{
    using SOLRELIO.Common;
    using SOLRELIO.HART;
    using System;
    using SOLRELIO.Util;

    using Log = SOLRELIO.Log;
    using SOLRELIO.Client;
    using SOLRELIO.Network;
    using SOLRELIO.Feature;

    public class Is8xx : FeatureBase
    {   
        private bool Is8XX = false;
        public Is8xx(string value, Network.IDevice device)
            : base(value, device)
        {

        }

        public override void InitializeFeature()
        {
            int devType = _Device.Identity.DeviceTypeCode; 
            // True only for device type codes 51 and 52.
            Is8XX = devType == 51  || devType == 52;
        }


        public override bool IsFeatureEnabled(string name)
        {
            return Is8XX;
        }
    }

    public class IsNot8XX : FeatureBase
    {
        bool ISNot8XX = false;
        public IsNot8XX(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            ISNot8XX = !_Device.IsFeatureEnabled("Is8XX");
        }

        public override bool IsFeatureEnabled(string name)
        {
            return ISNot8XX;
        }
    }

    public class ISFFDevice : FeatureBase
    {
        bool IsFFDevice = false;
        public ISFFDevice(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // The comparison ignores case, so "FF" and "ff" both match.
            IsFFDevice = _Device.Identity.DeviceType.ToLower() == "ff";
        }

        public override bool IsFeatureEnabled(string name)
        {
            return IsFFDevice;
        }
    }

    public class IsITKDevice : FeatureBase
    {
        bool ISITKDevice = false;
        public IsITKDevice(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // An FF device counts here from software revision 7 up; revision 6 gives false.
            ISITKDevice = _Device.Identity.DeviceType.ToLower() == "ff" && _Device.Identity.SoftwareRevision >= 7;
        }

        public override bool IsFeatureEnabled(string name)
        {
            return ISITKDevice;
        }
    }

    public class IsHARTDevice : FeatureBase
    {
        bool ISHARTDevice = false;
        public IsHARTDevice(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            ISHARTDevice = _Device.Identity.DeviceType.ToLower() == "hart";
        }

        public override bool IsFeatureEnabled(string name)
        {
            return ISHARTDevice;
        }
    }

    public class IsNotHARTOfflineDevice : FeatureBase
    {
        bool Enable = false;
        public IsNotHARTOfflineDevice(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // False only for a HART device that is not online MV; e.g. a non-HART device gives
            // true, and a HART device with IsOnlineMV also gives true.
            Enable = !(_Device.IsFeatureEnabled("IsHARTDevice") && !_Device.IsFeatureEnabled("IsOnlineMV"));
        }

        public override bool IsFeatureEnabled(string name)
        {
            return Enable;
        }
    }

    public class IsHARTOnlineMVDevice : FeatureBase
    {
        bool Enable = false;
        public IsHARTOnlineMVDevice(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            Enable = _Device.IsFeatureEnabled("IsHARTDevice") && _Device.IsFeatureEnabled("IsOnlineMV");
        }

        public override bool IsFeatureEnabled(string name)
        {
            return Enable;
        }
    }

    public class IsLongTagAvailable : FeatureBase
    {
        bool Enable = false;
        public IsLongTagAvailable(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // Enabled for 8XX devices, for FF devices at revision 7 or later, and for the six
            // listed device type codes regardless of the other checks.
            Enable = _Device.IsFeatureEnabled("Is8XX") || (_Device.IsFeatureEnabled("IsFFDevice") && _Device.Identity.SoftwareRevision >= 7);
            if (((_Device.Identity.DeviceTypeCode == 7973 || _Device.Identity.DeviceTypeCode == 7972) ||
                (_Device.Identity.DeviceTypeCode == 7978 || _Device.Identity.DeviceTypeCode == 7975)) ||
                ((_Device.Identity.DeviceTypeCode == 7977 || _Device.Identity.DeviceTypeCode == 7974)))
                Enable = true;
        }

        public override bool IsFeatureEnabled(string name)
        {
            return Enable;
        }
    }

    public class IsShortTagAvailable : FeatureBase
    {
        bool Enable = false;
        public IsShortTagAvailable(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // Mirrors the FF split of IsLongTagAvailable: an FF device at revision 6 gets only the
            // short tag and at revision 7 only the long one, while a device that is both HART and
            // 8XX enables both.
            Enable = _Device.IsFeatureEnabled("IsHARTDevice") || (_Device.IsFeatureEnabled("IsFFDevice") && _Device.Identity.SoftwareRevision < 7);
        }

        public override bool IsFeatureEnabled(string name)
        {
            return Enable;
        }
    }

    public class IsOfflineMV : FeatureBase
    {
        bool Enable = false;
        public IsOfflineMV(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // The negation of IsOnlineMV as reported at initialization.
            Enable = !_Device.IsFeatureEnabled("IsOnlineMV");
        }

        public override bool IsFeatureEnabled(string name)
        {
            return Enable;
        }
    }

}
