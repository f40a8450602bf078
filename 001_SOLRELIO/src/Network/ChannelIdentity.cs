namespace SOLRELIO.Network
{
	/// <summary>
	/// The key under which a channel is shared; derived identities build it from the connection.
	/// </summary>
	public abstract class ChannelIdentity
	{
		protected string _UniqueKey;
		protected int _HashKey;

		public ChannelIdentity()
		{
		}

		public string UniqueKey
		{
			get { return _UniqueKey; }
		}
	}
}
