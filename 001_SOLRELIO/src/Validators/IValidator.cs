using SOLRELIO.Common;

namespace SOLRELIO.Validators
{
	/// <summary>
	/// Checks the text a user entered against the rule of its definition.
	/// </summary>
	public interface IValidator
	{
		ValidatorDefinition Definition { set; }

		bool isValid(string value);
	}
}
