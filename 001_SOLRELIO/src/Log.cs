/*
 * Sends application messages to one NLog logger named SOLRELIO, at error, info or debug level.
 */
using System;
using NLog;

namespace SOLRELIO
{
	/// <summary>
	/// Application wide logging, written through NLog.
	/// </summary>
	public static class Log
	{
		private static readonly Logger _Logger = LogManager.GetLogger("SOLRELIO");

		public static void Error(string message)
		{
			_Logger.Error(message);
		}

		/// <summary>
		/// The exception goes first, as NLog takes it, so its details are logged with the message.
		/// </summary>
		public static void Error(string message, Exception exception)
		{
			_Logger.Error(exception, message);
		}

		public static void Info(string message)
		{
			_Logger.Info(message);
		}

		public static void Debug(string message)
		{
			_Logger.Debug(message);
		}

		public static void Debug(string message, Exception exception)
		{
			_Logger.Debug(exception, message);
		}

		/// <summary>
		/// Same as Error(string): writes the message at error level.
		/// </summary>
		public static void WriteErrorMessage(string message)
		{
			_Logger.Error(message);
		}
	}
}
