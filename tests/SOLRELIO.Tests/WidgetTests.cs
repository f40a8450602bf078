using System;
using System.Collections.Generic;
using System.IO;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.UI;
using Xunit;

namespace SOLRELIO.Tests
{
    public class WidgetTests : IDisposable
    {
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
            public static int Created;

            public StartOperation(IWidgetController controller) : base(controller)
            {
                Created++;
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

            public override void Initialize()
            {
                Initialized++;
            }
        }

        private readonly string _Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
        private readonly MethodWidgetDefinition _Definition;

        public WidgetTests()
        {
            File.WriteAllText(_Path, Widgets);
            SOLRELIO.Configuration.Configuration configuration = new SOLRELIO.Configuration.Configuration();
            configuration.Load(_Path);
            _Definition = (MethodWidgetDefinition)configuration.GetSection("widgetSection").GetElement("Wizard");
        }

        public void Dispose()
        {
            File.Delete(_Path);
        }

        [Fact]
        public void WidgetDefinitionReadsItsPathsAndPages()
        {
            MethodPathDefinition path = ((MethodPathCollectionDefinition)_Definition.GetElement("methodPaths")).GetElement(_Definition.DefaultMethodPath) as MethodPathDefinition;
            MethodPageDefinition page = _Definition.View.GetElement("StartPage") as MethodPageDefinition;

            Assert.Equal("StartPage", Assert.Single(path.Children).Name);
            Assert.True(page.IsLast);
            Assert.Equal("StartTitle", page.Label);
        }

        [Fact]
        public void OneOperationInstancePerNameIsCreatedWithTheController()
        {
            WidgetController controller = new MethodWidgetController(null) { Definition = _Definition };
            int created = StartOperation.Created;

            Assert.Null(controller.GetOperation("Start"));
            StartOperation first = controller.GetOrCreateOperation("Start") as StartOperation;
            first.Execute();
            StartOperation again = controller.GetOrCreateOperation("Start") as StartOperation;

            Assert.Same(first, again);
            Assert.Same(first, controller.GetOperation("Start"));
            Assert.True(again.Started);
            Assert.Same(controller, first.Controller);
            Assert.Equal(created + 1, StartOperation.Created);
            Assert.NotSame(first, new WidgetController(null) { Definition = _Definition }.GetOrCreateOperation("Start"));
        }

        [Fact]
        public void MediatorsAreCreatedByNameAndInitializedWithTheirPage()
        {
            WidgetController controller = new WidgetController(null) { Definition = _Definition };
            controller.Initialize();
            PageMediator mediator = (PageMediator)controller.MediatorCollection["StartMediator"];

            Assert.Equal(0, mediator.Initialized);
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
            Assert.Equal(MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.Enabled | MethodPageButtonState.Visible);
            Assert.Equal(MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.Both);
            Assert.Equal(6, new HashSet<MethodPageButtonState>
            {
                MethodPageButtonState.NextDisabled, MethodPageButtonState.NextEnabled, MethodPageButtonState.NextDisabled_BackEnabled,
                MethodPageButtonState.BackAndNextEnabled, MethodPageButtonState.FinishEnabled, MethodPageButtonState.NextDisabled_FinishEnabled
            }.Count);
        }
    }
}
