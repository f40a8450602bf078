/*
 * Writes a main configuration and an include file to a temporary folder. It loads the main file
 * through a configuration that knows the include folder, then checks that the declared sections,
 * their typed elements and the included enumeration match the XML. The second test loads the same
 * file with no include folder and expects the include lookup to throw. Each test instance creates
 * its own folder in the constructor and deletes it in Dispose.
 */
using System;
using System.IO;
using System.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using Xunit;

namespace SOLRELIO.Tests
{
    public class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// variableSection is declared twice, the second time with a type that cannot load, and
        /// brokenSection only with such a type. The include element pulls Enumerations.xml into the
        /// same configuration.
        /// </summary>
        private const string Main = @"<configuration>
  <configSections>
    <section name='variableSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
    <section name='enumerationSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
    <section name='readCommandSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
    <section name='variableSection' type='No.Such.Section, Nowhere'/>
    <section name='brokenSection' type='No.Such.Section, Nowhere'/>
  </configSections>
  <variableSection class='SOLRELIO.Common.VariableDefinition, SOLRELIO'>
    <variable name='Density' dataType='Float' formatString='{0:F2}' unit='DensityUnit' isCacheable='true'>
      <unit name='HARTUnit' value='DensityUnitCode'/>
    </variable>
  </variableSection>
  <include file='Enumerations.xml'/>
  <readCommandSection>
    <command class='SOLRELIO.Configuration.ElementTypeDefinition, SOLRELIO' name='Read' type='SOLRELIO.Tests.ConfigurationTests, SOLRELIO.Tests'/>
  </readCommandSection>
</configuration>";

        /// <summary>
        /// The enumeration section lives in its own file and is reached only through the include;
        /// the second item carries an includeIf condition.
        /// </summary>
        private const string Included = @"<configuration>
  <enumerationSection class='SOLRELIO.Common.EnumerationDefinition, SOLRELIO'>
    <enumeration name='DensityUnits' rememberableItem='TeachMode'>
      <item class='SOLRELIO.Common.EnumItemDefinition, SOLRELIO' name='gcc' value='91' label='g/cm3'/>
      <item class='SOLRELIO.Common.EnumItemDefinition, SOLRELIO' name='kgm3' value='92' label='kg/m3' includeIf='Metric'/>
    </enumeration>
  </enumerationSection>
</configuration>";

        /// <summary>
        /// Only adds a directory to the protected include search list, which Load then searches.
        /// </summary>
        private class DeviceConfiguration : FDADeviceConfiguration
        {
            public DeviceConfiguration(string includeDirectory)
            {
                _IncludeDirectoryCollection.Add(includeDirectory);
            }
        }

        private readonly string _Directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ConfigurationTests()
        {
            // Enumerations.xml goes under Devices, not beside Main.xml, so only the include
            // directory can find it.
            Directory.CreateDirectory(Path.Combine(_Directory, "Devices"));
            File.WriteAllText(Path.Combine(_Directory, "Main.xml"), Main);
            File.WriteAllText(Path.Combine(_Directory, "Devices", "Enumerations.xml"), Included);
        }

        public void Dispose()
        {
            Directory.Delete(_Directory, true);
        }

        [Fact]
        public void LoadBuildsDeclaredSectionsWithTypedElements()
        {
            DeviceConfiguration configuration = new DeviceConfiguration(Path.Combine(_Directory, "Devices"));
            Assert.True(configuration.Load(Path.Combine(_Directory, "Main.xml")));

            // The first declaration of a name wins; a type that does not load is skipped.
            Assert.IsType<ElementSection>(configuration.GetSection("variableSection"));
            // The configSections element itself is kept as a plain ConfigurationSection.
            Assert.IsType<ConfigurationSection>(configuration.GetSection("configSections"));
            Assert.False(configuration.HasSection("brokenSection"));

            VariableDefinition density = Assert.IsType<VariableDefinition>(configuration.GetElement("Density"));
            Assert.Equal("Float", density.DataType);
            Assert.Equal("{0:F2}", density.FormatString);
            Assert.Equal("DensityUnit", density.Unit);
            Assert.True(density.IsCacheable);
            // The unit child is found by its name attribute, and its value attribute becomes
            // Value.
            Assert.Equal("DensityUnitCode", ((ElementDefinition)density.GetElement("HARTUnit")).Value);

            // From the include file, found in the include directory.
            EnumerationDefinition units = configuration.GetEnumeration("DensityUnits");
            Assert.Equal("TeachMode", units.RememberableItem);
            Assert.Equal(2, units.Children.Count);
            // Items match on their numeric value, so 93 matches no item and yields null.
            EnumItemDefinition kgm3 = units.GetItemMatchingValue(92);
            Assert.Equal("kg/m3", kgm3.Label);
            Assert.Equal("Metric", kgm3.IncludeIf);
            Assert.Null(units.GetItemMatchingValue(93));

            // Single asserts exactly one command; its type attribute resolves to a Type, here this
            // test class as any loadable type.
            ElementTypeDefinition read = (ElementTypeDefinition)configuration.GetSection("readCommandSection").Children.Single();
            Assert.Equal(typeof(ConfigurationTests), read.TargetType);
        }

        [Fact]
        public void MissingIncludeThrows()
        {
            // Qualified because Configuration names both the namespace and the class. This
            // instance has no include directory, so Enumerations.xml is not found.
            Configuration.Configuration configuration = new Configuration.Configuration();
            Assert.Throws<FileNotFoundException>(() => configuration.Load(Path.Combine(_Directory, "Main.xml")));
        }
    }
}
