/*
 * Scans a list of HART polling addresses for a device and records the first one that answers with
 * a valid device type code, or, when a DEVICE_TAG connection parameter is set, the first one whose
 * tag matches it regardless of case. Initialize parses ADDRESS_SET and sets a time budget of 7800
 * ms per address. Run draws that budget down as it polls each address, and Find sets it to zero
 * once the scan ends. Find builds the data source named by the channel definition for
 * CONNECTION_TYPE, calls Run, and then disconnects the data source. Run sets the data source's
 * address before each read, so reads and GetCurrentPollAddress follow the address being polled.
 */
using System;
using SOLRELIO.Core;
using SOLRELIO.Network;
using SOLRELIO.Common;
using System.Collections.Generic;
using SOLRELIO.Data;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class HartDeviceFinder : DeviceFinderBase, IDeviceFinder 
    {
        #region Fields

        /// <summary>
        /// Seconds added to a fixed 5 s when Initialize works out the per-address poll budget: 5000
        /// + 2800 = 7800 ms.
        /// </summary>
        private const float _SINGLERETRYTIME = 2.8f;
        private IChannel _Channel = null;

		/// <summary>
		/// The data source used for every read in Run. Run rewrites its Identity and Address for
		/// each polled address, and Find may replace it with a newly built instance.
		/// </summary>
		protected IHartDataSource _DataSource = null;

        /// <summary>
        /// Polling addresses parsed from ADDRESS_SET, which Run polls in list order.
        /// </summary>
        private List<int> _DeviceAddressList = new List<int>();

        /// <summary>
        /// Milliseconds taken off TimeRemaining for each address that is polled. Initialize sets
        /// it.
        /// </summary>
        protected int _SingleDevicePollTimeOut = 0;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Exposes the HART data source through the general interface. It stays null until the
        /// data-source constructor or Find supplies one.
        /// </summary>
        public IDataSource DataSource
        {
            get { return _DataSource; }
        }

        #endregion Properties

        #region Constructors

        public HartDeviceFinder(IDPIApplication solrelioApplication)
            : base(solrelioApplication)
        {
        }

        public int GetTimeRemaining()
        {
            return TimeRemaining;
        }

        /// <summary>
        /// Checks that the four required connection keys are present, takes the channel from the
        /// data source, and then computes the address list and time budget right away. dataSource
        /// must be a HartDataSource, because the channel lookup dereferences the cast result.
        /// </summary>
        public HartDeviceFinder(IDataSource dataSource, NamedProperties connectionParameters, IDPIApplication solrelioApplication) : base(solrelioApplication)
        {
            Guard.ArgumentNotNull(dataSource, "deviceDataSource");
            Guard.ArgumentNotNull(connectionParameters, "connectionParameters");
			Guard.ExpectedKeysPresentInDictionary(connectionParameters, "connectionParameters", "ADDRESS_SET", "BAUDRATE", "STOP_BITS", "CONNECTION_TYPE");

            _DataSource = dataSource as IHartDataSource;

            HartDataSource hart = _DataSource as HartDataSource;
            _Channel = hart.Channel;
            ConnectionProperties = connectionParameters;
            Initialize();

        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Rebuilds the address list from ADDRESS_SET and resets TimeRemaining to one poll slot per
        /// address; for example, three addresses give 3 × 7800 = 23400 ms.
        /// </summary>
        protected virtual void Initialize()
        {            
            string addressList = null;

            ConnectionProperties.TryGetValue("ADDRESS_SET",out addressList);
            _DeviceAddressList = ParseToStringList(Convert.ToString(addressList));
            
            int baudrate = Convert.ToInt32(ConnectionProperties["BAUDRATE"]);
            int stop = Convert.ToInt32(ConnectionProperties["STOP_BITS"]);
            int _DataBits = 8;

            int _s = 1 + _DataBits + stop;

            _s += 1;

            float _singleChrTime = ((float)_s) / baudrate;

            int _BelInterval = 1000;
            string connectionType = ConnectionProperties["CONNECTION_TYPE"];
            if (connectionType.Contains("serial.bel202"))
                _BelInterval = (int)(1000f * ((float)(GetRtuTimeOutDelta(baudrate)) * (_singleChrTime + _singleChrTime * 256f)));
            else
                _BelInterval = (int)(1000f * (_singleChrTime + 1f));

            _SingleDevicePollTimeOut = (5*1000)+(int)(1000*_SINGLERETRYTIME);
            TimeRemaining = _DeviceAddressList.Count * _SingleDevicePollTimeOut;

        }

        /// <summary>
        /// Uses integer division by 1200, so 1200 baud gives 1, 9600 gives 8, and any rate below
        /// 1200 gives 0.
        /// </summary>
        private int GetRtuTimeOutDelta(int baudrate)
        {
            Guard.ArgumentNotNull(baudrate, "baudrate");                       
                       
            int _t35 = baudrate / 1200;
            
            return _t35;
        }

        /// <summary>
        /// Subtracts amount from the remaining-time estimate and clamps it at zero, so polling more
        /// than was budgeted never drives it negative.
        /// </summary>
        protected void ReduceTimeRemaining(int amount)
        {
            TimeRemaining -= amount;
            if (TimeRemaining < 0)
                TimeRemaining = 0;
        }

        /// <summary>
        /// Polls each address in order until IsStop is set or the list runs out. Any exception ends
        /// the scan; it is logged, and _IsInProgress is still cleared afterwards.
        /// </summary>
        protected virtual void Run()
        {
            if (ConnectionProperties == null)
            {
                Log.Error("Error. No ConnectionProperties information found..");
                return;
            }
            try
            {
                string _sMaxTimeout = null;
                int timeOut = 10;

                if (ConnectionProperties.ContainsKey("MAX_TIMEOUT"))
                {
                    ConnectionProperties.TryGetValue("MAX_TIMEOUT", out _sMaxTimeout);
                    timeOut = Convert.ToInt32(_sMaxTimeout);
                }
                _IsInProgress = true;
                IEnumerator<int> myEnumerator = _DeviceAddressList.GetEnumerator();


                //Create ItemCollection of items to read
                ItemCollection itemsToRead = new ItemCollection();
                // These four identity values are requested in one read per address. DeviceTypeCode
                // is the value whose validity decides whether a device is counted as present.
                itemsToRead.AddItems(new string[]{"ManufacturerIDCode", "TransmitterSoftwareRevision", "DeviceTypeCode","DeviceID" });

                while (!IsStop && myEnumerator.MoveNext())
                {
                    // Identity and Address are reset before the read so that the data source
                    // targets the current poll address and no identity from an earlier address
                    // carries over.
                    _DataSource.Identity = new DeviceIdentity();
                    _DataSource.Identity.Address = myEnumerator.Current;
                    _DataSource.Address = myEnumerator.Current;
                    _CurrentPollDevice = myEnumerator.Current.ToString();
                    OperationContext context = new OperationContext();
                    context.NumberOfRetry = 1;
                    ItemValueResultCollection values=null;
                    DiagnosticInfoCollection result=null;
                    
	                StatusCode status = _DataSource.Read(context, itemsToRead,out values,out result);

                    // A failed read, a missing result or an invalid DeviceTypeCode uses up the
                    // full poll slot, and the loop moves to the next address.
                    if (!StatusCode.IsGood(status) || values==null)
                    {
                        ReduceTimeRemaining(_SingleDevicePollTimeOut);
                        continue;
                    }

                    if (!values.HasValidValue("DeviceTypeCode"))
                    {
                        ReduceTimeRemaining(_SingleDevicePollTimeOut);
                        continue;
                    }

                    if (StatusCode.IsGood(status) && values !=null && values.Count>0)
                    {
                        // Only DeviceTypeCode was checked for validity; the other three values are
                        // converted as they came back. The new identity is attached to the data
                        // source before the DeviceTag read.
                        HartDeviceIdentity ident = new HartDeviceIdentity(ConnectionProperties);

                        ident.DeviceTypeCode = Convert.ToInt32(values["DeviceTypeCode"].Value);
                        ident.VendorCode = Convert.ToInt32(values["ManufacturerIDCode"].Value);
                        ident.SoftwareRevision = Convert.ToInt32(values["TransmitterSoftwareRevision"].Value);
                        ident.HartDeviceID = Convert.ToInt32(values["DeviceID"].Value);
                        ident.Address = myEnumerator.Current;
                        _DataSource.Identity = ident;

                        //Get Device Information from Configuration to get Model for Pollable Devices.
                        var deviceInformation = SOLRELIOApplication.DeviceRegistry.Configuration.GetDeviceInformation(ident.DeviceTypeCode.ToString());
                        // When the configuration has a non-empty name for this device type code,
                        // that name becomes the device model; otherwise DeviceModel is left as the
                        // identity set it.
                        if (deviceInformation != null && !string.IsNullOrEmpty(deviceInformation.Name))
                        {
                            ident.DeviceModel = deviceInformation.Name;
                        }
                        Item itemDeviceTag = new Item("DeviceTag");
                        ItemValueResult itemResultDeviceTag = null;
                        DiagnosticInfo resultDeviceTag = null;

                        // A failed DeviceTag read does not end the loop; the tag is simply left as
                        // the identity holds it.
                        status = _DataSource.Read(context, itemDeviceTag, out itemResultDeviceTag, out resultDeviceTag);

                        if (StatusCode.IsGood(status) && itemResultDeviceTag != null && itemResultDeviceTag.Value != null) ident.DeviceTag = itemResultDeviceTag.Value.ToString().Trim();

                        // When DEVICE_TAG is configured, only a device whose trimmed tag matches
                        // it regardless of case is added, and the loop breaks at once; a device
                        // that does not match is skipped and scanning continues. When DEVICE_TAG
                        // is absent, the first responding device is added, and IsStop ends the
                        // loop at the next check.
                        if (ConnectionProperties.ContainsKey("DEVICE_TAG"))
                        {
                            string tag = ConnectionProperties.GetFailSafeString("DEVICE_TAG").Trim();
                            if (tag.ToUpper() == ident.DeviceTag.ToUpper())
                            {
                                IsStop = true;
                                AddDeviceList(ident);
                                break;
                            }
                        }
                        else
                        {
                            AddDeviceList(ident);
                            IsStop = true;
                        }
                        // Reached only for a device that did not match the tag or when no
                        // DEVICE_TAG is set. The matching-tag branch breaks before its slot is
                        // deducted, and Find sets TimeRemaining to zero afterwards anyway.
                        ReduceTimeRemaining(_SingleDevicePollTimeOut);

                     }
                }

            }
            catch (Exception e)
            {
                Log.Error("Poll error ", e);
            }

            _IsInProgress = false;

        }

        /// <summary>
        /// Runs the base initialization with the new properties first, then recomputes the address
        /// list and time budget from ConnectionProperties.
        /// </summary>
        public void Initialize(NamedProperties connectionProperties)
        {
            base.Initialize(connectionProperties);
            Initialize();
        }

        /// <summary>
        /// Builds the finder data source named by the channel definition for CONNECTION_TYPE, then
        /// scans and disconnects. Each stage has its own try, so a failure while building the data
        /// source is logged and the scan and disconnect are still attempted with whatever data
        /// source is already set.
        /// </summary>
        public virtual void Find()
        {
            try
            {
                string connectionType = ConnectionProperties.GetValueAsString("CONNECTION_TYPE");

                ChannelDefinition channelDefinition = SOLRELIOApplication.DeviceRegistry.Configuration.GetChannelDefinition(connectionType);

                // Create finder datasource as defined by the definition.
                if (channelDefinition != null)
                {

                    Type dataSourceType = TypeLoader.LoadType(channelDefinition.DeviceFinderDataSourceType);
                    if (dataSourceType != null)
                    {
                        // The loaded type needs a constructor that takes the connection properties
                        // and the application. It must also be a HartDataSource, because the
                        // result is used as one just below.
                        _DataSource = Activator.CreateInstance(dataSourceType, ConnectionProperties, SOLRELIOApplication) as IHartDataSource;

                        HartDataSource dataSource = _DataSource as HartDataSource;
                        dataSource.ConnectionProperties = ConnectionProperties;

                        //Now assign newly created data source to overall datasource object.
                        _DataSource = dataSource;

                        dataSource.ConfigurationPath = channelDefinition.DeviceFinderDataSourceConfigurationPath;
                        dataSource.Initialize();
                    }
                }

                _IsInProgress = true;

            }
            catch (Exception e )
            {

                Log.Error(
	                "Error while finding device in HART",
	                e);
	            
                _IsInProgress = false;
            }
            try
            {
                this.Run();
                // Once the scan returns there is nothing left to poll, so the time estimate is set
                // to zero.
                TimeRemaining = 0;
            }
            catch (Exception e)
            {

                Log.Error("Poll error while finding device ", e);

            }
            try
            {
                // Disconnect is attempted even when the scan failed or stopped early; an error
                // here is only logged.
                this._DataSource.Disconnect();

            }
            catch (Exception e)
            {

                Log.Error("Poll error while disconnect device ", e);

            }

        }

        #region IDeviceFinder Members

        DiagnosticInfoCollection IDeviceFinder.GetErrors()
        {
            return base.GetErrors();
        }

        NamedProperties IDeviceFinder.ConnectionProperties
        {
            get { return base.ConnectionProperties; }
            set { base.ConnectionProperties = value; }
        }
		
        /// <summary>
        /// Reports the address currently set on the data source, which Run updates before each
        /// poll. Returns 0 when there is no data source.
        /// </summary>
        public int GetCurrentPollAddress()
        {
            if (_DataSource != null)
            {
                return _DataSource.Address;
            }

            return 0;
        }

        #endregion

        #endregion Methods
    }
}
