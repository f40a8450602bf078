/*
 * Reads process variables that the command's ExtendedReply tags define as consecutive triples.
 * Read maps each requested name to its triple and collects each triple once. It then sends the
 * triples to the device in batches of up to four: the first parameter of each triple goes into the
 * request, and all three go into the response layout. Each batch is packed, sent on the channel
 * and polled until done, then unpacked. Values for requested names are copied into the results.
 * Both Write overloads throw NotImplementedException.
 */
using System;
using System.Linq;

using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;
using SOLRELIO.Configuration;
using SOLRELIO.Data;

namespace SOLRELIO.HART
{
    public class ProcessVariableHartCommand: HartCommand
    {
        #region Constants
        /// <summary>
        /// Sets the maximum number of triples per device request. For example, five collected
        /// triples are sent as one batch of four and one batch of one.
        /// </summary>
        private const int _MAXITEMCMD33CANREAD = 4;
        #endregion
        #region Variables

        #endregion
        #region Properties
        #endregion
        #region Members
            private SOLRELIO.HART.HartParameterCollection _Extension = new HartParameterCollection();
        #endregion

        #region Constructors
            public ProcessVariableHartCommand()
            {
            }

            public ProcessVariableHartCommand(IDataSource dataSource, HartCommandDefinition tag,
                                              HartConfiguration config, IChannel channel)
                : base(dataSource, tag, config, channel)
            {
            }
        #endregion

        #region Inherited methods
            public override StatusCode Read(OperationContext context,
                                            SOLRELIO.Data.ItemCollection itemsToRead,
                                            out ItemValueResultCollection values,
                                            out DiagnosticInfoCollection diagnosticInfo
                                           )
            {
                Guard.ArgumentNotNull(context, "context");
                Guard.CollectionNotNullOrEmpty(itemsToRead, "itemsToRead");

                SOLRELIO.Common.StatusCode code = StatusCode.Good;

                values = new ItemValueResultCollection();

                // Unlike the other commands, diagnostics come back as null rather than an empty
                // collection.
                diagnosticInfo = null;

                SOLRELIO.HART.HartParameterCollection _Items = new HartParameterCollection();

                foreach (Item item in itemsToRead)
                {
                    // A result entry is created for every requested name before the triple check,
                    // so each name gets a result even when its triple is already collected.
                    ItemValueResult value = new ItemValueResult(new ItemIdentifier(item.Name));
                    values.Add(value);

                    // A name already collected as part of an earlier triple is skipped, so a
                    // triple is never queued twice.
                    HartParameter param = _Items.Find(item.Name);
                    if (param != null)
                    {
                        continue;
                    }

                    int index = 0;
                    // FindIndex gives -1 for a name absent from ExtendedReply. In C#, -1 - (-1 %
                    // 3) is 0, so such a name collects the first triple.
                    index = _Tag.ExtendedReply.FindIndex(paramTag =>
                        {
                            return item.Name == paramTag.Name;
                        });

                    // Moves to the start of the triple, with triples starting at multiples of 3.
                    // For example, index 3, 4 or 5 gives 3.
                    index = index - index % 3;

                    // ExtendedReply must hold the complete triple at index, index+1 and index+2.
                    for (int i = index; i < index + 3; i++)
                    {
                        HartParameterTag paramTag = _Tag.ExtendedReply[i];
                        HartParameter param1 = new HartParameter(paramTag.Name, paramTag.Length, paramTag.DataType);
                        param1.Value = paramTag.Value;
                        _Items.Add(param1);
                    }
                }

                // The outer loop has no increment. The inner loop advances i by 3 per triple until
                // every collected triple has been sent.
                for (int i = 0; i < _Items.Count; )
                {
                    /*
                    Define command request and response
                     */
                    _Request.Parameters = new HartParameterCollection();	// clear parameters from last request 
                    _Response.Parameters = new HartParameterCollection();   // clear parameters from last response

                    // j counts the triples in the current batch and stops the batch at the limit.
                    int j = 0;
                    // For two triples (six parameters), the loop takes i=0 and i=3 and then stops
                    // at i=6. That gives two request parameters and six response parameters. The
                    // same HartParameter objects go into both lists.
                    for (; i < _Items.Count && j < _MAXITEMCMD33CANREAD; i += 3, j++)
                    {
                        _Request.Parameters.Add(_Items[i]);
                        _Response.Parameters.Add(_Items[i]);
                        _Response.Parameters.Add(_Items[i + 1]);
                        _Response.Parameters.Add(_Items[i + 2]);
                    }

                    // Pack is called only after both parameter lists for this batch are filled.
                    byte[] buffer = Pack();

                    SOLRELIO.Network.ChannelQuery query = new SOLRELIO.Network.ChannelQuery();
                    query.Context = new OperationContext();
                    query.Context.Priority = 1;
                    query.Data = buffer;
                    SOLRELIO.Network.AsyncQueryResult result = _Channel.ExecuteQuery(query) as SOLRELIO.Network.AsyncQueryResult;

                    // Blocks the calling thread, checking every 50 ms until the query completes.
                    while (!result.IsCompleted)
                    {
                        System.Threading.Thread.Sleep(50);
                    }

                    // Each batch overwrites code, so the returned status reflects only the last
                    // batch.
                    if (result.Response.Data == null ||
                        !Unpack(result.Response.Data))
                        code = StatusCode.Bad;
                    else
                        code = StatusCode.Good;
                    // Only requested names get a value. The other members of a triple are unpacked
                    // but not returned. Each item's status is the channel response status, not the
                    // Unpack result.
                    foreach (HartParameter param in _Response.Parameters)
                    {
                        if (values.Contains(param.Name))
                        {
                            ItemValueResult value = values[param.Name];
                            value.Value = param.Value;
                            value.StatusCode = result.Response.StatusCode;
                        }
                    }
                }
                return code;
            }

            public override StatusCode Write(OperationContext context,
                                             ItemValueCollection itemsToWrite,
                                             out ItemResultCollection results,
                                             out DiagnosticInfoCollection diagnosticInfo
                                            )
            {
                // Writing is not supported by this command.
                throw new NotImplementedException();
            }
            public override StatusCode Write(OperationContext context,
                                             ItemValue itemToWrite,
                                             out ItemResult result,
                                             out DiagnosticInfo diagnosticInfo
                                            )
            {
                throw new NotImplementedException();
            }

        #endregion
    }
}
