/*
 * Device wrapper over the client FDA device that adds grouped reads. A named group in the
 * configuration's groupSection becomes a Group of item names with localized labels, then an
 * ItemCollection for MsgRead. MsgRead counts a read as good when any single item is good, and on a
 * device communication error it repeats the read after one-second pauses. Initialize sets up
 * configuration, UI, the subscription thread, formatters and validators, in that order.
 */
using System;
using System.Text;
using System.Threading;
using SOLRELIO.Client;
using SOLRELIO.Network;
using SOLRELIO.Core;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Data;
using SOLRELIO.Configuration;

namespace SOLRELIO.DortaTro
{
    public class SnapOnDevice : ClientFDADevice
    {
        /// <summary>
        /// Name of the device configuration section that GetGroup searches for group definitions.
        /// </summary>
        private static readonly string GroupSectionName = "groupSection"; 
        /// <summary>
        /// Number of extra reads MsgRead makes after a communication error, on top of the first
        /// read.
        /// </summary>
        private const int CommunicationRetries = 5;
        private object _MsgWindow;

        public SnapOnDevice(IDPIContainer container, IDataSource dataSource)
            : base(container, dataSource)
        {

        }
        /// <summary>
        /// The steps run in this order; configuration is loaded first, ahead of the UI setup and
        /// the subscription thread.
        /// </summary>
        public override void Initialize()
        {
            InitializeDeviceConfiguration();
            InitializeUIConfiguration();
            InitializeSubscriptionThread();
            InitializeFormatters();
            InitializeValidators();
        }

        /// <summary>
        /// Replaces the data source that the base read and write calls use from then on.
        /// </summary>
        public void SetDataSource(IDataSource dataSource)
        {
            _DataSource = dataSource;
        }
        public void ReadFeatures()
        {
            InitializeFeatures();
        }
        /// <summary>
        /// To set the message window for displaying communication errors
        /// </summary>
        /// <param name="msgwindow">Communication error window</param>
        public void SetMsgWindow(object msgwindow)
        {
            _MsgWindow = msgwindow;
        }

        public override bool IsFeatureSetMatch(string expressionString)
        {
            return base.IsFeatureSetMatch(expressionString);
        }

        public override bool IsFeatureEnabled(string name)
        {
            return base.IsFeatureEnabled(name);
        }
        /// <summary>
        /// Preparing the ItemCollection for reading the group
        /// </summary>
        /// <param name="group">Group</param>
        /// <returns>Item Collection</returns>
        public ItemCollection GetItemCollectionFromGroup(Group group)
        {
            ItemCollection items = new ItemCollection();
            if (group != null)
            {
                foreach (GroupItemName groupitem in group.ItemList)
                {                
                    Item item = new Item();
                    item.Name = groupitem.Name;
                    items.Add(item);
                }
            }
            return items;
        }

        public StatusCode MsgRead(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection valueResultCollection, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            StatusCode status = StatusCode.Bad;
            valueResultCollection = null;
            diagnosticInfoCollection = null;
            status = base.Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
            // One good item is enough: with three items of which only one reads good, the whole
            // read counts as Good.
            foreach (ItemValueResult itemResult in valueResultCollection)
            {
                if (StatusCode.IsGood(itemResult.StatusCode))
                {
                    status = StatusCode.Good;
                    break;
                }
            }
            if (!StatusCode.IsGood(status))
            {
                // DeviceCommError is treated as a communication fault: the read is repeated, a second
                // apart, until it returns a good status or CommunicationRetries reads have failed.
                if (status.Code == DataSourceDiagnosticCodes.DeviceCommError)
                {
                    Log.Error("Communication error Occured!!");
                    // The retry loop uses base.Read's status directly, without rescanning the
                    // items. In the worst case there are six reads and about five seconds of
                    // blocking on the calling thread.
                    for (int retry = 0; retry < CommunicationRetries && !StatusCode.IsGood(status); retry++)
                    {
                        Thread.Sleep(1000);
                        status = base.Read(context, itemsToRead, out valueResultCollection, out diagnosticInfoCollection);
                    }
                }
            }
            return status;
        }
        public StatusCode MsgWrite(string FDAName, object value)
        {
            // Writes go straight to the base device, with no retry.
            return base.Write(FDAName, value);
        }
        /// <summary>
        /// Preparing the ItemCollection for reading the group for Showdevice report
        /// </summary>
        /// <param name="groupName">GroupName</param>
        /// <returns>Item Collection</returns>
        public ItemCollection GetItemCollectionFromGroup(string groupName)
        {
            //Preparing the ItemCollection for Reading the data
            Group group = GetGroup(groupName);
            // GetGroup never returns null, so an unknown group name gives an empty collection.
            return GetItemCollectionFromGroup(group);
        }
        public Group GetGroup(string groupName)
        {
            Group FdaGroup = new Group(groupName);

            // The cast is outside the try block, so a section of another type throws to the
            // caller, while a missing section leaves the group empty.
            Section config = (Section)DeviceConfiguration.GetSection(GroupSectionName);
            // Any exception in the walk is swallowed, and the items added up to that point are
            // returned.
            try
            {
                if (config != null)
                {
                    // To get a particular Group variables definition
                    IConfigurationElement cfgelement = config.GetElement(groupName);
                    if (cfgelement != null)
                    {
                        foreach (var item in cfgelement.Children)
                        {
                            // A child that is not a GroupItemDefinition becomes null and throws on
                            // Name; the catch ends the walk there.
                            GroupItemDefinition GroupItem = item as GroupItemDefinition;
                            string FdaName = GroupItem.Name;
                            string IncludeIf = GroupItem.IncludeIf;
                            VariableDefinition varDef = GetVariableDefinition(FdaName);
                            // An item with an IncludeIf expression is added only when the device's
                            // features match it. When the features don't match or no variable
                            // definition exists, the item is skipped without a log entry.
                            if (!(string.IsNullOrEmpty(IncludeIf)))
                            {
                                bool featuresetmatch = IsFeatureSetMatch(IncludeIf);
                                if (featuresetmatch)
                                {
                                    if (varDef != null)
                                    {

                                        // The label is the localized prefix, a space, then the
                                        // localized group label (or the variable label if the
                                        // group gives none). For example, keys "Sensor" and "Temp"
                                        // give GetString("Sensor") + " " + GetString("Temp").
                                        if (!string.IsNullOrWhiteSpace(varDef.PrefixLabel))
                                        {
                                            if (!string.IsNullOrWhiteSpace(GroupItem.Label))
                                            {
                                                FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.PrefixLabel) + " " + ResourceProvider.GetString(GroupItem.Label)));
                                            }
                                            else
                                            {
                                                FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.PrefixLabel) + " " + ResourceProvider.GetString(varDef.Label)));
                                            }
                                        }
                                        else if (!string.IsNullOrWhiteSpace(GroupItem.Label))
                                        {
                                            FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(GroupItem.Label)));
                                        }
                                        else
                                        {
                                            FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.Label)));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (varDef != null)
                                {
                                    if (!string.IsNullOrWhiteSpace(varDef.PrefixLabel))
                                    {
                                        if (!string.IsNullOrWhiteSpace(GroupItem.Label))
                                        {
                                            FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.PrefixLabel) + " " + ResourceProvider.GetString(GroupItem.Label)));
                                        }
                                        else
                                        {
                                            FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.PrefixLabel) + " " + ResourceProvider.GetString(varDef.Label)));
                                        }
                                    }
                                    else if (!string.IsNullOrWhiteSpace(GroupItem.Label))
                                    {
                                        FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(GroupItem.Label)));
                                    }
                                    else
                                    {
                                        FdaGroup.AddItem(new GroupItemName(FdaName, ResourceProvider.GetString(varDef.Label)));
                                    }
                                }
                                else
                                {
                                    // Only unconditional items log a missing variable definition.
                                    Log.Error("Group item: " + FdaName + "Not found");
                                }
                            }

                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // The group may be partly filled or empty, but it is never null.
            return FdaGroup;
        }
    }

}
