/*
 * Decides whether a device supports online MV from its device type code and software revision,
 * with a second check on the attached core revision for devices that are not 8XX. The result is
 * computed once in InitializeFeature and returned from IsFeatureEnabled for any name.
 */
namespace SOLRELIO.DortaTro
{
    using SOLRELIO.Common;
    using SOLRELIO.HART;
    using System;
    using SOLRELIO.Feature;
    using SOLRELIO.Util;

    using Log = SOLRELIO.Log;

    public class IsOnlineMV : FeatureBase
    {
        private bool _IsOnlineMV = false;
        public IsOnlineMV(string value, Network.IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            bool isOnlineMV = false;
            var deviceType = _Device.Identity.DeviceTypeCode;
            int swRev = _Device.Identity.SoftwareRevision;
            // Scales the revision by ten to compare with the thresholds below; e.g. revision 5
            // gives 50, under 53, so the first case group stays false, while 6 gives 60 and
            // passes.
            swRev = swRev * 10;
            // Device types not listed leave isOnlineMV false; those in the 7972 to 8006 group pass
            // without a revision check.
            switch (deviceType)
            {
                case 36:
                case 37:
                case 38:
                case 39:
                case 41:                
                case 42:
                case 361:
                    {
                        if (swRev < 53)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 8192:
                    {
                        if (swRev < 57)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 44:
                    {
                        if (swRev <= 30)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 50:
                    {
                        if (swRev <= 35)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 65:
                    {
                        if (swRev < 80)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 55:
                    {
                        if (swRev < 14)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 7972:
                case 7973:
                case 7974:
                case 7975:
                case 7977:
                case 7978:
                case 8006:
                    {
                        isOnlineMV = true;
                        break;
                    }
                case 54:
                    {
                        if (swRev < 23)
                            break;
                        isOnlineMV = true;
                        break;
                    }
                case 52:
                    {
                        if (swRev < 38)
                            break;
                        isOnlineMV = true;
                        break;
                    }
            }
            // 8XX devices use the table result directly and skip the attached core check.
            if(_Device.IsFeatureEnabled("Is8XX"))
            {
                _IsOnlineMV = isOnlineMV;
                return;
            }
            object attachedRevObj = null;
            StatusCode result = _Device.Read("AttachedCoreSoftwareRevision", out attachedRevObj);
            // If the read fails, _IsOnlineMV is not changed and keeps its initial false; on
            // success both the table result and an attached revision above 3.5 are required, so
            // 3.5 itself gives false.
            if (StatusCode.IsGood(result))
            {
                var attachedRev = Convert.ToSingle(attachedRevObj);
                if (isOnlineMV && attachedRev > 3.5)
                {
                    _IsOnlineMV = true;
                    return;
                }
                _IsOnlineMV = false;
            }
        }

        public override bool IsFeatureEnabled(string name)
        {
            return _IsOnlineMV;
        }
    }
}
