namespace SOLRELIO.Network
{
	/// <summary>
	/// Status codes of data sources and channels.
	/// </summary>
	public static class DataSourceDiagnosticCodes
	{
		public const int DeviceCommError = 5101;
		public const int DeviceBusy = 5102;
		public const int InvalidItem = 5103;
	}
}
