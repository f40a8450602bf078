/*
 * Holds a data object, a timestamp and a validity flag as a service-side response record,
 * mirroring WcfRequest. It converts to and from DataAccess.Response by copying all three.
 */
#region Using Directives

using System;
using System.Runtime.Serialization;
using SOLRELIO.DataAccess;
#endregion

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public class WcfResponse
    {
        /// <summary>
        /// The defaults match WcfRequest: no data, DateTime.MinValue, and valid.
        /// </summary>
        private DateTime _TimeStamp = DateTime.MinValue;
        private object _Data;
        private bool _IsValid = true;

        public WcfResponse()
        {
        }

        public WcfResponse(object data, DateTime timeStamp, bool isValid)
        {
            this._Data = data;
            this._TimeStamp = timeStamp;
            this._IsValid = isValid;
        }

        public object Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        public DateTime TimeStamp
        {
            get { return _TimeStamp; }
            set { _TimeStamp = value; }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { _IsValid = value; }
        }

        /// <summary>
        /// WcfIOBuffer.CloneToIOBuffer calls this for its response part.
        /// </summary>
        public Response CloneToResponse()
        {
            Response response = new Response();
            response.Data = this.Data;
            response.IsValid = this.IsValid;
            response.TimeStamp = this.TimeStamp;
            return response;
        }

        /// <summary>
        /// response must be non-null, since its three properties are read.
        /// WcfIOBuffer.CloneToWcfItem depends on this for its ResponseData.
        /// </summary>
        public static WcfResponse CloneToWcfResponse(Response response)
        {
            WcfResponse wcfResponse = new WcfResponse();
            wcfResponse.Data = response.Data;
            wcfResponse.IsValid = response.IsValid;
            wcfResponse.TimeStamp = response.TimeStamp;
            return wcfResponse;
        }
    }
}
