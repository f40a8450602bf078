namespace SOLRELIO.Windows
{
    #region Using Directives

    using System.Media;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    #endregion

    #region DPIMessageWindow
    /// <summary>
    /// A message window whose look comes from its default style. It is closed by its button and
    /// dragged by its border.
    /// </summary>
    public class DPIMessageWindow : System.Windows.Window
    {
        static DPIMessageWindow()
        {
            // This makes WPF look up the default style keyed to this type, so a theme style must
            // exist for the window to show its template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DPIMessageWindow), new FrameworkPropertyMetadata(typeof(DPIMessageWindow)));
        }


        #region override methods
        /// <summary>
        /// Overrides Window's OnApplyTemplate.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Template parts are optional; a missing part just disables its behavior.
            Border border = GetTemplateChild("PART_Border") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += this.border_MouseLeftButtonDown;
            }

            Button okButton = GetTemplateChild("PART_button") as Button;
            if (okButton != null)
            {
                okButton.Click += this.button_Click;
                // IsCancel makes Escape trigger the button too.
                okButton.IsCancel = true;
            }
        }
        #endregion

        #region control events
        /// <summary>
        /// MessageBoxButton.OK button event handler
        /// </summary>
        /// <param name="sender">The button.</param>
        /// <param name="e">The <see cref="RoutedEventArgs" /> instance containing the event data.</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Handles the MouseLeftButtonDown event of the border control.
        /// </summary>
        /// <param name="sender">The border.</param>
        /// <param name="e">The <see cref="System.Windows.Input.MouseButtonEventArgs" /> instance containing the event data.</param>
        private void border_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is down, which this handler guarantees.
            this.DragMove();
        }
        #endregion

       
    }
    #endregion
}
