/*
 * A text-entry control that lays out a label, a TextBox and a unit label in a grid according to
 * the style chosen from its definition. Initialize reads the definition, picks the style and then
 * applies the layout, so ControlType is set before ApplyControlState runs. Key, text-input and
 * focus handlers on the inner TextBox mark the data item hot through OnDataChanged. On losing
 * focus, a hot item is checked against the device's validators, which set or clear its invalid
 * flag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Data;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Validators;
using SOLRELIO.UI;

namespace MeterVerification
{
    public partial class TextControl : DataControl
    {
        #region Private

        /// <summary>
        /// Only stores the last value given to MaxLength; the TextBox limit itself can be changed
        /// later by the style methods.
        /// </summary>
        private int _MaxLength;

        #endregion Private

        #region Delegates

        delegate void SetStatusVisibilityDelegate(Visibility visibility);
        delegate void SetUnitmarginDelegate(string Margin);
        #endregion

        #region Public Interface
        public override bool Enabled
        {
            get
            { return this.TextGrid.IsEnabled; }

            set
            {
                // A set from a non-UI thread is run synchronously on the dispatcher and then
                // returns, since WPF elements may only be changed on the thread that owns them.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((Action)(() => { this.TextGrid.IsEnabled = value; }));
                    return;
                }

                this.TextGrid.IsEnabled = value;
            }
        }

        public int MaxLength
        {
            get { return _MaxLength; }
            // SetWaveStyle and SetLineStyle also set the TextBox limit from the definition, so
            // whichever runs last decides it.
            set
            {
                _MaxLength = value;
                this.Text.MaxLength = value;
            }
        }
        /// <summary>
        /// True only when the most recent KeyDown on the TextBox was Left or Right Ctrl itself; any
        /// other key going down sets it back to false.
        /// </summary>
        public bool IsControlKeyDown { get; set; }
        #endregion Public Interface

        #region View Implementation

        public TextControl()
        {
            InitializeComponent();

            base.MouseEnter += DPILineText_MouseEnter;
        }

        /// <summary>
        /// Detaches the TextBox handlers and clears its Text binding before the base class
        /// disposes, so no handler or binding still acts on this control after disposal.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                base.MouseEnter -= DPILineText_MouseEnter;
                Text.KeyUp -= Text_KeyUp;
                Text.KeyDown -= Text_KeyDown;
                Text.PreviewTextInput -= Text_PreviewTextInput;
                Text.LostFocus -= Text_LostFocus;
                Text.PreviewMouseDown -= Text_PreviewMouseDown;
                Text.TextChanged -= Text_TextChanged;
                BindingOperations.ClearBinding(Text, TextBox.TextProperty);
            }

            base.Dispose(disposable);
        }

        public override void OnCultureChanged(string culture)
        {
            base.OnCultureChanged(culture);
            ApplyLabels();
        }

        #endregion View Implementation

        #region Event Handler Implementation

        private void DPILineText_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Definition == null)
                return;
            // Only entering the control itself counts, and only when the definition has a
            // description. That description is a resource key, looked up for both the tooltip and
            // the help text.
            if (sender == this && !string.IsNullOrEmpty(this.Definition.Description))
            {
                Text.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
                Controller.ShowControlHelp(Controller.ResourceProvider.GetString(Definition.Description));
            }
        }

        private void Text_KeyUp(object sender, KeyEventArgs e)
        {
            TextBox txtbx = sender as TextBox;
            if (!txtbx.IsReadOnly)
            {
                if (Key.Space == e.Key)
                {
                    OnDataChanged();
                }

                // This Ctrl+V test uses IsControlKeyDown, while the Ctrl+X test below reads the
                // live modifier state.
                if (Key.V == e.Key && IsControlKeyDown)
                {
                    OnDataChanged();
                }
                if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
                {
                    OnDataChanged();
                }
                if (e.Key == Key.Back || e.Key == Key.Delete)
                {
                    OnDataChanged();
                }
            }
        }

        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.LeftCtrl == e.Key || Key.RightCtrl == e.Key)
            {
                this.IsControlKeyDown = true;
            }
            else
            {
                this.IsControlKeyDown = false;
            }
            // These marks run before the read-only check below, so Ctrl+V, Ctrl+X, Backspace and
            // Delete mark the data changed even on a read-only or disabled box.
            if (Key.V == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                OnDataChanged();
            }
            if (Key.X == e.Key && Keyboard.Modifiers == ModifierKeys.Control)
            {
                OnDataChanged();
            }
            if (e.Key == Key.Back || e.Key == Key.Delete)
            {
                OnDataChanged();
            }
            TextBox txtbx = (TextBox)sender;
            if (txtbx != null)
            {
                // Marking the key handled stops the TextBox from processing it while it is
                // read-only or disabled.
                if (txtbx.IsReadOnly || !txtbx.IsEnabled)
                {
                    e.Handled = true;
                    return;
                }

                // Numeric keypad plus and minus are inserted by hand at the caret, and the key is
                // marked handled so the TextBox does not insert them again. For text 12 with the
                // caret at 1, pressing plus gives 1+2 with the caret at 2. Setting Text directly
                // is not limited by MaxLength, which in WPF restricts only user input.
                if (e.Key == Key.Add || e.Key == Key.Subtract)
                {
                    var number = (e.Key == Key.Add ? "+" : "-");
                    var passwordBox = sender as TextBox;
                    int position = passwordBox.CaretIndex;
                    passwordBox.Text = passwordBox.Text.Insert(position, number);
                    passwordBox.CaretIndex = (position + 1);
                    OnDataChanged();
                    e.Handled = true;
                }   
            }
        }

        private void Text_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var passwordBox = sender as TextBox;
            // Runs before the typed text reaches the box, so IsHot is set for every character
            // typed into an editable box.
            if (!passwordBox.IsReadOnly)
            {
                OnDataChanged();
            }
        }

        private void Text_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A ClickCount above 2 means a triple click or more, which selects the whole text.
            if (e.ClickCount > 2)
            {
                this.Text.SelectAll();
                this.Text.Focus();
            }
        }

        private void Text_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This string must equal the one LostFocus sets; while a hot item keeps that error,
            // every text change leaves it marked invalid.
            if (DataItem.IsHot && DataItem.ValidationError == "Character does not match input mask.")
            {
                this.DataItem.IsInvalidData = true;
            }
        }

        void Text_LostFocus(object sender, RoutedEventArgs e)
        {
            // The previous error is cleared first; an item that is not hot keeps its current
            // invalid flag and is not validated.
            DataItem.ValidationError = string.Empty;
            if (DataItem.IsHot)
            {
                var dataType = Definition.DataType;
                {
                    var validators = this.Device.FDADeviceConfiguration.GetValidators(this.Definition.Name);
                    // Validators are looked up by the definition's name, and finding none means no
                    // check and no status change.
                    if (validators != null && validators.Count > 0)
                    {
                        IValidator validator;
                        bool v;
                        foreach (ValidatorDefinition d in validators)
                        {
                            validator = this.Device.GetValidator(d.Type);
                            // A validator type the device cannot supply is skipped without
                            // affecting the result.
                            if (validator != null)
                            {
                                validator.Definition = d;
                                v = validator.isValid(Text.Text);
                                // The first failing validator stops the loop, but earlier passing
                                // ones have already set Success. With two validators where only
                                // the second fails, the item ends invalid after a Success status.
                                if (!v)
                                {
                                    this.DataItem.ValidationError = "Character does not match input mask.";
                                    this.DataItem.IsInvalidData = true;
                                    break;
                                }

                                this.DataItem.IsInvalidData = false;
                                SetStatus(IOStatus.Success);
                            }
                        }
                    }
                }
            }
        }

        public override SOLRELIO.Common.ControlDefinition CreateControlDefinition()
        {
            // ControlType must be one of the four styles below, since the definition is used right
            // after the switch.
            ControlDefinition controlDefinition = null;
            switch (ControlType)
            {
                case ControlStyle.Line:
                    controlDefinition = new SOLRELIO.Common.LineTextDefinition();
                    break;

                case ControlStyle.Wave:
                    controlDefinition = new SOLRELIO.Common.WaveTextDefinition();
                    break;

                case ControlStyle.Plain:
                    controlDefinition = new SOLRELIO.Common.TextDefinition();
                    break;

                case ControlStyle.Unit:
                    controlDefinition = new SOLRELIO.Common.ControlDefinition();
                    break;
            }
            controlDefinition.Name = this.ControlName;
            controlDefinition.Label = this.ControlLabel;
            controlDefinition.Enabled = this.Enabled;
            controlDefinition.Visible = this.Visible;
            controlDefinition.IncludeIf = this.IncludeIf;

            return controlDefinition;
        }

        #endregion Event Handler Implementation

        #region Control interface implementation
        /// <summary>
        /// Any style outside the four listed leaves the grid layout unchanged.
        /// </summary>
        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;

                case ControlStyle.Line:
                    SetLineStyle();
                    break;

                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;

                case ControlStyle.Unit:
                    SetTextUnitStyle();
                    break;

                default:
                    break;
            }
        }

        private void SetWaveStyle()
        {
            // Wave style puts the label on row 0 spanning three columns from column 1, the text on
            // row 2 and the unit on row 3.
            this.Label.Margin = new Thickness(4, 0, 0, 0);
            Grid.SetColumn(Label, 1);
            Grid.SetRow(Label, 0);
            Grid.SetColumnSpan(Label, 3);

            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 2);
            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 3);
            // A definition MaxLength of 0 falls back to 8, and a value such as 12 is used as is.
            this.Text.MaxLength = this.Definition.MaxLength == 0 ? 8 : this.Definition.MaxLength;
        }

        private void SetLineStyle()
        {
            // Line style places the label, text and unit side by side on row 0 in columns 0, 2 and
            // 3, with the label fixed at 150 wide.
            this.Label.Width = 150;
            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);

            Grid.SetColumn(Text, 2);
            Grid.SetRow(Text, 0);
            Grid.SetColumn(UnitLabel, 3);
            Grid.SetRow(UnitLabel, 0);
            this.Text.MaxLength = this.Definition.MaxLength == 0 ? 8 : this.Definition.MaxLength;
        }

        private void SetTextUnitStyle()
        {
            // Unit style hides the label and puts the text in column 0 and the unit in column 2.
            this.Label.Visibility = Visibility.Collapsed;
            Grid.SetColumn(Text, 0);
            Grid.SetRow(Text, 0);
            Grid.SetColumn(UnitLabel, 2);
            Grid.SetRow(UnitLabel, 0);
        }

        private void SetPlainStyle()
        {
            // Plain style hides the label and places only the text, leaving the unit label where
            // it is.
            this.Label.Visibility = Visibility.Collapsed;
            Grid.SetColumn(Text, 1);
            Grid.SetRow(Text, 0);
        }

        public override void Initialize()
        {
            base.Initialize();
            base.InitializeConverter();
            this.Enabled = Definition.Enabled;
            Text.IsEnabled = Definition.Enabled;
            this.Label.TextAlignment = TextAlignment.Right;
            this.Text.TextWrapping = TextWrapping.Wrap;
            // A missing or unknown alignment, null included, falls through to Left.
            switch (Definition.TextAlignment)
            {
                case "Left":
                    this.Text.TextAlignment = TextAlignment.Left;
                    break;

                case "Right":
                    this.Text.TextAlignment = TextAlignment.Right;
                    break;

                case "Center":
                    this.Text.TextAlignment = TextAlignment.Center;
                    break;

                default:
                    this.Text.TextAlignment = TextAlignment.Left;
                    break;
            }

            if (!Definition.ShowUnit)
            {
                this.UnitLabel.Visibility = Visibility.Collapsed;
            }

            // The type tests run in this order and the first match wins; a definition of none of
            // the three types gets the Unit style.
            if (Definition is WaveTextDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
            else if (Definition is LineTextDefinition)
            {
                ControlType = ControlStyle.Line;
            }
            else if (Definition is TextDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
            else
            {
                ControlType = ControlStyle.Unit;
            }

            // The background string goes through WPF's BrushConverter, so it accepts forms such as
            // a named colour or #RRGGBB, and a string it cannot parse throws.
            if (!string.IsNullOrEmpty(this.Definition.Background))
            {
                System.Windows.Media.Brush fromString = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom(this.Definition.Background);
                this.Text.Background = fromString;
            }

            // If define in the XML, then use otherwise, let it default
            if (this.Definition.Width != -1)
            {
                this.Text.Width = this.Definition.Width;
            }

            if (this.Definition.Height != -1)
            {
                this.Text.Height = this.Definition.Height;
            }

            // The margin is read as left, top, right, bottom, so 4,0,4,2 gives Thickness(4,0,4,2).
            // At least four comma-separated numbers are needed, and any after the fourth are
            // ignored.
            if (!String.IsNullOrWhiteSpace(Definition.Margin))
            {
                String[] margins = Definition.Margin.Split(new char[] { ',' });
                this.Margin = new Thickness(Convert.ToDouble(margins[0]), Convert.ToDouble(margins[1]), Convert.ToDouble(margins[2]), Convert.ToDouble(margins[3]));
            }

            // Layout is applied only after ControlType has been chosen above, since
            // ApplyControlState dispatches on it.
            this.ApplyControlState();
            this.DataContext = this;

            // Each control asks the device's control factory for its tab position.
            Text.TabIndex = Device.ControlFactory.GetTabOrder();
            Text.IsTabStop = true;
        }

        private void OnDataChanged()
        {
            //If the Data has been changed on the Device display, it should be set to IsHot for Online MV.
            //only when the control for which the configuratio data being built get the focus,
            //data will be written to the capabilities and the minFault, MajFault fields.
            //otherwise the data in the fields will not be changed when user does online meter verfyication.
            if (this.DataItem != null)
            {
                this.DataItem.IsHot = true;
            }
        }

        public override void Close()
        {
            base.Close();
        }
        #endregion
    }
}
