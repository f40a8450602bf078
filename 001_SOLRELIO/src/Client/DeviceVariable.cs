using System;
using SOLRELIO.Data;

namespace SOLRELIO.Client
{
	/// <summary>
	/// A variable of a ClientFDADevice: the value the last read of the device gave for it.
	/// </summary>
	public class DeviceVariable : IVariable
	{
		private object _Value;

		public DeviceVariable(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }

		public object Value
		{
			get { return _Value; }
		}

		public event EventHandler<ValueChangedEventArgs> ValueChanged;

		/// <summary>
		/// Takes the value; a value other than the one held is reported.
		/// </summary>
		public void SetValue(object value)
		{
			object oldValue = _Value;
			_Value = value;
			EventHandler<ValueChangedEventArgs> handler = ValueChanged;
			if (handler != null && !Equals(oldValue, value))
			{
				handler(this, new ValueChangedEventArgs(oldValue, value));
			}
		}
	}
}
