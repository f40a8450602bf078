/*
 * Decides between the Gas and Liquid flow-type features from one device value read at
 * initialization.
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
    
    public class FlowTypeFeatureHandler : FeatureBase
    {
        const int CACHE_TIME = 15000;
        bool featureEnabled = false;
        IDeviceDataSubscription _Subscription = null;
        DateTime lastUpdatedTime = DateTime.MinValue;

        public FlowTypeFeatureHandler(string value, IDevice device)
            : base(value, device)
        {

        }
        public override void InitializeFeature()
        {
            // The value is read once and cached; IsFeatureEnabled reports "Gas" as enabled when it
            // is true, "Liquid" when it is false, and any other name as disabled.
            featureEnabled = _Device.ReadValue<bool>("EnableGasStdVolCalcs");
        }



        public override bool IsFeatureEnabled(string name)
        {
            if(name == "Gas" && featureEnabled)
            {
                return true;
            }
            else if(name == "Liquid" && !featureEnabled)
            {
                return true;
            }
            return false;
        }
    }
}
