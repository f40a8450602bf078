/*
 * Serves read and write requests for DD items by mapping each item to an OPC group named in the DD
 * configuration and passing that group to the channel master. Groups are created on first use and
 * cached in the channel master's group collection, so later calls reuse the same subscription and
 * item objects. Read sorts the requested items by index variable; for each index value it first
 * writes that value through the single-item Write, then reads the items that depend on it. Write
 * copies the new values onto the cached items and sends them in one call per group.
 */
namespace SOLRELIO.DortaTro
{
    using SOLRELIO.Common;
    using SOLRELIO.HART;
    using SOLRELIO.Data;
    using SOLRELIO.Util;
    using SOLRELIO.Network;
    using Opc;
    using System.Linq;
    using System;
    using System.Collections.Generic;
    using Log = SOLRELIO.Log;

    public class DDCommand : HartCommand
    {
        /// <summary>
        /// Both fields are set once in the constructor and used by every method: the channel master
        /// holds the OPC server and the group cache, and the data source holds the DD
        /// configuration.
        /// </summary>
        AMSChannelMaster _ChannelMaster = null;
        IAMSDataSource _DataSource = null;
        /// <summary>
        /// The explicit casts throw InvalidCastException if non-null arguments are not an
        /// AMSChannelMaster and an IAMSDataSource.
        /// </summary>
        public DDCommand(IDataSource dataSource, IChannel channel)
        {
            _ChannelMaster = (AMSChannelMaster)channel;
            _DataSource = (IAMSDataSource)dataSource;
        }
        /// <summary>
        /// Builds the OPC group named grpName from its definition in the DD configuration: each tag
        /// becomes an item whose OPC name is the VarName of the DD item with the same name, and
        /// tags with no matching DD item are skipped. Add on the cache throws if the name is
        /// already present, which is why callers check IsOPCGroupExist first.
        /// </summary>
        public void CreateOPCGroup(string grpName)
        {
            OPCClientGroup grp = new OPCClientGroup();
            grp.Groupname = grpName;
            grp.Group = _ChannelMaster._Server.CreateGroup(grpName);
            grp.ItemCollection = new List<OPCClientSideItem>();
            OPCGroupDefinition opcGrpDef = _DataSource.DDConfiguration.OPCGroupCollection[grpName];
            DDItemDefinition grpItemDef;
            foreach (OPCItemTag opcItemTag in opcGrpDef.OPCItemTagCollection)
            {
                DDItemCollection items = _DataSource.DDConfiguration.DDItemCollection;
                grpItemDef = items.Where(I => I.Name == opcItemTag.Name).FirstOrDefault();
                if (grpItemDef != null)
                {
                    grp.ItemCollection.Add(new OPCClientSideItem(opcItemTag.Name, grpItemDef.VarName));
                }
            }
            // AddItems receives grp by ref, so the object cached on the next line is whatever the
            // server leaves in that variable.
            _ChannelMaster._Server.AddItems(ref grp);
            _ChannelMaster.OPCClientgroupCollection.Add(grpName, grp);
        }

        private bool IsOPCGroupExist(string grpName)
        {
            return (_ChannelMaster.OPCClientgroupCollection.ContainsKey(grpName));
        }

        /// <summary>
        /// Returns null when no group with that name is cached, because TryGetValue sets res to the
        /// default on a miss.
        /// </summary>
        public OPCClientGroup GetOPCGroup(string CommandName)
        {
            OPCClientGroup res = new OPCClientGroup();
            _ChannelMaster.OPCClientgroupCollection.TryGetValue(CommandName, out res);
            return res;
        }

        /// <summary>
        /// Returns the status set by the last write or read performed, not a combination over all
        /// groups, so check the per-item status codes in results for each item's outcome.
        /// </summary>
        public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection results, out DiagnosticInfoCollection diagnosticInfoCollection)
        {
            Log.Info("DD READ ");
            // Validate parameters
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

            // Initialize output parameters.
            var resultStatus = StatusCode.Bad;
            results = new ItemValueResultCollection();
            diagnosticInfoCollection = null;

            // Maps each group name to the distinct item names in it; items for which GetGroupName
            // returns an empty string belong to no group and get no result.
            Dictionary<string, List<string>> groupsList = new Dictionary<string, List<string>>();
            foreach (var item in itemsToRead)
            {
                string GroupName = _DataSource.DDConfiguration.GetGroupName(item.Name);
                if (GroupName != "")
                {
                    if (groupsList.ContainsKey(GroupName))
                    {
                        if (!groupsList[GroupName].Contains(item.Name))
                            groupsList[GroupName].Add(item.Name);
                    }
                    else
                    {
                        var tmpDDItemList = new List<string>();
                        tmpDDItemList.Add(item.Name);
                        groupsList.Add(GroupName, tmpDDItemList);
                    }
                }
            }
            // Group creation is lazy: the first request that touches a group creates and caches
            // it.
            foreach (string opcGroupName in groupsList.Keys)
            {
                if (!IsOPCGroupExist(opcGroupName))
                    CreateOPCGroup(opcGroupName);
                OPCClientGroup optGrp = GetOPCGroup(opcGroupName);
                OPCClientGroup tempGroup = new OPCClientGroup();
                try
                {
                    if (optGrp != null)
                    {
                        List<OPCClientSideItem> tmpItemList = new List<OPCClientSideItem>();
                        // Picks the cached items matching the request; requested names not defined
                        // in this group are ignored, so one request spanning several groups is
                        // split among them.
                        foreach (var item in itemsToRead)
                        {
                            var opcItem = optGrp.ItemCollection.Where(I => I.Name == item.Name).FirstOrDefault();
                            if (opcItem != null)
                                tmpItemList.Add(opcItem);
                        }
                        tempGroup.Group = optGrp.Group;
                        tempGroup.Groupname = opcGroupName;
                        tempGroup.ItemCollection = tmpItemList;
                        // prevItem ends as the last index key created, or stays empty if no
                        // requested item is an index item.
                        string prevItem = "";
                        try
                        {
                            List<OPCClientSideItem> NoIndexList = new List<OPCClientSideItem>();
                            Dictionary<string, List<OPCClientSideItem>> IndexList = new Dictionary<string, List<OPCClientSideItem>>();
                            // Splits the items: those defined as plain DD items and not marked as
                            // index items go to NoIndexList; the rest are grouped under a key
                            // built from the index variable name and the value it must hold, e.g.
                            // IndexName "Sel" and Value 2 give "Sel_2". Items found in neither
                            // collection are dropped.
                            foreach (OPCClientSideItem item in tempGroup.ItemCollection)
                            {
                                DDItemCollection Index0Arraycollection = _DataSource.DDConfiguration.DDItemCollection;
                                var DDItemData = Index0Arraycollection.Where(I => I.Name == item.Name).FirstOrDefault();
                                if (DDItemData != null && !_DataSource.DDConfiguration.IsIndexItem(item.Name))
                                    NoIndexList.Add(item);
                                else
                                {
                                    DDIndexItemCollection IndexItemCOl = _DataSource.DDConfiguration.DDIndexItemCollection;
                                    var DDIndexItemData = IndexItemCOl.Where(I => I.Name == item.Name).FirstOrDefault();
                                    if (DDIndexItemData != null)
                                    {
                                        string variableName = DDIndexItemData.IndexName + "_" + Convert.ToString(DDIndexItemData.Value);
                                        if (!IndexList.ContainsKey(variableName))
                                        {
                                            List<OPCClientSideItem> ItemList = new List<OPCClientSideItem>();
                                            ItemList.Add(item);
                                            IndexList[variableName] = ItemList;
                                            prevItem = variableName;
                                        }
                                        else
                                        {
                                            IndexList[variableName].Add(item);
                                        }
                                    }
                                }
                            }
                            // With no index items, the plain items are read on their own under key
                            // "0"; otherwise they are appended to the last index key, so they are
                            // read in the same ReadItems call as that key's items.
                            if (NoIndexList.Count > 0)
                            {
                                if (prevItem == "")
                                    IndexList["0"] = NoIndexList;
                                else
                                {
                                    foreach (var item in NoIndexList)
                                    {
                                        IndexList[prevItem].Add(item);
                                    }
                                }
                            }

                            // For each index key the index variable is first written with the
                            // value from the key and then the dependent items are read, so the
                            // write must precede the read. A failed write is only logged; the read
                            // still runs and its status replaces the write's. When prevItem is
                            // empty the only key is "0" and no write is made.
                            foreach (string Offset in IndexList.Keys)
                            {
                                if (prevItem != "")
                                {
                                    // Splits e.g. "Sel_2" into the name "Sel" and the value "2";
                                    // the value is passed on as a string.
                                    string[] data = Offset.Split('_');
                                    DiagnosticInfo tmpDiagnosticInfoCollection = null;
                                    ItemResult tmpResults = null;

                                    if (prevItem != "")
                                    {
                                        resultStatus = Write(new OperationContext(), new ItemValue(data[0], data[1]), out tmpResults, out tmpDiagnosticInfoCollection);
                                        if (!StatusCode.IsGood(resultStatus))
                                            Log.Error("Failed to write Item " + data[0]);
                                    }
                                }
                                // tempGroup is reused for every key with only its item list
                                // replaced, so ReadItems sees one key's items at a time, and the
                                // values read back are taken from those same item objects.
                                tempGroup.ItemCollection = IndexList[Offset];
                                resultStatus = _ChannelMaster.ReadItems(tempGroup);
                                foreach (var item in tempGroup.ItemCollection)
                                {
                                    // An item already reported under an earlier key is not added
                                    // again.
                                    if (!results.Contains(item.Name))
                                    {
                                        ItemValueResult ret = new ItemValueResult();
                                        ret.Name = item.Name;
                                        ret.Value = item.Value;
                                        // Only S_OK counts as Good; any other ResultID marks the
                                        // item Bad.
                                        ret.StatusCode = item.ResultID == ResultID.S_OK ? StatusCode.Good : StatusCode.Bad;
                                        results.Add(ret);
                                    }
                                }
                            }
                        }
                        catch (Exception exc)
                        {
                            Log.Error("Failed to read group " + opcGroupName + ": " + exc.Message);
                            resultStatus = StatusCode.Bad;
                        }
                    }
                }
                catch (Exception exc)
                {
                    Log.Error("Failed to read group " + opcGroupName + ": " + exc.Message);
                    resultStatus = StatusCode.Bad;
                }
            }
            return resultStatus;
        }
        /// <summary>
        /// Groups the items exactly as Read does, then writes each group's matching items in one
        /// WriteItem call. As with Read, the returned status is that of the last group written.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfo)
        {
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.CollectionNotNullOrEmpty(itemsToWrite, "itemsToWrite");

            var resultStatus = StatusCode.Bad;
            results = new ItemResultCollection();
            diagnosticInfo = null;

            Dictionary<string, List<string>> groupsList = new Dictionary<string, List<string>>();
            foreach (var item in itemsToWrite)
            {
                string GroupName = _DataSource.DDConfiguration.GetGroupName(item.Name);
                if (GroupName != "")
                {
                    if (groupsList.ContainsKey(GroupName))
                    {
                        if (!groupsList[GroupName].Contains(item.Name))
                            groupsList[GroupName].Add(item.Name);
                    }
                    else
                    {
                        var tmpDDItemList = new List<string>();
                        tmpDDItemList.Add(item.Name);
                        groupsList.Add(GroupName, tmpDDItemList);
                    }
                }
            }
            foreach (string opcGroupName in groupsList.Keys)
            {
                if (!IsOPCGroupExist(opcGroupName))
                    CreateOPCGroup(opcGroupName);
                OPCClientGroup optGrp = GetOPCGroup(opcGroupName);
                OPCClientGroup tempGroup = new OPCClientGroup();
                if (optGrp != null)
                {
                    List<OPCClientSideItem> tmpItemList = new List<OPCClientSideItem>();
                    foreach (var item in itemsToWrite)
                    {
                        var opcItem = optGrp.ItemCollection.Where(I => I.Name == item.Name).FirstOrDefault();
                        if (opcItem != null)
                        {
                            // The new value is stored on the cached item itself, so it stays on
                            // that object after the call.
                            opcItem.Value = item.Value;
                            tmpItemList.Add(opcItem);
                        }
                    }
                    tempGroup.Group = optGrp.Group;
                    tempGroup.Groupname = opcGroupName;
                    tempGroup.ItemCollection = tmpItemList;
                    resultStatus = _ChannelMaster.WriteItem(tempGroup);

                    // Only items that were in the group produce a result; requested names outside
                    // any group or missing from the group get none.
                    foreach (var item in tempGroup.ItemCollection)
                    {
                        if (!results.Contains(item.Name))
                        {
                            var tr = new ItemResult();
                            tr.Name = item.Name;
                            tr.StatusCode = item.ResultID == ResultID.S_OK ? StatusCode.Good : StatusCode.Bad;
                            results.Add(tr);
                        }
                    }
                }
            }
            return resultStatus;
        }

        /// <summary>
        /// Wraps one item in a collection, calls the collection Write and returns its first result,
        /// or null if none came back. The collection overload always sets its diagnostics to null,
        /// so diagnosticInfo is always null here.
        /// </summary>
        public override StatusCode Write(OperationContext context, ItemValue itemToWrite, out ItemResult result, out DiagnosticInfo diagnosticInfo)
        {
            // Validate parameters
            SOLRELIO.Util.Guard.ArgumentNotNull(context, "context");
            SOLRELIO.Util.Guard.ArgumentNotNull(itemToWrite, "itemToWrite");

            // Initialize output parameters.
            StatusCode resultStatus = StatusCode.Good;
            result = null;
            diagnosticInfo = null;

            // Initialize parameters for call to WriteItems.
            ItemValueCollection itemsToWrite = new ItemValueCollection();
            ItemResultCollection results = new ItemResultCollection();
            DiagnosticInfoCollection DiagnosticInfoCollection = new DiagnosticInfoCollection();

            // Add item to write to item collection.
            itemsToWrite.Add(itemToWrite);

            // Call to WriteItems.
            resultStatus = this.Write(context, itemsToWrite, out results, out DiagnosticInfoCollection);

            if ((results != null) && (results.Count > 0))
            {
                result = results[0];
            }

            if ((DiagnosticInfoCollection != null) && (DiagnosticInfoCollection.Count > 0))
            {
                diagnosticInfo = DiagnosticInfoCollection[0];
            }
            return resultStatus;
        }
    }
}
