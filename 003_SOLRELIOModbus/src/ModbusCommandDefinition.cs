/*
 * Holds one configured Modbus data point: address, length, register location, command names,
 * limits and value converters, most of them filled from the named XML fields.
 */
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using SOLRELIO.Configuration;

namespace SOLRELIO.Modbus
{
	public class ModbusCommandDefinition : ElementDefinition
	{
		[ConfigXMLField("length")]
		public int Length { get; set; }

		[ConfigXMLField("address")]
		public int Address { get; set; }

		[ConfigXMLField("readCommand")]
		public string ReadCommand { get; set; }

		[ConfigXMLField("writeCommand")]
		public string WriteCommand { get; set; }

		[ConfigXMLField("deviceToHostConverter")]
		public string DeviceToHostConverter { get; set; }

		[ConfigXMLField("hostToDeviceConverter")]
		public string HostToDeviceConverter { get; set; }

        /// <summary>
        /// Write-only. Maps the location text to LocationType and sets Access: read-only for input
        /// registers and input bits, read-write for holding registers and coils. Any other text
        /// leaves both unchanged.
        /// </summary>
        [ConfigXMLField("location")]
		public string StringLocation
		{
			set
			{
				switch (value)
				{
					case "HoldingRegister":
						LocationType = LocationType.HoldingRegister;
						Access = "ReadWrite";
						break;
					case "InputRegister":
						LocationType = LocationType.InputRegister;
						Access = "Read";
						break;
					case "InputBit":
						LocationType = LocationType.InputBit;
						Access = "Read";
						break;
					case "Coil":
						LocationType = LocationType.Coil;
						Access = "ReadWrite";
						break;
				}
			}
		}

		[ConfigXMLField("dataType")]
		public override string DataType
		{
			// Fills either converter from the data type only while it is still null. A converter
			// assigned before dataType is kept, and one assigned after replaces the copied value.
			set
			{
				base.DataType = value;
				if (DeviceToHostConverter == null) DeviceToHostConverter = value;
				if (HostToDeviceConverter == null) HostToDeviceConverter = value;
			}
			get
			{
				return base.DataType;
			}
		}

		[ConfigXMLField("minimum")]
		public int Minimum { get; set; }

		[ConfigXMLField("maximum")]
		public int Maximum { get; set; }

        [ConfigXMLField("scalingFactor")]
        public string ScalingFactor { get; set; }

		//store the corresponding item location type from the config xml
		public LocationType LocationType { get; set; }

		[ConfigXMLField("parameterType")]
		public string ParameterType { get; set; }

	    /// <summary>
	    /// Composite subclasses overwrite these command names in their own constructors. The
	    /// scaling factor is kept as the string 100.
	    /// </summary>
	    public ModbusCommandDefinition()
		{
			ReadCommand = "ReadCommand";
			WriteCommand = "WriteCommand";
            ScalingFactor="100"; //by default scaling factor is 100

		}

	}
}
