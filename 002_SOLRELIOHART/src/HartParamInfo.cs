using System;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The parameter's information.
    /// </summary>
    public class HartParamInfo
    {
        /// <summary>
        /// This is a plain runtime holder with no configuration attributes. Both values are
        /// assigned by the code that builds it.
        /// </summary>
        private String _CommandName;
        /// <summary>
        /// The CommandName.
        /// </summary>
        public String CommandName
        {
            get
            {
                return _CommandName;
            }
            set
            {
                _CommandName = value;
            }
        }

        /// <summary>
        /// An unassigned priority reads as zero.
        /// </summary>
        private int _Priority;
        /// <summary>
        /// The priority of specific StateRequest
        /// </summary>
        public int Priority
        {
            get
            {
                return _Priority;
            }
            set
            {
                _Priority = value;
            }
        }
    }
}
