using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// A bit field of a composite item: the register item it is in, its index, size and length,
    /// and the data taken for it.
    /// </summary>
    public class BitItemDefinition : ElementDefinition
    {
        [ConfigXMLField("register")]
        public string Register { get; set; }

        [ConfigXMLField("index")]
        public int Index { get; set; }

        [ConfigXMLField("size")]
        public int Size { get; set; }

        [ConfigXMLField("length")]
        public int Length { get; set; }

        public object Data { get; set; }
    }
}
