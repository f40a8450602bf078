using System;
using System.Linq;
using SOLRELIO.Configuration;

namespace SOLRELIO.HART
{
    /// <summary>
    /// The ParameterGroupDefinition.
    /// </summary>
    public class ParameterGroupDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// Definition of HART data item of RAC.
    /// </summary>
    public class HartDataItemDefinition : Common.VariableDefinition
    {
        /// <summary>
        /// Holds the value to be written, and is not bound to any configuration attribute. It is
        /// set at run time rather than loaded from configuration.
        /// </summary>
        private object _WriteValue;
        /// <summary>
        /// The WriteValue.
        /// </summary>
        public object WriteValue
        {
            get
            {
                return _WriteValue;
            }
            set
            {
                _WriteValue = value;
            }
        }

        /// <summary>
        /// Read as raw text from the "group" attribute. Nothing here checks that it names an
        /// existing parameter group, so a wrong name is kept as given.
        /// </summary>
        private String _Group;
        /// <summary>
        /// Value of attribute "group" of specific element.
        /// It references from ParameterGroup.
        /// </summary>
        [ConfigXMLField("group")]
        public String Group
        {
            get
            {
                return _Group;
            }
            set
            {
                _Group = value;
            }
        }

        /// <summary>
        /// Index, length and number are stored as strings, so any conversion to numbers, and any
        /// failure on empty or malformed text, happens wherever they are used.
        /// </summary>
        private String _Index;
        /// <summary>
        /// Value of attribute "index" of specific element.
        /// </summary>
        [ConfigXMLField("index")]
        public String Index
        {
            get
            {
                return _Index;
            }
            set
            {
                _Index = value;
            }
        }

        /// <summary>
        /// The attribute name is spelled "useExtention" and has to match the configuration files
        /// exactly. Correcting the spelling here would stop the value from being read.
        /// </summary>
        private String _UseExtention;
        /// <summary>
        /// Value of attribute "useExtention" of specific element
        /// </summary>
        [ConfigXMLField("useExtention")]
        public String UseExtention
        {
            get
            {
                return _UseExtention;
            }
            set
            {
                _UseExtention = value;
            }
        }

        private String _FrameType;
        /// <summary>
        /// Value of attribute "frameType" of specific element.
        /// </summary>
        [ConfigXMLField("frameType")]
        public String FrameType
        {
            get
            {
                return _FrameType;
            }
            set
            {
                _FrameType = value;
            }
        }

        private String _Length;
        /// <summary>
        /// Value of attribute "length" of specific element.
        /// </summary>
        [ConfigXMLField("length")]
        public String Length
        {
            get
            {
                return _Length;
            }
            set
            {
                _Length = value;
            }
        }

        private String _Number;
        /// <summary>
        /// Value of attribute "number" of specific element.
        /// </summary>
        [ConfigXMLField("number")]
        public String Number
        {
            get
            {
                return _Number;
            }
            set
            {
                _Number = value;
            }
        }

        /// <summary>
        /// An absent "priority" attribute leaves the default of zero. Zero therefore cannot be told
        /// apart from an explicit priority of zero.
        /// </summary>
        private int _Priority;
        /// <summary>
        /// Value of attribute "priority" of specific element.
        /// It references from StateRequest in SMA
        /// </summary>
        [ConfigXMLField("priority")]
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

        /// <summary>
        /// This defaults to false, so Modbus over HART is used only when the attribute explicitly
        /// enables it.
        /// </summary>
        private bool _UseModbusOverHart = false;
        /// <summary>
        /// Value of attribute "useModbusOverHart"
        /// </summary>
        [ConfigXMLField("useModbusOverHart")]
        public bool UseModbusOverHart
        {
            get
            {
                return _UseModbusOverHart;
            }
            set 
            {
                _UseModbusOverHart = value;
            }
        }
    }

    /// <summary>
    /// The definition of response frame of HART.
    /// </summary>
    public class HartReplyDefinition : HartDataItemDefinition
    {

    }

    /// <summary>
    /// The definition of request fram of HART.
    /// </summary>
    public class HartRequestDefinition : HartDataItemDefinition
    {
    }

    /// <summary>
    /// The definition of response extention frame of HART.
    /// </summary>
    public class HartExtensionReplyDefinition : HartDataItemDefinition
    {
    }

    /// <summary>
    /// The definition of request extention frame of HART.
    /// </summary>
    public class HartExtensionRequestDefinition : HartDataItemDefinition
    {

    }

    /// <summary>
    /// The definition of HART parameter.
    /// </summary>
    public class HartParamDefinition : HartDataItemDefinition
    {
        
    }

    // As the HART status location is fixed, so it can use to tell the status of device

    /// <summary>
    /// The definition of HART command status.
    /// </summary>
    public class HartStateDefinition : ElementDefinition
    {
        /// <summary>
        /// This duplicates the data item priority on a type that does not derive from
        /// HartDataItemDefinition. Status entries carry only this field beyond ElementDefinition.
        /// </summary>
        private int _Priority;
        /// <summary>
        /// The "Priority".
        /// It references to StateRequest in SMA.
        /// </summary>
        [ConfigXMLField("priority")]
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

    /// <summary>
    /// The command of execute.
    /// </summary>
    public class HartExprCommandDefinition : ElementDefinition
    {
    }

    /// <summary>
    /// The analysis for logical expression.
    /// </summary>
    public class ExpressionDefinition : ElementDefinition
    {

    }

    /// <summary>
    /// The define of "Or" expresstion.
    /// </summary>
    public class OrExprDefinition : ExpressionDefinition
    {

    }

    /// <summary>
    /// The define of "And" expression.
    /// </summary>
    public class AndExprDefinition : ExpressionDefinition
    {

    }

    /// <summary>
    /// The define of "Not" expression.
    /// </summary>
    public class NotExprDefinition : ExpressionDefinition
    {

    }
}
