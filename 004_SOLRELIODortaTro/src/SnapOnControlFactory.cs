/*
 * Chooses a WPF data template for an element definition, using its TypeOf value as the resource
 * key on the shared ResourceElement; any other item gives null.
 */
using System.Windows;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;

namespace SOLRELIO.DortaTro
{
    public class SnapOnControlFactory : DeviceControlFactory
    {
        public static FrameworkElement ResourceElement { get; set; }
        public override System.Windows.DataTemplate SelectTemplate(object item)
        {
            if (item != null && item is ElementDefinition)
            {
                ElementDefinition definition = item as ElementDefinition;
                // ResourceElement must be set before this runs. A found resource that is not a
                // DataTemplate yields null.
                return ResourceElement.FindResource(definition.TypeOf) as DataTemplate;
            }
            return null;
        }
    }
}
