/*
 * Checks that DataSource's single-item Read and Write go through a subclass's array overloads. It
 * also checks that a ChannelBase worker answers queued queries, records their traffic and keeps
 * running while any data source still holds the channel. DictionarySource supplies the array
 * overloads over a dictionary. ReversingChannel replaces the worker loop with one that answers
 * each request with its bytes reversed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.Network;
using Xunit;

namespace SOLRELIO.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// A data source over a dictionary, with only the array forms a derived source writes.
        /// </summary>
        private class DictionarySource : DataSource
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();

            public override StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos)
            {
                // The arrays are sized to the request and filled by index, so result i answers
                // item i.
                values = new ItemValueResult[itemsToRead.Count];
                diagnosticInfos = new DiagnosticInfo[itemsToRead.Count];
                StatusCode status = StatusCode.Good;
                for (int i = 0; i < itemsToRead.Count; i++)
                {
                    object value;
                    bool found = Values.TryGetValue(itemsToRead[i].Name, out value);
                    // A missing name gets the InvalidItem code as its status and a null value, and
                    // any missing item makes the overall status Bad.
                    values[i] = new ItemValueResult(itemsToRead[i], found ? StatusCode.Good : DataSourceDiagnosticCodes.InvalidItem) { Value = value };
                    diagnosticInfos[i] = new DiagnosticInfo(values[i].StatusCode);
                    status = found ? status : StatusCode.Bad;
                }
                return status;
            }

            /// <summary>
            /// The caller allocates the ref arrays, and they need a slot per item; each write
            /// replaces any earlier value under that name.
            /// </summary>
            public override StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos)
            {
                for (int i = 0; i < itemsToWrite.Count; i++)
                {
                    Values[itemsToWrite[i].Name] = itemsToWrite[i].Value;
                    results[i] = new ItemResult(itemsToWrite[i]);
                    diagnosticInfos[i] = new DiagnosticInfo();
                }
                return StatusCode.Good;
            }
        }

        /// <summary>
        /// A channel whose link answers each request with its bytes reversed.
        /// </summary>
        private class ReversingChannel : ChannelBase
        {
            public bool Running;

            protected override void Run()
            {
                Running = true;
                // Polls until the base class sets the stop flag; a null request means nothing is
                // queued yet, so the loop tries again.
                while (!_StopMaster)
                {
                    CurrentRequest = GetNextRequest();
                    if (CurrentRequest == null)
                    {
                        continue;
                    }
                    // Each request gets a fresh buffer, filled with the request before answering
                    // and with the response after, and becomes one traffic entry.
                    _CurrTrafficData = new SOLRELIO.DataAccess.IOBuffer();
                    SetIOBufferRequest();
                    AsyncQueryResult result = (AsyncQueryResult)CurrentRequest.AsyncResult;
                    // Array.Reverse works in place, so the clone keeps the request bytes unchanged
                    // for the traffic check below.
                    byte[] answer = (byte[])((byte[])CurrentRequest.Data).Clone();
                    Array.Reverse(answer);
                    result.Response.Data = answer;
                    SetIOBufferResponse();
                    // Completion is set last, after the response data, so a waiter never sees a
                    // completed result without its answer.
                    result.IsCompleted = true;
                }
                // Cleared on exit, which lets the test see that the worker loop ended.
                Running = false;
            }
        }

        [Fact]
        public void SingleItemReadAndWriteGoThroughTheDerivedSource()
        {
            DictionarySource source = new DictionarySource();
            ItemResult written;
            DiagnosticInfo info;
            Assert.True(StatusCode.IsGood(source.Write(new OperationContext(), new ItemValue("Density", 997.5f), out written, out info)));
            Assert.Equal("Density", written.Name);

            ItemValueResult read;
            Assert.True(StatusCode.IsGood(source.Read(new OperationContext(), new Item("Density"), out read, out info)));
            Assert.Equal(997.5f, read.Value);

            Assert.False(StatusCode.IsGood(source.Read(new OperationContext(), new Item("Missing"), out read, out info)));
            // InvalidItem is compared with the integer code directly, and it converts to a
            // StatusCode in the read path.
            Assert.Equal(DataSourceDiagnosticCodes.InvalidItem, read.StatusCode.Code);
        }

        [Fact]
        public void ChannelWorkerAnswersQueuedQueriesAndStopsWhenLastSourceReleases()
        {
            ReversingChannel channel = new ReversingChannel();
            DictionarySource first = new DictionarySource(), second = new DictionarySource();
            // Two sources hold the channel, so releasing one of them must leave the worker
            // running.
            channel.RequestChannel(first);
            channel.RequestChannel(second);
            DiagnosticInfo info;
            Assert.True(StatusCode.IsGood(channel.Connect(out info)));

            IChannelResponse response = channel.ExecuteQuerySync(new ChannelQuery { Data = new byte[] { 1, 2, 3 } });
            Assert.Equal(new byte[] { 3, 2, 1 }, response.Data);
            AsyncQueryResult pending = (AsyncQueryResult)channel.ExecuteQuery(new ChannelQuery { Data = new byte[] { 4, 5 } });
            Assert.True(pending.AsyncWaitHandle.WaitOne(5000));
            Assert.Equal(new byte[] { 5, 4 }, pending.Response.Data);

            // A query without data completes at once with an error status; the traffic still lists
            // only the two answered queries.
            AsyncQueryResult refused = (AsyncQueryResult)channel.ExecuteQuery(new ChannelQuery());
            Assert.True(refused.IsCompleted);
            Assert.True(StatusCode.IsError(refused.Response.StatusCode));

            List<SOLRELIO.DataAccess.IOBuffer> traffic = channel.GetChannelTrafficData(0, 10);
            Assert.Equal(2, traffic.Count);
            // The second entry records the request bytes in their original order, not reversed.
            Assert.Equal(new byte[] { 4, 5 }, traffic[1].RequestData.Data);

            channel.ReleaseChannel(first);
            // Gives the worker time to stop in case the first release had stopped it; it must
            // still be running.
            Thread.Sleep(300);
            Assert.True(channel.Running);
            channel.ReleaseChannel(second);
            // Polls up to 50 times at 20 ms, about one second, for the worker to leave its loop.
            for (int i = 0; i < 50 && channel.Running; i++)
            {
                Thread.Sleep(20);
            }
            Assert.False(channel.Running);
        }
    }
}
