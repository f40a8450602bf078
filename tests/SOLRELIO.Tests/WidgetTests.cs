/*
 * Writes an XML configuration for one method widget to a temporary file, loads its definition and
 * drives the widget controller with it: reading paths and pages, caching operations per name,
 * creating mediators and initializing them by page, and merging device reads with values the user
 * changed before writing the hot items back. The controller builds the nested StartOperation and
 * PageMediator from the type names in the XML, and they count what it calls on them. DeviceProxy
 * answers the controller's IDevice calls and also acts as its subscription, so a test can push a
 * read and capture a write. Each test gets its own file from the constructor, and Dispose deletes
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using SOLRELIO.Client;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using Xunit;

namespace SOLRELIO.Tests
{
    public class WidgetTests : IDisposable
    {
        /// <summary>
        /// Type names use the nested form WidgetTests+StartOperation with the test assembly name so
        /// the configuration can load the classes below, and the page name StartPage must match
        /// across methodPaths, view and the mediator's page attribute.
        /// </summary>
        private const string Widgets = @"<configuration>
  <configSections>
    <section name='widgetSection' type='SOLRELIO.Configuration.ElementSection, SOLRELIO'/>
  </configSections>
  <widgetSection>
    <widget class='SOLRELIO.Common.MethodWidgetDefinition, SOLRELIO' name='Wizard' type='Some.MethodWidget' defaultMethodPath='Default'>
      <operations name='operations'>
        <operation name='Start' type='SOLRELIO.Tests.WidgetTests+StartOperation, SOLRELIO.Tests'/>
      </operations>
      <mediators name='mediators'>
        <mediator class='SOLRELIO.Common.MediatorDefinition, SOLRELIO' name='StartMediator' page='StartPage' type='SOLRELIO.Tests.WidgetTests+PageMediator, SOLRELIO.Tests'/>
      </mediators>
      <methodPaths name='methodPaths' class='SOLRELIO.Common.MethodPathCollectionDefinition, SOLRELIO'>
        <path class='SOLRELIO.Common.MethodPathDefinition, SOLRELIO' name='Default'>
          <page class='SOLRELIO.Common.MethodPageNameDefinition, SOLRELIO' name='StartPage'/>
        </path>
      </methodPaths>
      <view name='view'>
        <page class='SOLRELIO.Common.MethodPageDefinition, SOLRELIO' name='StartPage' label='StartTitle' isLast='true'/>
      </view>
    </widget>
  </widgetSection>
</configuration>";

        public class StartOperation : OperationBase, IOperation
        {
            /// <summary>
            /// Static, so the count runs across all tests in the process; the operation test
            /// snapshots it first instead of expecting zero.
            /// </summary>
            public static int Created;

            public StartOperation(IWidgetController controller) : base(controller)
            {
                Created++;
                // Kept so a test can check that the controller passed itself in.
                Controller = controller;
            }

            public IWidgetController Controller { get; private set; }

            public bool Started { get; private set; }

            public bool Execute()
            {
                Started = true;
                return true;
            }
        }

        public class PageMediator : WidgetMediatorBase
        {
            public PageMediator(string name, IWidgetController controller, WidgetDefinition widgetDefinition)
                : base(name, controller, widgetDefinition)
            {
            }

            public int Initialized { get; private set; }

            /// <summary>
            /// Records, in order, the item name of each UserValueChanged call.
            /// </summary>
            public List<string> UserValues = new List<string>();

            public int Reads { get; private set; }

            /// <summary>
            /// Counts each subscription event passed on by the controller, so one pushed read
            /// should raise this to one.
            /// </summary>
            public override void AfterSubscribe(object sender, SubscriptionEvent eventArgs)
            {
                Reads++;
            }

            public override void UserValueChanged(object sender, DataItemEventArgs eventArgs)
            {
                UserValues.Add(eventArgs.Item.Name);
            }

            public override void Initialize()
            {
                Initialized++;
            }
        }

        /// <summary>
        /// The device as the controller sees it: the variables it knows, one subscription that
        /// reads when told to, and writes that succeed.
        /// </summary>
        private class DeviceProxy : RealProxy, IDeviceDataSubscription
        {
            public readonly ItemCollection Subscribed = new ItemCollection();
            public ItemValueCollection Written;
            private readonly string[] _Variables;

            /// <summary>
            /// RealProxy is given typeof(IDevice), so GetTransparentProxy yields an object that
            /// casts to IDevice and sends every call to Invoke.
            /// </summary>
            public DeviceProxy(params string[] variables) : base(typeof(IDevice))
            {
                _Variables = variables;
            }

            public IDevice Device
            {
                get { return (IDevice)GetTransparentProxy(); }
            }

            /// <summary>
            /// Dispatches on the method name alone, so overloads share a case, and any method not
            /// listed gets a null return value.
            /// </summary>
            public override IMessage Invoke(IMessage message)
            {
                IMethodCallMessage call = (IMethodCallMessage)message;
                object result = null;
                switch (call.MethodName)
                {
                    case "GetVariableDefinition":
                        // An unknown name yields null, so only the names passed to the constructor
                        // count as the device's variables.
                        result = _Variables.Contains((string)call.Args[0]) ? new VariableDefinition { Name = (string)call.Args[0] } : null;
                        break;
                    case "CreateBindableDataItem":
                        result = new DataItem(new VariableDefinition { Name = (string)call.Args[0] }, Device, null);
                        break;
                    // Returns the proxy itself as the subscription, which is how AddItem and Read
                    // below connect to the controller.
                    case "GetOrCreateSubscription":
                        result = this;
                        break;
                    // Keeps the item collection (second argument), builds a Good result per item
                    // and invokes the callback (third argument) synchronously, so the completion
                    // has run before WriteAsync returns.
                    case "WriteAsync":
                        Written = (ItemValueCollection)call.Args[1];
                        WriteResponse response = new WriteResponse();
                        foreach (ItemValue value in Written)
                        {
                            response.ResultCollection.Add(new ItemResult(value, StatusCode.Good));
                        }
                        ((Action<WriteResponse>)call.Args[2])(response);
                        break;
                }
                // Carries the result back to the caller of the transparent proxy, with no out
                // arguments.
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            public bool ContainsItem(string name) { return Subscribed.Any(item => item.Name == name); }

            public void AddItem(Item item) { Subscribed.Add(item); }

            /// <summary>
            /// Removal and Subscribe do nothing, because the tests only look at what was added.
            /// </summary>
            public void RemoveItem(string name) { }

            public void Subscribe() { }

            public event DeviceSubscriptionEventHandler DeviceSubscriptionEvent;

            /// <summary>
            /// Wraps all results in one ReadResponse and raises DeviceSubscriptionEvent
            /// synchronously; the event must already have a handler, so call this only after the
            /// controller has subscribed.
            /// </summary>
            public void Read(params ItemValueResult[] results)
            {
                ReadResponse response = new ReadResponse();
                response.ResultCollection.AddRange(results);
                DeviceSubscriptionEvent(this, new SubscriptionEvent(response));
            }
        }

        /// <summary>
        /// A GUID file name under the temp folder gives each test instance its own configuration
        /// file.
        /// </summary>
        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
        private readonly MethodWidgetDefinition _Definition;

        public WidgetTests()
        {
            File.WriteAllText(_Path, Widgets);
            SOLRELIO.Configuration.Configuration configuration = new SOLRELIO.Configuration.Configuration();
            configuration.Load(_Path);
            // The section and element names are those in the XML above, and the cast requires the
            // class attribute to have produced a MethodWidgetDefinition.
            _Definition = (MethodWidgetDefinition)configuration.GetSection("widgetSection").GetElement("Wizard");
        }

        public void Dispose()
        {
            File.Delete(_Path);
        }

        [Fact]
        public void WidgetDefinitionReadsItsPathsAndPages()
        {
            // The path name comes from the widget's defaultMethodPath attribute and is looked up
            // in the methodPaths collection.
            MethodPathDefinition path = ((MethodPathCollectionDefinition)_Definition.GetElement("methodPaths")).GetElement(_Definition.DefaultMethodPath) as MethodPathDefinition;
            MethodPageDefinition page = _Definition.View.GetElement("StartPage") as MethodPageDefinition;

            Assert.Equal("StartPage", Assert.Single(path.Children).Name);
            Assert.True(page.IsLast);
            Assert.Equal("StartTitle", page.Label);
        }

        [Fact]
        public void OneOperationInstancePerNameIsCreatedWithTheController()
        {
            // No device is passed, because this test only uses operation lookup.
            WidgetController controller = new MethodWidgetController(null) { Definition = _Definition };
            int created = StartOperation.Created;

            // GetOperation only finds existing operations, while GetOrCreateOperation builds one
            // from the operations section on first use and returns that same instance after that.
            Assert.Null(controller.GetOperation("Start"));
            StartOperation first = controller.GetOrCreateOperation("Start") as StartOperation;
            first.Execute();
            StartOperation again = controller.GetOrCreateOperation("Start") as StartOperation;

            Assert.Same(first, again);
            Assert.Same(first, controller.GetOperation("Start"));
            Assert.True(again.Started);
            Assert.Same(controller, first.Controller);
            // One construction across both GetOrCreateOperation calls shows the instance was
            // cached, not just built twice and compared.
            Assert.Equal(created + 1, StartOperation.Created);
            // A second controller over the same definition gets its own instance, so the cache
            // belongs to the controller.
            Assert.NotSame(first, new WidgetController(null) { Definition = _Definition }.GetOrCreateOperation("Start"));
        }

        [Fact]
        public void MediatorsAreCreatedByNameAndInitializedWithTheirPage()
        {
            WidgetController controller = new WidgetController(null) { Definition = _Definition };
            // Initialize creates the mediators named in the definition, but the test expects it
            // not to call their Initialize, which happens only through InitializeMediators with
            // their page.
            controller.Initialize();
            PageMediator mediator = (PageMediator)controller.MediatorCollection["StartMediator"];

            Assert.Equal(0, mediator.Initialized);
            // A page with no mediator leaves the count at zero, and StartPage matches the
            // mediator's page attribute, so it is initialized once.
            controller.InitializeMediators("OtherPage");
            Assert.Equal(0, mediator.Initialized);
            controller.InitializeMediators("StartPage");
            Assert.Equal(1, mediator.Initialized);
        }

        [Fact]
        public void PageButtonStatesGiveTheStatesTheWizardHandles()
        {
            // What the pages send, beside what the wizard's switch handles.
            Assert.Equal(MethodPageButtonState.NextDisabled, MethodPageButtonState.None);
            Assert.Equal(MethodPageButtonState.NextDisabled, MethodPageButtonState.Cancel);
            Assert.Equal(MethodPageButtonState.NextDisabled_BackEnabled, MethodPageButtonState.Back | MethodPageButtonState.Cancel);
            Assert.Equal(MethodPageButtonState.NextDisabled_BackEnabled, MethodPageButtonState.Previous);
            Assert.Equal(MethodPageButtonState.NextEnabled, MethodPageButtonState.NextOnly);
            // Enabled | Visible equals BackAndNextEnabled, so these states are flag values that
            // combine bitwise.
            Assert.Equal(MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.Enabled | MethodPageButtonState.Visible);
            Assert.Equal(MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.Both);
            // Putting the six handled states in a set and counting six shows no two share a value,
            // so each alias above maps to exactly one of them.
            Assert.Equal(6, new HashSet<MethodPageButtonState>
            {
                MethodPageButtonState.NextDisabled, MethodPageButtonState.NextEnabled, MethodPageButtonState.NextDisabled_BackEnabled,
                MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.FinishEnabled, MethodPageButtonState.NextDisabled_FinishEnabled
            }.Count);
        }

        [Fact]
        public void ReadsKeepWhatTheUserChangedAndApplyWritesItAndClearsIt()
        {
            // Only TestName and Density are variables of the device, and only they end up
            // subscribed; ZeroOffset still gets a value from the read, and Note gets one from
            // SetValue.
            DeviceProxy device = new DeviceProxy("TestName", "Density");
            WidgetController controller = new MethodWidgetController(device.Device) { Definition = _Definition };
            controller.Initialize();
            PageMediator mediator = (PageMediator)controller.MediatorCollection["StartMediator"];

            controller.GetOrCreateBindableDataItem("TestName");
            controller.GetOrCreateBindableDataItem("Density");
            // SetValue stores a value that no read replaces, while SetUserValue records TestName
            // as changed by the user, and the test expects that to raise UserValueChanged exactly
            // once.
            controller.SetValue("Note", "kept here");
            controller.SetUserValue("TestName", "Run 7");
            // A hot item is one that WriteHotItemsAsync will write.
            controller.GetItem("TestName").IsHot = true;
            // One read carries four results: TestName, which the user changed, a good Density,
            // ZeroOffset, which is not subscribed, and a second Density with Bad status. The
            // asserts show that the user value wins, the good Density stays 0.998 and the bad one
            // is dropped.
            device.Read(new ItemValueResult("TestName") { Value = "from device" }, new ItemValueResult("Density") { Value = 0.998 },
                new ItemValueResult("ZeroOffset") { Value = 0.01 }, new ItemValueResult("Density", StatusCode.Bad) { Value = 5.0 });

            Assert.Equal(new[] { "TestName", "Density" }, device.Subscribed.Select(item => item.Name));
            Assert.Equal(new[] { "TestName" }, mediator.UserValues);
            // All four results arrive in one event, so AfterSubscribe runs once.
            Assert.Equal(1, mediator.Reads);
            Assert.Equal("Run 7", controller.GetValue("TestName"));
            Assert.Equal(0.998, controller.GetValue("Density"));
            Assert.Equal(0.01, controller.GetValue("ZeroOffset"));
            Assert.Equal("kept here", controller.GetValue("Note"));
            Assert.Equal("TestName", Assert.Single(controller.HotItems).Name);

            // The proxy's WriteAsync calls back before it returns, so ClearHotItems has already
            // run when the asserts below check Written and IsHot.
            controller.AsyncIO.WriteHotItemsAsync(1, response => controller.ClearHotItems(response.ResultCollection));

            // Only the hot item is written, and it carries the user's value, not the one the
            // device sent.
            ItemValue written = Assert.Single(device.Written);
            Assert.Equal("TestName", written.Name);
            Assert.Equal("Run 7", written.Value);
            Assert.False(controller.GetItem("TestName").IsHot);
        }
    }
}
