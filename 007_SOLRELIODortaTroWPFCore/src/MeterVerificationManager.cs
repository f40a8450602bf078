using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.ServiceModel;

namespace SOLRELIO.DortaTro.WPFCore
{
    [DataContract]
    public enum WcfSource
    {
        Device,
        Cache
    }

    /// <summary>
    /// WcfStatus casts this enum to SOLRELIOTaskStatus by number, so member order fixes the mapping.
    /// Do not reorder or insert members.
    /// </summary>
    [DataContract]
    public enum WcfSOLRELIOTaskStatus
    {
        [EnumMember]
        NotExist,

        [EnumMember]
        Pending,

        [EnumMember]
        InProgress,

        [EnumMember]
        Stoped,

        [EnumMember]
        Completed,

        [EnumMember]
        Paused,

        [EnumMember]
        Aborted,
    }
}
