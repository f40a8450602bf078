/*
 * Bridges a channel to an OPC proxy server. OPC item groups are read and written through the
 * server. Raw HART frames that arrive as channel queries are cut down to their payload, sent
 * through the server, and rebuilt as a reply frame with a new length byte and an XOR checksum.
 * Numeric server results become status codes: 0 means Good, and a few known error values map to
 * comm-error or busy diagnostics. The server is built from the device tag in the constructor,
 * opened by Connect and closed by Shutdown, and every read, write and query goes through that one
 * instance.
 */
using System;
using SOLRELIO.DataAccess;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Util;
using System.Threading;

using bit = System.Boolean;
using System.Security.Permissions;
using Opc;
using Opc.Da;
using Opc.Dx;
namespace SOLRELIO.DortaTro
{
    public class AMSChannelMaster : ChannelBase
    {
        /// <summary>
        /// Built from the device tag and used by every server call in this class, so Connect must
        /// succeed before reads, writes or queries.
        /// </summary>
        public OPCProxyServer _Server;
        private OPCClientgroupCollection _OPCClientgroupCollection= new OPCClientgroupCollection();

        public AMSChannelMaster(string deviceTag)
        {
            _Server = new OPCProxyServer(deviceTag );
            // Inherited connection properties are cleared; the plant server name passed to Connect
            // is used instead.
            _ConnectionProperties = null;
            
        }

        public OPCClientgroupCollection OPCClientgroupCollection
        {
            get { return _OPCClientgroupCollection; }
            set { _OPCClientgroupCollection = value; }
        }
        /// <summary>
        /// Maps the server result: 0 gives Good, COMM_ERROR_CODE gives a DeviceCommError status,
        /// and any other value gives Bad.
        /// </summary>
        public StatusCode ReadItems(OPCClientGroup opcClientGroup)
        {
            StatusCode statusCode = StatusCode.Bad;
            long result = _Server.ReadOPCItem(opcClientGroup);
            if (result == 0)
            {
                statusCode = StatusCode.Good;               
            }
            else
            {
                statusCode = StatusCode.Bad;
                if (result == AMSErrorCode.COMM_ERROR_CODE)
                {
                    statusCode = new StatusCode(DataSourceDiagnosticCodes.DeviceCommError);
                }
            }
            return statusCode;
        }
        /// <summary>
        /// Same mapping as ReadItems plus WRITE_ACCESS_DENIED_ERROR, which is reported as
        /// DeviceBusy; the two error values differ, so at most one override applies.
        /// </summary>
        public StatusCode WriteItem(OPCClientGroup opcClientGroup)
        {
            StatusCode statusCode = StatusCode.Bad;
            long result = _Server.WriteOPCItem(opcClientGroup);
            if (result == 0)
            {
                statusCode = StatusCode.Good;
            }
            else
            {
                statusCode = StatusCode.Bad;
                if (result == AMSErrorCode.COMM_ERROR_CODE)
                {
                    statusCode = new StatusCode(DataSourceDiagnosticCodes.DeviceCommError);
                }
                if (result == AMSErrorCode.WRITE_ACCESS_DENIED_ERROR)
                {
                    statusCode = new StatusCode(DataSourceDiagnosticCodes.DeviceBusy);
                }
            }
            return statusCode;
        }

        public override void Shutdown()
        {
            _Server.Disconnect();
        }

        public bool Connect(string plantServer)
        {
            return _Server.Connect(plantServer);
          
        }

        /// <summary>
        /// The frame layout is chosen by length alone. With 14 or more bytes, the error byte is at
        /// 11 and the payload starts at 13. With 10 to 13 bytes, the error byte is at 7 and the
        /// payload starts at 9. With 8 or 9 bytes, the payload is empty. With 7 or fewer bytes, the
        /// result is Bad and the server is not called. The result is marked complete on every
        /// return path.
        /// </summary>
        public override IAsyncResult ExecuteQuery(IChannelQuery query)
        {
            AsyncQueryResult asyncresult = new AsyncQueryResult();
            Guard.ArgumentNotNull(query, "ChannelQuery");
            Guard.ArgumentNotNull(query.Data, "query.data");
            byte[] Response = null;
            byte[] data = null;
            byte[] message = query.Data as byte[];
            short errocode = 0;
            if (message.Length >= 14) //HART command 48 have 14 byte header as transaction bytes are present in header
            {
                // Example: a 20-byte frame gives a 6-byte payload copied from indexes 13 to 18,
                // leaving out the final byte at 19.
                data = new byte[message.Length - 14];
                for (int i = 13; i < (message.Length - 1); i++) //Exclude delimiter and checksum
                {
                    data.SetValue(message[i], i - 13);
                }
                errocode = message[11];
            }
            else if (message.Length >= 10)
            {
                // Example: a 12-byte frame gives a 2-byte payload from indexes 9 and 10; index 11
                // is left out.
                data = new byte[message.Length - 10];
                for (int i = 9; i < (message.Length - 1); i++)
                {
                    data.SetValue(message[i], i - 9);
                }
                errocode = message[7];
            }
            else if (message.Length > 7)
            {
                data = new byte[0];
                // Only lengths 8 and 9 reach here, so the condition is always true and index 7 is
                // read.
                errocode = (short)((message.Length < 10) ? message[7] : message[11]); //Device ID present 
            }
            else
            {
                asyncresult.Response.StatusCode = StatusCode.Bad;
                asyncresult.IsCompleted = true;
                return asyncresult;
            }

            long result = _Server.WriteHARTFrameItem(data, errocode, out Response);
            if (result == 0)
            {
                // A null from ProcessResponseData (reply missing or shorter than 2 bytes) is
                // reported as Bad even though the server call returned 0.
                Response = ProcessResponseData(Response, message);
                if (Response != null)
                {
                    asyncresult.Response.Data = new byte[Response.Length];
                    Buffer.BlockCopy(Response, 0, asyncresult.Response.Data, 0, Response.Length);
                    asyncresult.Response.StatusCode = StatusCode.Good;
                }
                else
                {
                    asyncresult.Response.StatusCode = StatusCode.Bad;
                }
            }
            else
            {
                asyncresult.Response.StatusCode = StatusCode.Bad;
                // In AMSErrorCode, HART_RAWCOMMAND_COMM_ERROR1 has the same value as
                // COMM_ERROR_CODE, and both access-denied constants share one value, so
                // raw-command and generic codes are both covered by these checks.
                if (result == AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR || result == AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR1 || result == AMSErrorCode.HART_RAWCOMMAND_COMM_ERROR2)
                {
                    asyncresult.Response.StatusCode = new StatusCode(DataSourceDiagnosticCodes.DeviceCommError);
                }
                if (result == AMSErrorCode.HART_RAWCOMMAND_WRITE_ACCESS_DENIED_ERROR || result == AMSErrorCode.WRITE_ACCESS_DENIED_ERROR)
                {
                    asyncresult.Response.StatusCode = new StatusCode(DataSourceDiagnosticCodes.DeviceBusy);
                }
            }
            asyncresult.IsCompleted = true;
            return asyncresult;

        }

        /// <summary>
        /// Rebuilds a reply frame. The first two reply bytes are dropped, and a header is copied
        /// from the query starting at index 5: 7 bytes for queries of 14 or more bytes, 3 bytes for
        /// 8 to 13. A length byte ends the header, and an XOR checksum over all earlier bytes is
        /// appended. A null query, or one shorter than 8 bytes, gets no header.
        /// </summary>
        private byte[] ProcessResponseData(byte[] response, byte[] queryData)
        {
            if (response == null || response.Length < 2)
            {
                return null;
            }
            byte[] processedData = new byte[response.Length - 2];
            Buffer.BlockCopy(response, 2, processedData, 0, processedData.Length);
            //Checksum Calculation
            byte[] message = null;
            if (processedData != null)
            {
                if (queryData != null && queryData.Length >= 8)
                {
                    byte[] header = new byte[(queryData.Length >= 14) ? 8 : 4];
                    Buffer.BlockCopy(queryData, 5, header, 0, header.Length - 1);
                    // The cast keeps only the low 8 bits, so payloads longer than 255 bytes wrap.
                    header[header.Length - 1] = (byte)(processedData.Length);    //Caluclate Length
                    message = new byte[processedData.Length + header.Length + 1];
                    Buffer.BlockCopy(header, 0, message, 0, header.Length);
                    Buffer.BlockCopy(processedData, 0, message, header.Length, processedData.Length);

                }
                else
                {
                    message = new byte[processedData.Length + 1];
                    Buffer.BlockCopy(processedData, 0, message, 0, processedData.Length);
                }
                int checksum = 0;
                // Example: a 10-byte query q and reply {x, y, 0x01, 0x02} give q[5], q[6], q[7],
                // 0x02, 0x01, 0x02, with the XOR of those six bytes as the seventh byte.
                for (int i = 0; i < message.Length - 1; i++)
                {
                    checksum ^= message[i];
                }
                message[message.Length - 1] = (byte)(checksum);

            }
            return message;
        }

        /// <summary>
        /// ExecuteQuery marks its result complete before returning, so this wait loop exits at once
        /// and the response is handed back.
        /// </summary>
        public IChannelResponse ExecuteQueryASync(ChannelQuery query, int maxRetry)
        {
            Guard.ArgumentNotNull(query, "ChannelQuery");
            Guard.ArgumentNotNull(query.Data, "ChannelQuery");
            AsyncQueryResult result = this.ExecuteQuery(query) as AsyncQueryResult;

            while (!result.IsCompleted)
            {
                Thread.Sleep(10);
            }
            return result.Response;

        }
    }
}
