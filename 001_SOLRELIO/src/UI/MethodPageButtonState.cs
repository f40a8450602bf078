using System;

namespace SOLRELIO.UI
{
	/// <summary>
	/// The states of the wizard buttons. The wizard handles the first six; the other names the
	/// pages use stand for one of them, and combined with | they still give the one meant
	/// (Back | Cancel is NextDisabled_BackEnabled, Enabled | Visible is BackAndNextEnabled).
	/// </summary>
	[Flags]
	public enum MethodPageButtonState
	{
		NextDisabled = 1,
		NextDisabled_BackEnabled = 3,
		NextEnabled = 4,
		BackAndNextEnabled = 6,
		FinishEnabled = 8,
		NextDisabled_FinishEnabled = 9,

		None = NextDisabled,
		Cancel = NextDisabled,
		Back = NextDisabled_BackEnabled,
		Previous = NextDisabled_BackEnabled,
		Next = NextEnabled,
		NextOnly = NextEnabled,
		NextState = NextEnabled,
		Enabled = BackAndNextEnabled,
		BackNext = BackAndNextEnabled,
		Both = BackAndNextEnabled,
		Visible = 2
	}
}
