/*
 * Builds a modal message window in code and reports which button closed it. Show styles the window
 * from the theme dictionary, fills it with a wrapping text block and a right-aligned row of
 * buttons chosen by the buttons value, then blocks in ShowDialog. Each button made by AddButton
 * captures the local result through a lambda, so whichever button is clicked decides what Show
 * returns.
 */
namespace SOLRELIO.Windows
{
    #region Using Directives

    using System.Windows;
    using System.Windows.Controls;

    #endregion

    /// <summary>
    /// Shows a message in a DPIMessageWindow with the buttons asked for, captioned from
    /// DPIMessageBoxButton, and returns the button it was closed with.
    /// </summary>
    public static class DPIMessageBox
    {
        public static DPIMessageBoxResults Show(string messageText, string caption)
        {
            return Show(messageText, caption, DPIMessageBoxButtons.OK, MessageBoxImage.None);
        }

        public static DPIMessageBoxResults Show(string messageText, string caption, DPIMessageBoxButtons buttons, MessageBoxImage image)
        {
            // Close is what remains when the window is shut without a button, for example from its
            // title bar.
            DPIMessageBoxResults result = DPIMessageBoxResults.Close;
            DPIMessageWindow window = new DPIMessageWindow();
            // The window's look is in Themes/Generic.xaml. It is applied here rather than through an
            // assembly ThemeInfo attribute, which would make Mono (no WPF) fail on every reflection
            // over this assembly's attributes, e.g. when WCF serializes framework types.
            ResourceDictionary theme = new ResourceDictionary { Source = new System.Uri("/SOLRELIO;component/Themes/Generic.xaml", System.UriKind.Relative) };
            window.Style = (Style)theme[typeof(DPIMessageWindow)];
            window.Title = caption;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            StackPanel buttonPanel = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            switch (buttons)
            {
                case DPIMessageBoxButtons.YesNo:
                    // When a caption resource is null, the English text after ?? is used instead.
                    AddButton(buttonPanel, DPIMessageBoxButton.btn_Yes ?? "Yes", () => result = DPIMessageBoxResults.Yes, window);
                    AddButton(buttonPanel, DPIMessageBoxButton.btn_No ?? "No", () => result = DPIMessageBoxResults.No, window);
                    break;
                case DPIMessageBoxButtons.RetryCancel:
                    // Retry has no caption resource and always reads "Retry".
                    AddButton(buttonPanel, "Retry", () => result = DPIMessageBoxResults.Retry, window);
                    AddButton(buttonPanel, DPIMessageBoxButton.btn_Cancel ?? "Cancel", () => result = DPIMessageBoxResults.Cancel, window);
                    break;
                // Covers OK, its alias Ok and any value not named above, so there is always at
                // least one button.
                default:
                    AddButton(buttonPanel, DPIMessageBoxButton.btn_OK ?? "OK", () => result = DPIMessageBoxResults.Ok, window);
                    break;
            }

            StackPanel content = new StackPanel { Margin = new Thickness(10) };
            // MaxWidth 400 makes long messages wrap, and SizeToContent then grows the window's
            // height to fit them.
            content.Children.Add(new TextBlock { Text = messageText, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(0, 0, 0, 10) });
            content.Children.Add(buttonPanel);
            window.Content = content;
            // ShowDialog returns only once the window closes, so result already holds the clicked
            // button's value here.
            window.ShowDialog();
            return result;
        }

        private static void AddButton(Panel panel, string caption, System.Action choose, Window window)
        {
            Button button = new Button { Content = caption, MinWidth = 75, Margin = new Thickness(5, 0, 0, 0) };
            // choose runs before Close, so result is set before ShowDialog returns in Show.
            button.Click += (sender, e) =>
            {
                choose();
                window.Close();
            };
            panel.Children.Add(button);
        }
    }
}
