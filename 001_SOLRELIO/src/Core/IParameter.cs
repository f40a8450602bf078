namespace SOLRELIO.Core
{
	/// <summary>
	/// One field of a protocol frame, packed to and unpacked from bytes.
	/// </summary>
	public interface IParameter
	{
		string Name { get; set; }

		int Length { get; set; }

		string DataType { get; set; }

		int Position { get; set; }

		object Value { get; set; }

		string Group { get; set; }

		byte[] Pack();

		void Unpack(byte[] dataBuffer);
	}
}
