/*
 * Shows the widgets named in a device configuration as tabs of a TabControl, one tab per widget.
 * Launch looks up a named set in the device information section and creates each listed widget
 * through the device's control factory. ShowWidget adds each widget to _WidgetStack and adds a
 * TabItem for it. Each selection change runs UpdateActiveWidget, which recolours and deactivates
 * the previously active widget and activates the newly selected one, recording it in
 * _SelectedWidget. Remove and RemoveAll undo both lists for the matching widgets and close them.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Network;
using SOLRELIO.UI;
using NLog;


#endregion

namespace SOLRELIO.DortaTro
{
    public class TabWidgetLauncher : TabControl, ITabWidgetLauncher
    {
        #region Private Fields

        /// <summary>
        /// Launched widgets in launch order; ShowWidget and RemoveWidget keep it in step with the
        /// tab items.
        /// </summary>
        private readonly UIWidgetCollection _WidgetStack = new UIWidgetCollection();

        /// <summary>
        /// Looked up on the first Launch that has a Device, then reused by later launches.
        /// </summary>
        private Section _DeviceInfoSection;

        /// <summary>
        /// The widget last activated by UpdateActiveWidget; set to null when that widget is
        /// removed.
        /// </summary>
        private IWidget _SelectedWidget;

        BrushConverter brushConverter = new BrushConverter();

        #endregion

        #region Public Members

        /// <summary>
        /// Creates a new launcher
        /// </summary>
        public TabWidgetLauncher()
        {
            SelectionChanged += TabWidgetLauncher_SelectionChanged;
        }

        /// <summary>
        /// Need to tell WidgetWindow to set the visibility of the
        /// topmost widget to visible.
        /// </summary>
        public void Initialize()
        {
            UpdateActiveWidget();
        }

        public IWidget GetActiveWidget()
        {
            return _SelectedWidget;
        }

        public List<IWidget> GetWidgets()
        {
            return _WidgetStack;
        }

        public void Launch(string widgetName)
        {
            if (Device != null && _DeviceInfoSection == null)
                _DeviceInfoSection = Device.DeviceConfiguration.GetSection("deviceInformationSection");

            // The name is first tried as a widget set; only if that yields nothing is it read as
            // an alert set.
            WidgetSetDefinition widgetSet = _DeviceInfoSection.GetElement(widgetName) as WidgetSetDefinition;
            if (widgetSet != null)
            {
                foreach (LaunchWidgetDefinition ld in widgetSet.Children)
                {
                    WidgetDefinition widgetDef = Device.DeviceConfiguration.GetWidgetDefinition(ld.Name);
                    // A missing definition ends the whole launch: later children are skipped,
                    // while widgets already shown stay open.
                    if (widgetDef == null)
                        return;
                    // A widget with a non-blank IncludeIf is shown only when the device's feature
                    // set matches it; a blank one always includes it.
                    if (!string.IsNullOrWhiteSpace(widgetDef.IncludeIf))
                    {
                        // IF the user definition field does not contain the match then do not include the widget.
                        if (!Device.IsFeatureSetMatch(widgetDef.IncludeIf))
                        {
                            continue;
                        }
                    }

                    IWidget widget = Device.ControlFactory.CreateWidget(Container, Device, null, widgetDef);
                    if (widget == null)
                        continue;
                    KeyboardNavigation.SetTabNavigation(widget as UIElement, KeyboardNavigationMode.None);


                    var widget1 = (widget as IWidget);
                    // Every widget gets the set's name rather than its own, so Remove with that
                    // set name removes all widgets launched from it.
                    widget1.WidgetName = widgetName;
                    widget1.EnableCloseWidget = true;
                    ShowWidget(widget1);
                }
            }     
            else
            {
                // Alert sets skip the IncludeIf filter; all their resolvable widgets are shown.
                AlertWidgetDefinition alertWidgetSet = _DeviceInfoSection.GetElement(widgetName) as AlertWidgetDefinition;
                foreach (LaunchWidgetDefinition ld in alertWidgetSet.Children)
                {
                    WidgetDefinition widgetDef = Device.DeviceConfiguration.GetWidgetDefinition(ld.Name);
                    if (widgetDef == null)
                        return;

                    IWidget widget = Device.ControlFactory.CreateWidget(Container, Device, null, widgetDef);
                    if (widget == null)
                        continue;
                    KeyboardNavigation.SetTabNavigation(widget as UIElement, KeyboardNavigationMode.None);
                    var widget1 = (widget as IWidget);
                    widget1.WidgetName = widgetName;
                    widget1.EnableCloseWidget = true;
                    
                    ShowWidget(widget1);
                }
            }
        }

        /// <summary>
        /// The widget must also implement IControl, because the tab header comes from its
        /// definition's label.
        /// </summary>
        private void ShowWidget(IWidget widget)
        {
            IControl control = widget as IControl;
            _WidgetStack.Add(widget);
            TabItem tabwidget = new TabItem
            {
                Header = control.Definition.Label,
                Content = widget
            };
            KeyboardNavigation.SetTabNavigation(tabwidget, KeyboardNavigationMode.None);
            Items.Add(tabwidget);
        }

        public void Remove(string widgetName)
        {
            // Union adds the selected widget even if it is not in the stack, without duplicates.
            // ToList takes a snapshot first, because RemoveWidget changes _WidgetStack during the
            // loop.
            foreach (IWidget widget in _WidgetStack.Union(new[] { _SelectedWidget }).Where(w => w != null && w.WidgetName == widgetName).ToList())
                RemoveWidget(widget);
        }

        public void RemoveAll()
        {
            foreach (IWidget widget in _WidgetStack.Union(new[] { _SelectedWidget }).Where(w => w != null).ToList())
                RemoveWidget(widget);
        }

        private void RemoveWidget(IWidget widget)
        {
            // _SelectedWidget is cleared before the tab is removed, so the SelectionChanged
            // handler that the removal can raise does not deactivate this widget a second time.
            if (widget == _SelectedWidget)
            {
                widget.DeactivateWidget();
                _SelectedWidget = null;
            }
            _WidgetStack.Remove(widget);
            TabItem tabwidget = Items.Cast<TabItem>().FirstOrDefault(t => t.Content == widget);
            if (tabwidget != null)
                Items.Remove(tabwidget);
            widget.Close();
        }

        /// <summary>
        /// Points _SelectedWidget at each widget in turn so that UpdateActiveWidget recolours that
        /// widget's tab, then restores the widget that was active before.
        /// </summary>
        public void ClearHotItemTabStyle()
        {
            var active = _SelectedWidget; //Store active tab
            foreach (var widget in _WidgetStack) //Look through all Tabs
            {
                _SelectedWidget = widget;
                UpdateActiveWidget(); //Set the style to normal
            }
            _SelectedWidget = active; //Restore the active tab and style
        }

        #endregion

        #region Properties on Control

        #region IWidgetLauncher Members

        public IDevice Device { get; set; }

        public IDPIContainer Container { get; set; }
        #endregion

        #region ITabWidgetLauncher Members

        public IWidgetController Controller { get; set; }

        /// <summary>
        /// True when at least one launched widget reports unsaved changes; false when none are
        /// launched.
        /// </summary>
        public bool IsDirty
        {
            get
            {
                if (_WidgetStack.Count > 0)
                {
                    foreach (IWidget widget in _WidgetStack)
                    {
                        if (widget.IsDirty)
                            return true;
                    }
                }
                return false;
            }
        }
        #endregion

        #endregion

        #region Private Utility Methods

        /// <summary>
        /// First handles the outgoing widget: its tab turns yellow if dirty, or the normal colour
        /// otherwise, and it is deactivated. Then the widget in the selected tab is activated. A
        /// widget appearing in two tabs would make SingleOrDefault throw.
        /// </summary>
        private void UpdateActiveWidget()
        {
            if (_SelectedWidget != null)
            {
                //Non-Blob colours a selected tab...
                TabItem tabwidget = this.Items.Cast<TabItem>().Where(t => t.Content == _SelectedWidget).SingleOrDefault();
                if (tabwidget != null)
                {
                    if (_SelectedWidget.IsDirty == true)
                    {
                        tabwidget.Background = Brushes.Yellow;
                    }
                    else
                    {
                        SetNormalTabColor(tabwidget);
                    }
                }
                _SelectedWidget.DeactivateWidget();
            }

            if (this != null && this.SelectedItem is TabItem && ((TabItem)this.SelectedItem).Content is IWidget)
            {
                var selectedTabItem = ((TabItem)this.SelectedItem);

                var widget = selectedTabItem.Content as IWidget;
                // A widget with an empty WidgetName is not activated, and _SelectedWidget still
                // refers to the widget just deactivated.
                if (widget != null && !String.IsNullOrEmpty(widget.WidgetName))
                {
                    widget.ActivateWidget();
                    _SelectedWidget = widget;
                }
            }
        }
        public void SetNormalTabColor(TabItem tabwidget)
        {
            tabwidget.Background = (Brush)brushConverter.ConvertFrom("#d4d0c8");
        }
        public void Dispose()
        {
        }

        #endregion

        #region Private Event Handling

        private void TabWidgetLauncher_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateActiveWidget();
        }

        private WidgetController GetController(object tabContent)
        {
            var widgetControl = tabContent is WidgetControl ? tabContent as WidgetControl : null;
            var _controller = widgetControl.Controller != null && widgetControl.Controller is WidgetController ? widgetControl.Controller as WidgetController : null;
            return _controller;
        }

        #endregion

        #region Events on Control

        #region ITabWidgetLauncher Members

        /// <summary>
        /// Explicit interface event that forwards subscriptions to the TabControl's own
        /// SelectionChanged event.
        /// </summary>
        event SelectionChangedEventHandler ITabWidgetLauncher.SelectionChanged
        {
            add { SelectionChanged += value; }
            remove { SelectionChanged -= value; }
        }

        #endregion

        #endregion
    }
}
