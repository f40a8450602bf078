using System;

namespace SOLRELIO.Data
{
	/// <summary>
	/// A device variable whose value changes are reported.
	/// </summary>
	public interface IVariable
	{
		object Value { get; }

		event EventHandler<ValueChangedEventArgs> ValueChanged;
	}
}
