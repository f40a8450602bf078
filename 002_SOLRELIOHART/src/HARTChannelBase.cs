/*
 * Adds no behavior to ChannelBase: the parameterless constructor and the one taking connection
 * properties each simply forward to the matching base constructor.
 */
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DataAccess;
using SOLRELIO.HART;
using SOLRELIO.Network;
using SOLRELIO.Util;

namespace SOLRELIO.HART
{
    public class HARTChannelBase : ChannelBase
    {
        #region Constructors\Destructors

        public HARTChannelBase()
            : base()
        {
        }

        public HARTChannelBase(NamedProperties connectionProperties)
            : base(connectionProperties)
        {
        }

        #endregion
    }
}
