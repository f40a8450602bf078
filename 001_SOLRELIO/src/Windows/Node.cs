/*
 * Each setter stores the new value and then raises PropertyChanged with the property's name, even
 * when the value is the same, so any bound view reads it again.
 */
using System.ComponentModel;
using System.Windows.Media;

namespace SOLRELIO.Windows
{
	/// <summary>
	/// A node of the device tree, with its kind and icon.
	/// </summary>
	public class Node : INotifyPropertyChanged
	{
		private NodeTypes _Type;
		private ImageSource _Icon;

		public event PropertyChangedEventHandler PropertyChanged;

		public NodeTypes Type
		{
			get { return _Type; }
			set
			{
				_Type = value;
				OnPropertyChanged("Type");
			}
		}

		public ImageSource Icon
		{
			get { return _Icon; }
			set
			{
				_Icon = value;
				OnPropertyChanged("Icon");
			}
		}

		protected void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a subscriber removed between the null check and the
			// call cannot leave a null to invoke.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
