/*
 * Application contract adding a device definition and steps to read features, set up the data
 * source, validate the device and load resources.
 */
using SOLRELIO.Core;
using SOLRELIO.UI;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Client;

namespace SOLRELIO.DortaTro
{
    public interface ISnapOnApplication : IDPIApplication
    {
        DeviceDefinition DeviceDefinition { get; set; }
        void ReadFeatures();
        void InitializeDataSource();
        bool CheckDeviceValidity();
        void LoadResourceFile();
    }
}
