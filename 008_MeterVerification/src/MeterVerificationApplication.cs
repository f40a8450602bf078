namespace MeterVerification
{
    using System;
    using System.Reflection;
    using SOLRELIO;
    using SOLRELIO.Common;
    using SOLRELIO.Configuration;
    using SOLRELIO.Network;
    using SOLRELIO.DortaTro;
    using SOLRELIO.Util;
    using SOLRELIO.Data;
    using SOLRELIO.Client;
    using System.Windows;
    using SOLRELIO.Windows;
    /// <summary>
    /// The MeterVerificationApplication class is the application class for the Meter Verification snap-on. The application class initializes
    /// the Device, DataSource, etc, for the Snap-on module.
    /// </summary>
    public class MeterVerificationApplication : SnapOnApplication
    {

        #region Variables
        /// <summary>
        /// _Channel- is of type AMSChannelMaster and is the reference to the AMSChannelMaster instance.
        /// : It is used to share the channel between the AMSHartDataSource and AMSDataSource
        ///   instances. This channel allows the data source instances to interface with the appropriate AMS server.
        /// </summary>
        protected AMSChannelMaster _Channel;
        #endregion

        /// <summary>
        /// Gets or sets the identity.
        /// </summary>
        /// <value>The identity.</value>
        public AMSDeviceIdentity _Identity { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeterVerificationApplication"/> class.
        /// </summary>
        /// <param name="deviceIdentity">The device identity.</param>
        /// <param name="absPath">Application absolute path</param>
        public MeterVerificationApplication(AMSDeviceIdentity deviceIdentity,string absPath)
            : base(absPath)
            
        {

            this._Identity = deviceIdentity;
        }

        #region Methods

        /// <summary>
        /// This method is used to initialize the data source for the snap-on application. It loads the user
        /// configuration file xml and initializes all the parameters needed to connect to and communicate with a device
        /// </summary>
        public override void InitializeDataSource()
        {
            NamedProperties dataSourceProperties = new NamedProperties();
            IAMSDataSource dataSource = null;

            // DeviceType arrives already lower-cased from App.GetDevice for "HART" and "FF". Any
            // other protocol leaves dataSource null, and the later dataSource.Initialize call then
            // throws.
            if (this._Identity.DeviceType.ToLower() == "hart")
            {
                dataSourceProperties["CONNECTION_TYPE"] = "dpi.SnapOn.Hart";
                dataSource = new AMSHartDataSource(dataSourceProperties, this);
            }
            else if (this._Identity.DeviceType.ToLower() == "ff")
            {
                dataSourceProperties["CONNECTION_TYPE"] = "dpi.SnapOn.Fieldbus";
                dataSource = new AMSDataSource(dataSourceProperties, this);
            }

            // The channel is created for the device's monikered path and shared by both data
            // source kinds. It is connected before any definition lookup happens.
            this._Channel = new AMSChannelMaster(this._Identity.AMSDeviceID);

            // A failed connect only shows a message and carries on. The later reads in
            // CheckDeviceValidity are then what detect the missing device.
            if (!this._Channel.Connect(_Identity.PlantServer))
            {
                SOLRELIO.Windows.DPIMessageBox.Show(_ResourceProvider.GetString("Server_Failed_to_start"), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Error);
            }

            // The lookup is keyed on vendor, device type code, revision and protocol, all taken
            // from the launch data. The identity fields are rewritten from the definition further
            // down.
            this._DeviceDefinition = this.DeviceRegistry.Configuration.GetDeviceDefinition(this._Identity.VendorCode.ToString(),
                        this._Identity.DeviceTypeCode.ToString(), this._Identity.SoftwareRevision.ToString(),this._Identity.DeviceType);
            
            // When no definition matches, the container's registered DeviceDefinition is used
            // instead: the registry's first definition of the device type code, whatever its revision.
            if (this._DeviceDefinition == null)
            {
                DeviceDefinition fallbackDefinition = this.DeviceRegistry.Configuration.GetDeviceInformation(this._Identity.DeviceTypeCode.ToString());
                if (fallbackDefinition != null)
                {
                    this.Container.RegisterInstance<DeviceDefinition>(fallbackDefinition);
                }
                this._DeviceDefinition = this.Container.Resolve<DeviceDefinition>();
            }

            // Get the data source definition
            DataSourceDefinition dataSourceDefinition = this._DeviceDefinition.GetDataSource(dataSourceProperties["CONNECTION_TYPE"]);
            // A missing data source definition is only logged here. The configuration path is
            // then left unset.
            if (dataSourceDefinition == null)
            {
                SOLRELIO.Log.Debug("Data Source Definition null");
            }

            // Get the Device ID Information for Meter Verification
            this.DeviceRegistry.Configuration.GetDeviceInformation(this._Identity.DeviceTypeCode.ToString());

            // Initialize runs twice in a fixed order. The definition goes in first and the paths
            // are set from it, and only then is the shared channel attached.
            dataSource.Initialize(this._DeviceDefinition);
            if (dataSourceDefinition != null)
            {
                dataSource.ConfigurationPath = this._Package.GetFileAbsoultePath(dataSourceDefinition.ConfigurationPath);
            }
            dataSource.DDConfigurationPath = this._Package.GetFileAbsoultePath(this._DeviceDefinition.ClientDeviceDefinition.DeviceConfigurationPath);


            dataSource.Initialize(this._Channel);
            // The vendor and type codes now come from the definition rather than the launch XML.
            // This matters most when the fallback definition from line 87 was used.
            this._Identity.VendorCode = Convert.ToInt32(this._DeviceDefinition.VendorCode);
            this._Identity.VendorName = this._DeviceDefinition.Vendor;
            this._Identity.DeviceTypeCode = Convert.ToInt32(this._DeviceDefinition.DeviceTypeCode);
            this._Identity.Port = "PORT";            
            this._Identity.DeviceName = this.ResourceProvider.GetString(this._DeviceDefinition.Label);

            // Identity is assigned after all the identity fields are filled in, so the data source
            // sees the final values.
            dataSource.Identity = this._Identity;
            this.DataSource = dataSource;
            // The data source is registered so that devices resolved later in BuildDevice can
            // receive it from the container.
            this.Container.RegisterInstance<IDataSource>(this.DataSource);
            SOLRELIO.Log.Debug("InitializeDataSource Stop");
        }

        /// <summary>
        /// Loads the resource file.
        /// </summary>
        public override void LoadResourceFile()
        {
            string resourcePath;
            //- Current/Language/Application.lang
            resourcePath = _Package.GetFileAbsoultePath(string.Format(@"AppData\Languages\{0}\Application.lang", this._LanguageID));
            // If the language file fails to load, the message box button labels are not replaced
            // and keep their previous values.
            if (!this._ResourceProvider.Load(resourcePath))
            {
                SOLRELIO.Log.WriteErrorMessage(string.Format("MeterVerificationApplication::BuildDevice: Failed to load the resource file for the language ID {0}", this._LanguageID));
                return;
            }

           this.ApplyMsgBoxLables();

        }

        /// <summary>
        /// Builds a Device object
        /// : This method is used to create a <see cref="Device"/> for the
        ///   snap-on application. It is called during the snap-on application initialization.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool BuildDevice()
        {
            SOLRELIO.Log.Debug("BuildDevice Start");
            // result is never set to true, so every path returns false, including a successful
            // build.
            bool result = false;

            string deviceType = this._DeviceDefinition.UIDeviceDefinition.Type;
            string deviceConfigPath = this._DeviceDefinition.UIDeviceDefinition.ConfigurationPath;

            string clientDeviceType = this._DeviceDefinition.ClientDeviceDefinition.Type;
            string clientDeviceConfigPath = this._DeviceDefinition.ClientDeviceDefinition.ConfigurationPath;

            Type clientDeviceObjectType = null;
            Assembly objectAssembly = null;

            // The client device class is loaded by its type name from the definition. A null type
            // means the name could not be resolved.
            TypeLoader.Load(clientDeviceType, out clientDeviceObjectType, out objectAssembly);

            // Verify device type

            if (clientDeviceObjectType == null)
            {
                SOLRELIO.Log.WriteErrorMessage(string.Format("MeterVerificationApplication::BuildDevice: Failed to get the object type for {0}", clientDeviceType));
                return result;
            }

            // The definition must be registered before IDevice is resolved, because the device
            // type may take it as a dependency.
            this.Container.RegisterInstance<DeviceDefinition>(this._DeviceDefinition);

            // IDevice is mapped to the type loaded at runtime and resolved straight away.
            this.Container.RegisterTypeWithLifetimeManager(typeof(IDevice), clientDeviceObjectType);
            this._Device = this.Container.Resolve<IDevice>();


            if (this._Device != null)
            {
                this._Device.DeviceConfigurationPath = this.Package.GetFileAbsoultePath(deviceConfigPath);
                this._Device.FDADeviceConfigurationPath = this.Package.GetFileAbsoultePath(clientDeviceConfigPath);
                this._Device.Initialize();
                // A second, named registration keyed on the definition name lets the device be
                // looked up by name.
                this.Container.RegisterInstance<IDevice>(this._DeviceDefinition.Name, this._Device);

            }
            SOLRELIO.Log.Debug("BuildDevice Stop");
            return result;
        }

        /// <summary>
        /// Checks the validity of the device.
        /// </summary>
        /// <returns></returns>
        public override bool CheckDeviceValidity()
        {
            bool featureChecked = false;
            try
            {
                int deviceTypeCode = 0;
                int swRev = 0;
                int featureKey = 0;

                SnapOnDevice snapOnDevice;
                snapOnDevice = this._Device as SnapOnDevice;

                Item deviceTypeItem = new Item("DeviceTypeCode");
                ItemValueResult deviceTypeResult;

                DiagnosticInfo deviceTypeDiag;
                // The device type code is read live from the device. A zero afterwards means the
                // read failed or returned nothing, and that is treated as a communication failure.
                StatusCode statusDevTypCode =this.Device.Read(new OperationContext(), deviceTypeItem, out deviceTypeResult, out deviceTypeDiag);

                if (StatusCode.IsGood(statusDevTypCode) && deviceTypeResult != null && deviceTypeResult.Value != null)
                {
                    deviceTypeCode = Convert.ToInt32(deviceTypeResult.Value);
                }

                //If deviceType is null - Check validity failed. Communication problem.
                if (deviceTypeCode == 0)
                {
                    SOLRELIO.Windows.DPIMessageBox.Show(_ResourceProvider.GetString("Failed_To_Connect"), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Error);
                    SOLRELIO.Log.Error("Failed to connect to the device!");
                    return false;
                }

                ItemCollection additionalItemCollection = null;
                // Code 8006 uses its own group of validity variables and its own license check
                // below. Every other code uses DeviceValidityVars.
                if (((Device)snapOnDevice).Identity.DeviceTypeCode == 8006)
                {
                    additionalItemCollection = snapOnDevice.GetItemCollectionFromGroup("Device_5700Analog_ValidityVars");
                }
                else
                {
                    additionalItemCollection = snapOnDevice.GetItemCollectionFromGroup("DeviceValidityVars");
                }

                ItemValueResultCollection validityVariables;
                DiagnosticInfoCollection validityDiagnostics;

                StatusCode statusAdditionalItems = ((ClientFDADevice)this._Device).Read(new OperationContext(), additionalItemCollection, out validityVariables, out validityDiagnostics);

                // The indexers assume every named variable exists in the group that was read. A
                // missing name or a null collection throws into the catch block, where the outcome
                // depends on featureChecked.
                if ((validityVariables["TransmitterSoftwareRevision"]).Value != null)
                {
                    swRev = Convert.ToInt16(((SOLRELIO.Data.ItemValueResult)validityVariables["TransmitterSoftwareRevision"]).Value);
                }

                //If the protocol in question is Fieldbus,then we need to check for something different
                if (((Device)snapOnDevice).Identity.DeviceTypeCode != 8006)
                {
                    //Get the FeatureKey to verify if advanced diagnostics is enabled or not
                    if ((validityVariables["FeatureKeyCode"]).Value != null)
                    {
                        featureKey = Convert.ToInt16(((SOLRELIO.Data.ItemValueResult)validityVariables["FeatureKeyCode"]).Value);
                    }
                    // Check to see if Meter Verification is enabled
                    if (!IsMeterVerificationEnabled(deviceTypeCode, swRev, featureKey))
                    {
                        SOLRELIO.Windows.DPIMessageBox.Show(_ResourceProvider.GetString("MV_not_enabled"), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Error);
                        SOLRELIO.Log.Error("Meter Verification not enabled!");
                        return false;
                    }
                }
                else
                {
                    //For 5700/5900
                    uint featureKeyTemp = 0;
                    uint featureKeyLicense = 0;
                    if ((validityVariables["FeatureKeyCodePermanentLicense"]).Value != null)
                    {
                        featureKeyTemp = Convert.ToUInt32(((SOLRELIO.Data.ItemValueResult)validityVariables["FeatureKeyCodePermanentLicense"]).Value);
                    }
                    if ((validityVariables["FeatureKeyCodeLicense"]).Value != null)
                    {
                        featureKeyLicense = Convert.ToUInt32(((SOLRELIO.Data.ItemValueResult)validityVariables["FeatureKeyCodeLicense"]).Value);
                    }                              
                    bool permanentKey = false;
                    bool experienceKey = false;

                    // For 8006, either of two license words having bit 0x0800 set is enough. For
                    // example, a permanent word of 0x0000 and a license word of 0x0801 still pass.
                    if ((featureKeyTemp & 0x0800) != 0)
                    {
                        permanentKey = true;
                    }
                    if ((featureKeyLicense & 0x0800) != 0)
                    {
                        experienceKey = true;
                    }
                    if (!permanentKey && !experienceKey)
                    {
                        SOLRELIO.Windows.DPIMessageBox.Show(_ResourceProvider.GetString("MV_not_enabled"), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Error);
                        SOLRELIO.Log.Error("Meter Verification not enabled!");
                        return false;
                    }
                }
                // From this point on, an exception is swallowed and the method returns true. Only
                // failures that happen before this point fail the check.
                featureChecked = true;

                //Check if the ECP is connected...Keep this below FeatureKey check
                int eCPdeviceCode = 0;
                // The attached core check is skipped for device type 52 and when the value is
                // absent. Otherwise any code other than 50 rejects the device.
                if ((validityVariables["DeviceTypeCodeForAttachedCore"]).Value != null && 
                    ((Device)snapOnDevice).Identity.DeviceTypeCode != 52)
                {
                    eCPdeviceCode = Convert.ToInt16(((SOLRELIO.Data.ItemValueResult)validityVariables["DeviceTypeCodeForAttachedCore"]).Value);
                    if (eCPdeviceCode != 50)
                    {
                        SOLRELIO.Windows.DPIMessageBox.Show(_ResourceProvider.GetString("ecp_not_connected"), _ResourceProvider.GetString("MVSnapOnVersion"), DPIMessageBoxButtons.OK, System.Windows.MessageBoxImage.Error);
                        SOLRELIO.Log.Error("ECP not connected!");
                        return false;
                    }
                }

                //Update device information with what we have read  
                if ((validityVariables["DeviceID"]).Value != null)
                {
                    _Identity.DeviceID = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["DeviceID"]).Value);
                }
                // When both are present, 700HartDevID_700 overwrites DeviceID because it is read
                // second.
                if ((validityVariables["700HartDevID_700"]).Value != null)
                {
                    _Identity.DeviceID = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["700HartDevID_700"]).Value);
                }
                if ((validityVariables["SensorSerialNumber"]).Value != null)
                {
                    _Identity.SensorSerialNumber = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["SensorSerialNumber"]).Value);

                }
                if ((validityVariables["Tag_Str8"]).Value != null)
                {
                    _Identity.DeviceTag = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["Tag_Str8"]).Value);

                }
                if ((validityVariables["LongTag_Str32"]).Value != null)
                {
                    _Identity.LongTag = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["LongTag_Str32"]).Value);
                }
                //For these, need to see if the actual Assembly Number and Sensor Assembly Number can be read
                if ((validityVariables["FinalAssemblyNumber"]).Value != null)
                {
                    _Identity.TransmitterSerialNumber = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["FinalAssemblyNumber"]).Value);

                }
                if ((validityVariables["SensorType_Str16"]).Value != null)
                {
                    // TrimEnd removes the trailing padding from the fixed-width string.
                    _Identity.SensorModel = Convert.ToString(((SOLRELIO.Data.ItemValueResult)validityVariables["SensorType_Str16"]).Value).TrimEnd();
                }

                //Verify the Output Board for 2500 Config/IO
                if (validityVariables.Contains("OutputOptionBoard") && (validityVariables["OutputOptionBoard"]).Value != null)
                {
                    ushort outputOptionBoard = Convert.ToUInt16(((SOLRELIO.Data.ItemValueResult)validityVariables["OutputOptionBoard"]).Value);

                    //Check if its a 2500...7972 - 2500 HART,36 - 2500 Fieldbus
                    if ((_Identity.DeviceTypeCode == 7972) ||
                        (_Identity.DeviceTypeCode == 36))
                    {
                        //If it a 2500 with config/io outputs, then change the device name accordingly
                        if (outputOptionBoard == 5)
                        {
                            _Identity.DeviceName = "2500 Config I/O";
                        }
                    }
                }
            }
            catch (Exception)
            {
                // A failure after featureChecked falls through to return true, so the identity may
                // be only partly updated.
                if (!featureChecked)
                {
                    SOLRELIO.Log.Error("Failed to verify that Meter Verification is enabled!");
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines if Meter Verification is enabled for the devices that call this through its identity
        /// </summary>
        /// <param name="devicetypecode">The devicetypecode.</param>
        /// <param name="softwareRevision">The software revision.</param>
        /// <param name="Featurekey"></param>
        /// <returns></returns>
        private bool IsMeterVerificationEnabled(int devicetypecode,int softwareRevision,int Featurekey)
        {
            bool featureEnabled = false;

            // This compares against the lower-case names without ToLower, which relies on
            // App.GetDevice having already lowered them. Any other protocol leaves the key
            // unmasked, so any non-zero key passes.
            if (this._Identity.DeviceType == "hart")
            {
                Featurekey = Featurekey & 0x0800;
            }
            else if (this._Identity.DeviceType == "ff")
            {
                // Fieldbus devices use a different license bit depending on whether the device
                // reports the IsITKDevice feature: 0x1000 if it does, otherwise 0x0010.
                if(this._Device.IsFeatureEnabled("IsITKDevice"))
                {
                    Featurekey = Featurekey & 0x1000;
                }
                else
                {
                     Featurekey = Featurekey & 0x0010;
                }

            }
            
            // The result is true when the masked bit is set. For example, a key of 0x0810 with the
            // HART mask 0x0800 gives true.
            featureEnabled = (Featurekey != 0) ? featureEnabled = true : false;

            return featureEnabled;
        }

        /// <summary>
        /// Reads the features of the device.
        /// </summary>
        public override void ReadFeatures()
        {
            ((SnapOnDevice)this._Device).ReadFeatures();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources for this instance.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Applies the MsgBox labels.
        /// </summary>
        private void ApplyMsgBoxLables()
        {
            // These are static labels, so they apply to every DPIMessageBox in the process once
            // the language file is loaded.
            SOLRELIO.Windows.DPIMessageBoxButton.btn_Apply = _ResourceProvider.GetString("res_Apply");
            SOLRELIO.Windows.DPIMessageBoxButton.btn_Cancel = _ResourceProvider.GetString("res_Cancel");
            SOLRELIO.Windows.DPIMessageBoxButton.btn_Discard = _ResourceProvider.GetString("res_Discard");
            SOLRELIO.Windows.DPIMessageBoxButton.btn_No = _ResourceProvider.GetString("res_No");
            SOLRELIO.Windows.DPIMessageBoxButton.btn_OK = _ResourceProvider.GetString("res_Ok");
            SOLRELIO.Windows.DPIMessageBoxButton.btn_Yes = _ResourceProvider.GetString("res_Yes");
        }
        #endregion
    }
}
