// Stand-in for the Prism v2 module catalog (Microsoft.Practices.Composite.Modularity, not served): only what
// the SOLRELIO bootstrappers use. ConfigurationModuleCatalog lists the modules of the application
// configuration's "modules" section (declared with ModulesConfigurationSection):
//   <module moduleName=".." moduleType="Namespace.Type, Assembly" assemblyFile=".."/>
// An application whose configuration has no such section has no modules.
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Microsoft.Practices.Composite.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public class ModuleInfo
    {
        public string ModuleName { get; set; }

        /// <summary>The assembly-qualified name of the module's type.</summary>
        public string ModuleType { get; set; }

        /// <summary>The assembly file the module's type is loaded from; empty for a loaded assembly.</summary>
        public string Ref { get; set; }
    }

    public interface IModuleCatalog
    {
        IEnumerable<ModuleInfo> Modules { get; }
    }

    public class ConfigurationModuleCatalog : IModuleCatalog
    {
        public IEnumerable<ModuleInfo> Modules
        {
            get
            {
                var section = ConfigurationManager.GetSection("modules") as ModulesConfigurationSection;
                if (section == null)
                    return Enumerable.Empty<ModuleInfo>();
                return section.Modules.Cast<ModuleConfigurationElement>()
                    .Select(m => new ModuleInfo { ModuleName = m.ModuleName, ModuleType = m.ModuleType, Ref = m.AssemblyFile })
                    .ToList();
            }
        }
    }

    public class ModulesConfigurationSection : ConfigurationSection
    {
        [ConfigurationProperty("", IsDefaultCollection = true)]
        public ModuleConfigurationElementCollection Modules
        {
            get { return (ModuleConfigurationElementCollection)base[""]; }
        }
    }

    [ConfigurationCollection(typeof(ModuleConfigurationElement), AddItemName = "module")]
    public class ModuleConfigurationElementCollection : ConfigurationElementCollection
    {
        protected override string ElementName
        {
            get { return "module"; }
        }

        public override ConfigurationElementCollectionType CollectionType
        {
            get { return ConfigurationElementCollectionType.BasicMap; }
        }

        protected override ConfigurationElement CreateNewElement()
        {
            return new ModuleConfigurationElement();
        }

        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((ModuleConfigurationElement)element).ModuleName;
        }
    }

    public class ModuleConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("moduleName", IsRequired = true, IsKey = true)]
        public string ModuleName
        {
            get { return (string)base["moduleName"]; }
        }

        [ConfigurationProperty("moduleType", IsRequired = true)]
        public string ModuleType
        {
            get { return (string)base["moduleType"]; }
        }

        [ConfigurationProperty("assemblyFile", IsRequired = false)]
        public string AssemblyFile
        {
            get { return (string)base["assemblyFile"]; }
        }
    }
}
