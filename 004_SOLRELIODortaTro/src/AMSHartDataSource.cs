/*
 * Sets up a HART data source that also loads a DD configuration and registers a raw HART frame
 * item on the channel's OPC server. Initialize loads the DD configuration from
 * DDConfigurationPath, runs the base HART setup, then builds a one-item OPC group for the frame
 * and hands it to the server, which keeps it for later raw command writes. Dispose releases the DD
 * configuration before the base cleanup.
 */
using SOLRELIO.Configuration;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.HART;

namespace SOLRELIO.DortaTro
{
    public class AMSHartDataSource : SOLRELIO.HART.HartDataSource, IAMSDataSource
    {
        /// <summary>
        /// Created eagerly so the property is not null before Initialize, which replaces it with a
        /// new instance.
        /// </summary>
        private DDConfiguration _DDConfiguration = new DDConfiguration();
        public DDConfiguration DDConfiguration
        {
            get { return _DDConfiguration; }
            set { _DDConfiguration = value; }
        }

        private OPCClientgroupCollection _OPCClientgroupCollection = new OPCClientgroupCollection();
        public OPCClientgroupCollection OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }

        public string DDConfigurationPath { get; set; }

        public AMSHartDataSource(NamedProperties connectionProperties, IDPIApplication solrelioApplication)
                  : base(connectionProperties, solrelioApplication) 
        { 
            
        }

        /// <summary>
        /// The DD configuration is loaded before the base initialize, and the raw command group
        /// added after it, because it needs the base's channel. HART never uses the DD
        /// configuration, so a failure to load it is only logged and the HART setup goes on; any
        /// other failure is only logged, so the source may stay half set up.
        /// </summary>
        public void Initialize(IChannel channel)
        {
            try
            {
                // A fresh instance is built here, so a DD configuration assigned through the
                // property before Initialize is discarded; DDConfigurationPath must already be
                // set.
                _DDConfiguration = new DDConfiguration();
                _DDConfiguration._ConfigPath = DDConfigurationPath;
                _DDConfiguration.Initialize();
            }
            catch (Exception ex)
            {
                Log.Error("Could not load the DD configuration ", ex);
            }
            try
            {
                base.Initialize(channel);

                AddRawHartCmd();
             }
            catch (Exception ex)
            {
                Log.Error("Could not load configuration files ", ex);
            }
        }

        public void AddRawHartCmd()
        {
            // Relies on the channel stored by base.Initialize being an AMSChannelMaster; its
            // server supplies the group, the tag prefix and the frame registration.
            AMSChannelMaster channel = _Channel as AMSChannelMaster;
            OPCClientGroup OpcClientGroup;
            string groupName;

            OpcClientGroup = new OPCClientGroup();
            groupName = "RawHartCmd";
            OpcClientGroup.Groupname = groupName;
            OpcClientGroup.Group = channel._Server.CreateGroup(groupName);
            // No separator is added: a device tag of "T1/" gives "T1/HART_Frame", the same name
            // the server builds for frame reads and writes.
            string rawHartCmdPath = channel._Server._DeviceTag + "HART_Frame";
            OpcClientGroup.ItemCollection = new List<OPCClientSideItem>();
            OpcClientGroup.ItemCollection.Add(new OPCClientSideItem("RawHartCmd", rawHartCmdPath));

            // The server adds the frame item to the group and copies the returned handles into
            // this single entry; storing the group afterwards gives WriteHARTFrameItem the server
            // handle it writes to.
            channel._Server.AddRawHartCmd(ref OpcClientGroup);

            channel._Server.RawCmdOPCClientGrp = OpcClientGroup;
        }

        protected override void Dispose(bool disposing)
        {
            // Nulling the field after disposal makes a second Dispose call skip it; the base
            // cleanup runs in every case.
            if (disposing && _DDConfiguration != null)
            {
                _DDConfiguration.Dispose();
                _DDConfiguration = null;
            }
            base.Dispose(disposing);
        }

        string IAMSDataSource.ConfigurationPath
        {
            get { return base.ConfigurationPath; }
            set { base.ConfigurationPath = value; }
        }
    }
}
