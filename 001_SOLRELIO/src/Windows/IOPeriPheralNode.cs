using System;
using System.Windows;
using System.Windows.Media;

using SOLRELIO.Common;

namespace SOLRELIO.Windows
{
    /// <summary>
    /// Represents a device in a TreeView control.
    /// </summary>
    public class IOPeriPheralNode : Node
    {
        private NamedProperties _ConnectionProperties;

        /// <summary>
        /// The Connection properties
        /// </summary>
        public NamedProperties ConnectionProperties
        {
            get
            {
                return _ConnectionProperties;
            }

            set
            {
                _ConnectionProperties = value;
                OnPropertyChanged("ConnectionProperties");
            }
        }

        /// <summary>
        ///  Initializes a new instance of a Node.
        /// </summary>
        public IOPeriPheralNode()
        {
            // Nodes of this class are typed as COM ports by default.
            this.Type = NodeTypes.ComPort;
            // Application.Current is null outside a running WPF application, so the icon is then
            // left unset.
            if (System.Windows.Application.Current != null)
            {
                this.Icon = System.Windows.Application.Current.FindResource("PlaceHolderIcon") as ImageSource;
            }
            _ConnectionProperties = new NamedProperties();
        }
    }
}
