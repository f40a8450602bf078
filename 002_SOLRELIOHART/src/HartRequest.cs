/*
 * Bundles one channel query with a retry limit and the AsyncQueryResult that goes with it. The
 * parameterless constructor leaves the query and result null and the limit zero until the
 * properties are set.
 */
using SOLRELIO.Network;

namespace SOLRELIO.HART
{
    public class HartRequest
    {
        private ChannelQuery _Query;
        public ChannelQuery Query {
            get { return _Query; }
            set { _Query = value; }
        }

        private int _MaxRetry;
        public int MaxRetry {
            get { return _MaxRetry; }
            set { _MaxRetry = value; }
        }

        private AsyncQueryResult _AsyncResult;
        public AsyncQueryResult AsyncResult {
            get { return _AsyncResult; }
            set { _AsyncResult = value; }
        }

        public HartRequest() { }

        /// <summary>
        /// Rejects a null query or async result, then stores all three values as given.
        /// </summary>
        public HartRequest(ChannelQuery query, int maxRetry, AsyncQueryResult asyncRequest) {
            SOLRELIO.Util.Guard.ArgumentNotNull(query, "query");
            SOLRELIO.Util.Guard.ArgumentNotNull(maxRetry, "maxRetry");
            SOLRELIO.Util.Guard.ArgumentNotNull(asyncRequest, "asyncRequest");

            _Query = query;
            _MaxRetry = maxRetry; 
            _AsyncResult = asyncRequest;
        }
    }
}
