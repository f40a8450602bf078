/*
 * Copies a set of named items from one device to another on a background thread, one item at a
 * time. Each name is read from the source, the good results are written to the destination, and
 * progress, errors and completion are reported through events. SetCollection must be called before
 * Start, because Run and GetItemsToTransfer both read the collection it stores. Stop only raises a
 * flag that Run checks after each item, so the item in progress still finishes. All four events
 * are raised on the worker thread, not on the caller's thread.
 */
using System;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.IO;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using System.Xml.Schema;

namespace SOLRELIO.Client
{
    public class DeviceDataTransfer : IDeviceDataTransfer
    {
        IDeviceDataDownload _source;
        IDeviceDataUpload _destination;
        IResourceProvider _ResourceProvider;
        public IResourceProvider ResourceProvider
        {
            get { return _ResourceProvider; }
            set { _ResourceProvider = value; }
        }
        Thread _thread;
        /// <summary>
        /// Set by Stop and checked by Run after each item; Start clears it so that a stopped
        /// transfer can be started again.
        /// </summary>
        bool _isStopThread = false;
        ItemValueCollection _itemCollection;
        public DeviceDataTransfer(IDeviceDataDownload source, IDeviceDataUpload destination)
        {
            _source = source;
            _destination = destination;
        }
        public void Start()
        {
            _isStopThread = false;
            _thread = new Thread(new ThreadStart(Run));
            _thread.Start();
        }
        public void SetCollection(ItemValueCollection itemCollection)
        {
            _itemCollection = itemCollection;
        }
        void Run()
        {
            if (DataTransferStarted != null)
            {
                DataTransferStarted(new EventArgs());
            }
            _IsInProgress = true;
            TextWriter writer = null;
            int ItemTransfered = 0;
            DateTime startTime = System.DateTime.Now;
            // Each item is handled inside its own try block, so an exception for one item is
            // logged by the outer catch and the loop moves on to the next item.
            foreach (ItemValue args in _itemCollection)
            {
                try
                {
                    VariableDefinition varDefinition = _source.Device.GetVariableDefinition(args.Name);
                    // A missing definition is only logged; the item is still read and written by
                    // name.
                    if (varDefinition == null)
                    {
                        Log.Error("FDADataItemDefintion " + args.Name + " " 
                            + _source.Device.Identity.DeviceTypeCode + "not found while Upload/Download configuration");
                    }
                    UploadDownloadItem udobj =  new UploadDownloadItem(args.Name);

                    UploadDownloadItemCollection batchRequest = new UploadDownloadItemCollection();
                    batchRequest.Add(udobj);
                    UploadDownloadResultItemCollection udResultCollection = null;
                    DiagnosticInfoCollection dic = null;
                    try
                    {
                        // A read status that is not good is reported as an error with an empty
                        // exception and message, but processing goes on with whatever results came
                        // back.
                        StatusCode sc = _source.Read(batchRequest, out udResultCollection, out dic);
                        if (!StatusCode.IsGood(sc))
                        {
                            if (DataTransferError != null)
                            {
                                DataTransferError(new Exception(), string.Empty, new EventArgs());
                            }
                        }

                    }
                    catch (Exception exp)
                    {
                        Log.Error("Data Transfer Error :", exp);
                        if (DataTransferError != null)
                        {
                            DataTransferError(exp, "", new EventArgs());
                        }

                    }
                    UploadDownloadResultItemCollection udWriteResultCollection = null;
                    UploadDownloadItemCollection udWriteItemCollection = new UploadDownloadItemCollection();

                    // Only results with a good status are copied into the write batch, together
                    // with their value and index settings.
                    foreach (UploadDownloadResultItem udrIndex in udResultCollection)
                    {
                        if (StatusCode.IsGood(udrIndex.Statuscode))
                        {
                            UploadDownloadItem udWrite = new UploadDownloadItem(udrIndex.ItemName, udrIndex.Value);
                            udWrite.IndexType = udrIndex.IndexType;
                            udWrite.IsIndexed = udrIndex.IsIndexed;
                            udWrite.IndexItemList = udrIndex.IndexItemList;
                            udWrite.IndexItemName = udrIndex.IndexItemName;
                            udWriteItemCollection.Add(udWrite);
                        }
                    }
                    StatusCode scw = StatusCode.Good;
                    try
                    {
                        // An empty write batch is not sent; the item is reported with a Bad status
                        // instead.
                        if (udWriteItemCollection.Count > 0)
                            scw = _destination.Write(udWriteItemCollection, out udWriteResultCollection, out dic);
                        else
                            scw = StatusCode.Bad;
                    }
                    catch (Exception exp)
                    {
                        Log.Error("Data Transfer Error:", exp);
                        if (DataTransferError != null)
                        {
                            DataTransferError(exp, "", new EventArgs());
                        }
                    }
                    TimeSpan span = System.DateTime.Now - startTime;
                    ItemTransfered = ItemTransfered + 1;
                    // Remaining time is the mean time per item so far multiplied by the items
                    // left. With 10 items and 4 seconds spent after the second item, 2 seconds
                    // times 8 gives 16 seconds.
                    TimeSpan remainTime = new TimeSpan((span.Ticks / ItemTransfered) * (_itemCollection.Count - ItemTransfered));
                    // Both durations are carried as DateTime values built from ticks, so their
                    // time-of-day part holds the duration while it stays under a day.
                    DateTime completed = new DateTime(remainTime.Ticks);
                    DateTime elapsed = new DateTime(span.Ticks);
                    
                    // The stop check comes after the item is done but before its status event, so
                    // the last item of a stopped run gets no status report.
                    if (_isStopThread)
                    {
                        _thread = null;
                        break;
                    }
                    // Integer percentage of items handled: 2 of 10 gives 20, and 1 of 3 gives 33.
                    int progress = ((ItemTransfered * 100) / _itemCollection.Count);
                    TransferEventArgs eventarg = new TransferEventArgs(args.Name, scw, completed, elapsed, progress);
                    if (DataTransferStatus != null)
                    {
                        DataTransferStatus(eventarg);
                    }
                }
                catch (Exception e)
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                    Log.Error("Error While reading Items :", e);
                }
            }
           
                if (writer != null)
                {
                    writer.Close();
                }
          
            // After the loop, whether it finished or was stopped, Run marks itself as not in
            // progress and raises the completed event.
            Thread.Sleep(1000);
            _isStopThread = true;
            _IsInProgress = false;
            if (DataTransferCompleted != null)
            {
                DataTransferCompleted(new EventArgs());
            }
            _thread = null;
        }
        public void Stop()
        {
            // Returns after a short pause without waiting for Run to reach its next check, so
            // IsInProgress may still be true afterwards.
            _isStopThread = true;
            Thread.Sleep(500);
        }
        #region IDeviceDataTransfer Members
        bool _IsInProgress = false;
        public bool IsInProgress
        {
            get { return _IsInProgress; }
        }
        public int GetItemsToTransfer()
        {
            return _itemCollection.Count;
        }
        public event DataTransferStartedDelegate DataTransferStarted;
        public event DataTransferStatusDelegate DataTransferStatus;
        public event DataTransferCompletedDelegate DataTransferCompleted;
        public event DataTransferErrorDelegate DataTransferError;

        #endregion
    }
}
