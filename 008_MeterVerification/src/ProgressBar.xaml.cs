using System;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.UI;
using SOLRELIO.Common;
using System.Linq;

namespace MeterVerification
{
    /// <summary>
    /// This creates the progress bar control.
    /// </summary>
    public partial class ProgressBar : DataControl
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ProgressBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Update the control when culture changes.
        /// </summary>
        /// <param name="culture"></param>
        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
        }

        /// <summary>
        /// Create and return the control definition.
        /// </summary>
        /// <returns>The XML configuration child element containing all the attributes
        /// needed to construct this control.</returns>
        public override ControlDefinition CreateControlDefinition()
        {
            ControlDefinition controlDefinition = new ControlDefinition();
            controlDefinition.Name = this.ControlName;
            controlDefinition.Label = this.ControlLabel;
            controlDefinition.Enabled = this.Enabled;
            controlDefinition.Visible = this.Visible;
            controlDefinition.IncludeIf = this.IncludeIf;

            return controlDefinition;
        }

        /// <summary>
        /// Set the current visual state of the control (disabled, visible, etc.)
        /// </summary>
        protected override void ApplyControlState()
        {
        }

        /// <summary>
        /// Initialize the control.
        /// </summary>
        public override void Initialize()
        {
            // Binds the data item before the base initialization runs.
            this.SetDataItem(this.Definition.DataItem);

            this.UpdateText();

            base.Initialize();

            this.InitializeConverter();

            ProgressBarDefinition progDefinition = this.Definition as ProgressBarDefinition;
            // Without a ProgressBarDefinition, the range and width keep their XAML defaults.
            if (progDefinition == null)
                return;

            Progress.Minimum = progDefinition.Minimum;
            Progress.Maximum = progDefinition.Maximum;
            Progress.Width = progDefinition.Width;

            this.DataContext = this;
        }

        /// <summary>
        /// Unhook the control from the data item.
        /// </summary>
        public override void Close()
        {
            base.Close();
        }

      

        public void SetValue(int value)
        {
            // The value is used as given, and WPF limits it to the Minimum to Maximum range.
            this.Progress.Value = (double)value;
        }
    }
}
