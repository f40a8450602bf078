using System;

namespace SOLRELIO.Util
{
	/// <summary>
	/// Trace output; it goes to the application log.
	/// </summary>
	public static class Tracing
	{
		public static void Error(string message)
		{
			Log.Error(message);
		}

		public static void Error(string message, Exception exception)
		{
			Log.Error(message, exception);
		}

		public static void Info(string message)
		{
			Log.Info(message);
		}
	}
}
