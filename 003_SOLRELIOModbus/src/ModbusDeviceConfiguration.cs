/*
 * Holds the Modbus device configuration and answers lookups into its variable and task sections.
 * Definitions come from the base Configuration through Load, and Initialize then prepares every
 * composite definition in the variable section. Lookups by name throw when nothing is found, while
 * lookups by address and task lookups return null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SOLRELIO.Configuration;
using SOLRELIO.Common;
using SOLRELIO.Util;

namespace SOLRELIO.Modbus
{
    public class ModbusDeviceConfiguration : Configuration.Configuration, IModbusDeviceConfiguration
    {
        public string ConfigurationPath { get; set; }
        /// <summary>
        /// Coil and input-bit addresses form one address family, and holding and input registers
        /// form another; address lookups match only within a family.
        /// </summary>
        private List<LocationType> CoilTypes = new List<LocationType>(new[] { LocationType.Coil, LocationType.InputBit });
        private List<LocationType> RegisterTypes = new List<LocationType>(new[] { LocationType.HoldingRegister, LocationType.InputRegister });
        static readonly string _DataItemSection = "variableSection";

        public ModbusDeviceConfiguration() { }
        public ModbusDeviceConfiguration(string configurationPath)
        {
            ConfigurationPath = configurationPath;
        }

        #region IConfiguration members
        /// <summary>
        /// Gives each composite item its bit item list, which its write command uses before any read.
        /// </summary>
        public override void Initialize()
        {
            Section section = GetSection(_DataItemSection);
            if (section == null) return;
            foreach (CompositeIntegerCommandDefinition composite in section.GetChildren().OfType<CompositeIntegerCommandDefinition>())
            {
                composite.UpdateCompositeItemDefinitions();
            }
        }

        public override bool Load(string configurationPath)
        {
            // The path is stored before loading, so it is kept even when the load fails.
            ConfigurationPath = configurationPath;
            return base.Load(ConfigurationPath);
        }
        #endregion IConfiguration members

        #region IModbusConfiguration
        /// <summary>
        /// Never returns null. A missing section, a failing lookup (which is logged) or an element
        /// that is not a ModbusCommandDefinition all end in ConfigurationException 5108.
        /// </summary>
        public ModbusCommandDefinition GetDataItemDefinition(string name)
        {
            Section section = GetSection(_DataItemSection);
            ModbusCommandDefinition result = null;
            try
            {
                if (section != null) result = section.GetElement(name) as ModbusCommandDefinition;
            }
            catch (Exception ex) { Log.Error("Failed to get DataItemSection Element", ex); }
            if (result == null) throw new ConfigurationException(5108, "Item defenition not found for " + name);
            return result;
        }
       
        public ModbusCommandDefinition GetDataItemDefinition(int address, string locationType)
        {
            // Enum.Parse is case-sensitive here and throws ArgumentException for a name that is
            // not a LocationType member.
            return GetDataItemDefinition(address, (LocationType)Enum.Parse(typeof(LocationType), locationType));
        }
        /// <summary>
        /// Returns the first child whose address matches within the requested family, e.g. address
        /// 10 asked for as InputRegister can return a HoldingRegister at 10. A scan failure, such
        /// as a missing section, is logged and gives null.
        /// </summary>
        public ModbusCommandDefinition GetDataItemDefinition(int address, LocationType locationType)
        {
            Section section = GetSection(_DataItemSection);            
            try
            {                
                foreach (ModbusCommandDefinition p in section.Children)
                {
                    if (p.Address == address)
                    {
                        if ((CoilTypes.Contains(p.LocationType) && CoilTypes.Contains(locationType)) || 
                            (RegisterTypes.Contains(p.LocationType) && RegisterTypes.Contains(locationType)))
                            return p;
                    }
                }
            }
            catch (Exception ex) { Log.Error("Failed to get dataItem", ex); }            
            return null;
        }        

        public TaskDefinition GetTaskDefinition(string taskName)
        {
            Section section = GetSection("taskSection");
            // Also returns null when the element found is not a TaskDefinition.
            if (section == null) { Log.Error("Could not find taskSection in configuration"); return null; }
            return section.GetElement(taskName) as TaskDefinition;
        }
        #endregion IModbusConfiguration
    }
}
