/*
 * Event data of a value change, holding the value before and after, both read-only to callers.
 */
using System;

namespace SOLRELIO.Data
{
	public class ValueChangedEventArgs : EventArgs
	{
		public ValueChangedEventArgs(object oldValue, object newValue)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public object OldValue { get; private set; }

		public object NewValue { get; private set; }
	}
}
