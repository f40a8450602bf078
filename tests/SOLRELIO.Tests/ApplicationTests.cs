/*
 * Builds a temporary application folder holding a language file and a device registry, then checks
 * what an application built on that folder exposes through its container. The container should
 * resolve the application itself, its package, localized strings and the parsed registry. The
 * second test checks that the channel factory shares channels by connection type and port. The
 * constructor writes every file before a test runs, and Dispose removes the folder afterwards.
 */
using System;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Localization;
using SOLRELIO.Network;
using SOLRELIO.UI;
using Xunit;

namespace SOLRELIO.Tests
{
    public class ApplicationTests : IDisposable
    {
        /// <summary>
        /// Written as DeviceRegistry.xml. configSections maps each section name to a handler type,
        /// and each section's class attribute names the type its elements become. The
        /// 'test.linkless' channel names the nested test type with the runtime's '+' nested-type
        /// syntax.
        /// </summary>
        private const string Registry = @"<configuration>
  <configSections>
    <section name='deviceSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
    <section name='channelSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
  </configSections>
  <deviceSection class='SOLRELIO.Common.DeviceDefinition, SOLRELIO'>
    <device name='Transmitter' vendorCode='38' deviceTypeCode='41' revision='6' deviceType='HART'>
      <client class='SOLRELIO.Common.ClientDeviceDefinition, SOLRELIO' name='Client' type='Client.Device' deviceConfigurationPath='Devices\DD.xml'/>
      <dataSources name='DataSources'>
        <dataSource class='SOLRELIO.Common.DataSourceDefinition, SOLRELIO' name='dpi.SnapOn.Hart' type='Hart.Source' configurationPath='Hart.xml' retryDelay='50'/>
      </dataSources>
    </device>
  </deviceSection>
  <channelSection class='SOLRELIO.Common.ChannelDefinition, SOLRELIO'>
    <channel name='dpi.SnapOn.Hart' type='Hart.Provider'/>
    <channel name='test.linkless' type='SOLRELIO.Tests.ApplicationTests+LinklessChannel, SOLRELIO.Tests'/>
  </channelSection>
</configuration>";

        /// <summary>
        /// Minimal concrete application whose BuildDevice returns false and does nothing else.
        /// </summary>
        private class Application : SOLRELIOApplication
        {
            public Application(string path, int languageID) : base(path, languageID)
            {
            }

            public override bool BuildDevice()
            {
                return false;
            }
        }

        /// <summary>
        /// The type behind the registry's 'test.linkless' entry. It adds nothing to ChannelBase, so
        /// the factory test sees the base worker's behavior.
        /// </summary>
        public class LinklessChannel : ChannelBase
        {
        }

        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own uniquely named folder.
        /// </summary>
        private readonly string _Directory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public ApplicationTests()
        {
            // The folder is named by language ID 1031, the ID the first test passes in.
            string languages = Path.Combine(_Directory, "AppData", "Languages", "1031");
            Directory.CreateDirectory(languages);
            // The second entry has spaces around '=', and the test expects "Durchgefallen" with
            // those spaces trimmed.
            File.WriteAllText(Path.Combine(languages, "Application.lang"), "Pass=Bestanden\nFail = Durchgefallen\n");
            File.WriteAllText(Path.Combine(_Directory, "DeviceRegistry.xml"), Registry);
        }

        public void Dispose()
        {
            Directory.Delete(_Directory, true);
        }

        [Fact]
        public void ApplicationRootSharesPackageResourcesAndRegistryThroughItsContainer()
        {
            using (Application application = new Application(_Directory, 1031))
            {
                IDPIContainer container = application.Container;
                Assert.Same(application, container.Resolve<IDPIApplication>());
                Assert.Same(application.Package, container.Resolve<IDPIPackage>());
                // A leading backslash is expected to resolve against the application root.
                Assert.Equal(Path.Combine(_Directory, "Hart.xml"), application.Package.GetFileAbsoultePath("\\Hart.xml"));

                IResourceProvider resources = container.Resolve<IResourceProvider>();
                Assert.Equal("Bestanden", resources.GetString("Pass"));
                Assert.Equal("Durchgefallen", resources.GetString("Fail"));
                // A key missing from the language file is expected back unchanged.
                Assert.Equal("notentered", resources.GetString("notentered"));

                DeviceRegistryConfiguration registry = container.Resolve<DeviceRegistry>().Configuration;
                DeviceDefinition device = registry.GetDeviceDefinition("38", "41", "6", "HART");
                Assert.Equal("Transmitter", device.Name);
                // An identity holding only vendor and device type codes must yield the very same
                // definition instance as the four-string lookup.
                Assert.Same(device, registry.GetDeviceDefinition(new DeviceIdentity { VendorCode = 38, DeviceTypeCode = 41 }));
                Assert.Equal("Devices\\DD.xml", device.ClientDeviceDefinition.DeviceConfigurationPath);
                Assert.Equal(50, device.GetDataSource("dpi.SnapOn.Hart").RetryDelay);
                // An unlisted data source name yields null rather than throwing.
                Assert.Null(device.GetDataSource("dpi.SnapOn.Fieldbus"));
                Assert.Equal("Hart.Provider", registry.GetChannelDefinition("dpi.SnapOn.Hart").Type);
            }
        }
    
        [Fact]
        public void ChannelFactorySharesOneChannelPerConnectionTypeAndPort()
        {
            // Language ID 1033 has no folder; this test uses only the registry.
            using (Application application = new Application(_Directory, 1033))
            {
                NamedProperties com1 = new NamedProperties { { "CONNECTION_TYPE", "test.linkless" }, { "PORT", "COM1" } };
                NamedProperties com2 = new NamedProperties { { "CONNECTION_TYPE", "test.linkless" }, { "PORT", "COM2" } };
                DiagnosticInfo info;
                IChannel channel = ChannelFactory.GetChannel(new OperationContext(), com1, application, out info);
                Assert.IsType<LinklessChannel>(channel);
                Assert.Same(com1, channel.ConnectionProperties);
                // A copy with equal values returns the same channel, so sharing is by connection
                // type and port values, not by the properties object; COM2 gets its own channel.
                Assert.Same(channel, ChannelFactory.GetChannel(new OperationContext(), new NamedProperties(com1), application, out info));
                Assert.NotSame(channel, ChannelFactory.GetChannel(new OperationContext(), com2, application, out info));

                // The base worker has no link: it answers Bad.
                IChannelResponse response = channel.ExecuteQuerySync(new ChannelQuery { Data = new byte[] { 0x82 } });
                Assert.True(StatusCode.IsError(response.StatusCode));

                NamedProperties unknown = new NamedProperties { { "CONNECTION_TYPE", "test.none" } };
                // A connection type absent from the registry gives null, and the error status
                // arrives through the out diagnostic.
                Assert.Null(ChannelFactory.GetChannel(new OperationContext(), unknown, application, out info));
                Assert.True(StatusCode.IsError(info.StatusCode));
            }
        }
    }
}
