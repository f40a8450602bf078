/*
 * Wraps an OPC DA server connection for one device tag, building every item name by prefixing that
 * tag. Connect must run first: it creates the server object that CreateGroup, browsing and
 * Disconnect use. A caller creates a group with CreateGroup, fills its ItemCollection, then
 * registers it with AddItems or AddRawHartCmd, which copy server and client handles back into the
 * items by position; ReadOPCItem and WriteOPCItem then move values through those handles.
 * RawCmdOPCClientGrp must be set before WriteHARTFrameItem, which writes a framed request and
 * reads the reply from the same item.
 */
using Opc;
using Opc.Da;
using System;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace SOLRELIO.DortaTro
{
    public class OPCProxyServer
    {
        private Opc.Da.Server _OpcDAServer = null;
        /// <summary>
        /// Group holding the single HART frame item; WriteHARTFrameItem reads its first item's
        /// server handle.
        /// </summary>
        public OPCClientGroup RawCmdOPCClientGrp;

        /// <summary>
        /// Prefix joined to every item name with no separator added.
        /// </summary>
        public string _DeviceTag = string.Empty;

        public OPCProxyServer(string deviceTag)
        {
            _DeviceTag = deviceTag;
        }


        public Opc.Da.Subscription CreateGroup(string grpName)
        {
            Opc.Da.Subscription group = null;
            try
            {
                Opc.Da.SubscriptionState groupState = new Opc.Da.SubscriptionState();

                // The group is active with a 1000 ms update rate; any failure, including no server
                // yet, is swallowed and null is returned.
                groupState.Active = true;
                groupState.UpdateRate = 1000;
                groupState.Name = grpName;

                group = (Opc.Da.Subscription)_OpcDAServer.CreateSubscription(groupState);
            }
            catch (Exception Exp)
            {
            }

            return group;
        }

        public void AddItems(ref OPCClientGroup opcClientGroup)
        {
            // Results are matched back to items by index, so the request array keeps the
            // collection's order.
            Item[] opcItemNames = new Opc.Da.Item[opcClientGroup.ItemCollection.Count()];
            int iCounter = 0;
            foreach (OPCClientSideItem item in opcClientGroup.ItemCollection)
            {
                Opc.Da.Item itemValue = CreateItem(item.OPCName);
                opcItemNames.SetValue(itemValue, iCounter);
                iCounter++;
            }

            ItemResult[] addItemResults = opcClientGroup.Group.AddItems(opcItemNames);
            // A null or empty result array throws; a per-item failure is only logged, and that
            // item still takes whatever handles the server returned.
            if (addItemResults == null || addItemResults.Count() <= 0)
                throw (new Exception("Unable to Add items."));

            iCounter = 0;
            foreach (OPCClientSideItem item in opcClientGroup.ItemCollection)
            {
                item.ServerHandle = addItemResults[iCounter].ServerHandle;
                item.ClientHandle = addItemResults[iCounter].ClientHandle;
                if (addItemResults[iCounter].ResultID != Opc.ResultID.S_OK)
                {
                    Log.Error("Item Failed to add = " + item.Name + "Result ID = " + addItemResults[iCounter].ResultID.ToString());
                }

                iCounter++;
            }
        }

        public void AddRawHartCmd(ref OPCClientGroup opcClientGroup)
        {
            // Only one frame item is sent, and handles are copied from result 0 onward, so the
            // group's collection is expected to hold exactly that one item.
            Opc.Da.Item opcItemNames = CreateItemforHARTFrame();
            Opc.Da.Item[] opcItems = new Opc.Da.Item[1];

            opcItems.SetValue(opcItemNames, 0);
            ItemResult[] addItemResults = opcClientGroup.Group.AddItems(opcItems);
            if (addItemResults == null || addItemResults.Count() <= 0)
            {
                Log.Error("Unable to add Raw HART Command!");
                throw (new Exception("Unable to Add items."));
            }
            int iCounter = 0;
            foreach (OPCClientSideItem item in opcClientGroup.ItemCollection)
            {
                item.ServerHandle = addItemResults[iCounter].ServerHandle;
                item.ClientHandle = addItemResults[iCounter].ClientHandle;
                iCounter++;
            }
        }

        private void RemoveGroup(Subscription group)
        {
            // The subscription is cancelled on the server before the local object is disposed.
            _OpcDAServer.CancelSubscription(group);
            group.Dispose();
            group = null;
        }

        public bool Connect(string plantServer)
        {
            try
            {
                URL daUrl = new URL("opcda://" + plantServer + "/AMS.OPCServer.1");
#pragma warning disable 0618
                // The same server object also becomes the shared server of the complex type cache.
                Opc.Cpx.ComplexTypeCache.Server = _OpcDAServer = new Opc.Da.Server(new OpcCom.Factory(), daUrl);
#pragma warning restore 0618

                NetworkCredential Credentials = null;
                WebProxy Proxy = null;

                // Null credentials and proxy are passed; any exception makes Connect return false,
                // otherwise it reports IsConnected.
                _OpcDAServer.Connect(new ConnectData(Credentials, Proxy));
            }
            catch (Exception Exp)
            {
                return false;
            }

            return _OpcDAServer.IsConnected;
        }

        public bool Disconnect()
        {
            _OpcDAServer.Disconnect();
            // Returns the state after disconnecting, so true means the server is still connected.
            return _OpcDAServer.IsConnected;
        }

        public long WriteOPCItem(OPCClientGroup OpcClientGroup)
        {
            long resultCode = 0;
            int iCounter = 0;

            ItemValue[] opcItemNames = new ItemValue[OpcClientGroup.ItemCollection.Count];
            foreach (OPCClientSideItem item in OpcClientGroup.ItemCollection)
            {
                ItemValue itemValue = new ItemValue();
                // Write names differ from read names: tag "T1" and OPCName "PV" give
                // "T1/Param/PV/Value" here, while ReadOPCItem builds "T1PV/Value".
                itemValue.ItemName = _DeviceTag + "/Param/" + item.OPCName + "/Value";
                itemValue.ClientHandle = Guid.NewGuid();
                itemValue.Quality = Quality.Good;
                itemValue.Timestamp = DateTime.Now;
                itemValue.ServerHandle = item.ServerHandle;
                itemValue.Value = item.Value;
                opcItemNames.SetValue(itemValue, iCounter);
                iCounter++;
            }

            IdentifiedResult[] writeResult = OpcClientGroup.Group.Write(opcItemNames);

            iCounter = 0;
            foreach (OPCClientSideItem item in OpcClientGroup.ItemCollection)
            {
                if (writeResult[iCounter].ResultID != Opc.ResultID.S_OK)
                    Log.Error("Item Failed to write = " + item.Name + "Result ID = " + writeResult[iCounter].ResultID.ToString());

                // Each item keeps its own ResultID; when several fail, the code of the last
                // failing one is returned, and 0 means every item was written.
                if (writeResult[iCounter].ResultID != Opc.ResultID.S_OK)
                    resultCode = Convert.ToInt64(writeResult[iCounter].ResultID.Code);
                item.ResultID = writeResult[iCounter].ResultID;
                iCounter++;
            }


            return resultCode;
        }

        public long ReadOPCItem(OPCClientGroup opcClientGroup)
        {
            long resultCode = 0;

            int iCounter = 0;
            Item[] opcItemNames = new Item[opcClientGroup.ItemCollection.Count];
            foreach (OPCClientSideItem item in opcClientGroup.ItemCollection)
            {
                Opc.Da.Item itemValue = new Item();
                itemValue.ItemName = _DeviceTag + item.OPCName + "/Value";
                itemValue.ClientHandle = Guid.NewGuid();
                itemValue.ServerHandle = item.ServerHandle;
                opcItemNames.SetValue(itemValue, iCounter);
                iCounter++;
            }

            ItemValueResult[] results = opcClientGroup.Group.Read(opcItemNames);

            iCounter = 0;
            foreach (OPCClientSideItem item in opcClientGroup.ItemCollection)
            {
                // Value, quality and result ID are copied back in request order; as with writes,
                // the last failing code is returned and 0 means all reads succeeded.
                item.Value = results[iCounter].Value;
                item.Quality = results[iCounter].Quality;
                item.ResultID = results[iCounter].ResultID;

                if (item.ResultID != Opc.ResultID.S_OK)
                {
                    Opc.ResultID resultid = item.ResultID;

                    resultCode = Convert.ToInt64(resultid.Code);
                    Log.Error("Item Failed to Read = " + item.Name + "Result ID = " + results[iCounter].ResultID.ToString());
                }
                iCounter++;
            }

            return resultCode;
        }

        public long WriteHARTFrameItem(byte[] data, int cmdNo, out byte[] response)
        {
            response = null;
            long resultCode = 0;
            ItemValue opcItemNames = new ItemValue();
            opcItemNames.ItemName = _DeviceTag + "HART_Frame";

            opcItemNames.Value = ComposeHARTCommandData(data, cmdNo);
            opcItemNames.ClientHandle = Guid.NewGuid();
            opcItemNames.Quality = Quality.Good;
            opcItemNames.Timestamp = DateTime.Now;
            // The frame write and the read below reuse the server handle from the registered raw
            // command group.
            opcItemNames.ServerHandle = RawCmdOPCClientGrp.ItemCollection[0].ServerHandle;

            ItemValue[] opcItem = new ItemValue[1];
            opcItem.SetValue(opcItemNames, 0);

            //Write the Raw HART Packet
            IdentifiedResult[] writeResult = null;
            writeResult = RawCmdOPCClientGrp.Group.Write(opcItem);

            // A failed write returns its code at once with response left null.
            if (writeResult[0].ResultID != Opc.ResultID.S_OK)
                return Convert.ToInt64(writeResult[0].ResultID.Code);

            CreateItemforHARTFrame();

            Item[] opcItems = new Opc.Da.Item[1];
            Item itemRead = new Opc.Da.Item();
            itemRead.ItemName = _DeviceTag + "HART_Frame";
            itemRead.ClientHandle = Guid.NewGuid();
            itemRead.ServerHandle = RawCmdOPCClientGrp.ItemCollection[0].ServerHandle;

            opcItems.SetValue(itemRead, 0);

            // The reply is read back from the same frame item; an empty result gives an empty
            // response, otherwise the value is cast to a byte array, and the read's own result
            // code is returned.
            ItemValueResult[] results = RawCmdOPCClientGrp.Group.Read(opcItems);

            if (results == null || results.Count() <= 0)
                response = new byte[0];
            else
                response = (byte[])results[0].Value;

            return Convert.ToInt64(results[0].ResultID.Code);
        }

        private byte[] ComposeHARTCommandData(byte[] data, int cmdNo)
        {
            // Request layout is command number, data length, then the data: command 3 with data
            // {0x0A, 0x0B} gives {3, 2, 0x0A, 0x0B}; both header bytes keep only the low 8 bits,
            // so a 300-byte payload is sent with length byte 44.
            byte[] reqValue = new byte[data.Length + 2];
            reqValue[0] = (byte)cmdNo;
            reqValue[1] = (byte)data.Length;
            Buffer.BlockCopy(data, 0, reqValue, 2, data.Length);
            return reqValue;
        }

        private Item CreateItem(string itemName)
        {
            Item item = new Item();
            item.ClientHandle = Guid.NewGuid();
            // Ordinary items get the tag prefix and a "/Value" suffix; the frame item below has no
            // suffix.
            item.ItemName = _DeviceTag + itemName + "/Value";
            return item;
        }

        private Item CreateItemforHARTFrame()
        {
            Item item = new Item();
            item.ClientHandle = Guid.NewGuid();
            item.ItemName = _DeviceTag + "HART_Frame";
            return item;
        }

        public string GetNetWorkName(string AMSTag)
        {
            // A new tree is filled from the server's root on every call, so each lookup browses
            // the whole address space.
            TreeNode TreeNode = new TreeNode();

            FillChildNodes(ref TreeNode, "");

            // Each slash in the tag is doubled before comparing against node text, for example
            // "A/B" becomes "A//B".
            AMSTag = AMSTag.Replace("/", "//");

            TreeNode node = Find(TreeNode, AMSTag);

            if (node != null)
            {
                // The network name is the text two levels above the matched node; an unknown tag
                // gives an empty string.
                TreeNode parentNode = node.Parent;
                TreeNode grandParentNode = parentNode.Parent;
                return grandParentNode.Text;
            }
            return "";

        }

        private void FillChildNodes(ref TreeNode rootNode, string ItemName)
        {
            BrowseFilters browseFilters = new BrowseFilters();
            Opc.ItemIdentifier itemIdentifier = new Opc.ItemIdentifier(ItemName);
            BrowsePosition position = new BrowsePosition(itemIdentifier, browseFilters);

            Opc.Da.BrowseElement[] elements = _OpcDAServer.Browse(itemIdentifier, browseFilters, out position);

            foreach (Opc.Da.BrowseElement element in elements)
            {
                TreeNode node = new TreeNode();
                node = rootNode.Nodes.Add(element.Name);

                // Recursion stops below any element whose parent node is named "Device", so those
                // elements are added but not browsed further.
                if (node.Parent.Text != "Device")
                {
                    FillChildNodes(ref node, element.ItemName);
                }
            }
        }

        public TreeNode Find(TreeNode node, string stringToFind)
        {
            // Depth-first search that checks a node before its children and returns the first
            // exact text match, or null.
            if (node.Text == stringToFind)
                return node;

            foreach (TreeNode childNode in node.Nodes)
            {
                TreeNode result = Find(childNode, stringToFind);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
