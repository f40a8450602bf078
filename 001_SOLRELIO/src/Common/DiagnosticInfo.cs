/*
 * Holds one operation's status and details; InnerDiagnosticInfo can nest another.
 */
namespace SOLRELIO.Common
{
	/// <summary>
	/// Diagnostic details of an operation.
	/// </summary>
	public class DiagnosticInfo
	{
		public DiagnosticInfo()
		{
			// StatusCode.Good builds a new instance on each get, so this object owns its status
			// and may change its Code.
			StatusCode = StatusCode.Good;
		}

		public DiagnosticInfo(int statusCode)
		{
			StatusCode = new StatusCode(statusCode);
		}

		public DiagnosticInfo(StatusCode statusCode, int nameSpace, int errorCode, string additionalInfo)
		{
			StatusCode = statusCode;
			// nameSpace and errorCode are stored as NamespaceUri and SymbolicId; the other
			// properties keep their defaults.
			NamespaceUri = nameSpace;
			SymbolicId = errorCode;
			AdditionalInfo = additionalInfo;
		}

		public StatusCode StatusCode { get; set; }

		public int NamespaceUri { get; set; }

		public int SymbolicId { get; set; }

		public string AdditionalInfo { get; set; }

		public string PropertyString { get; set; }

		public object Data { get; set; }

		public DiagnosticInfo InnerDiagnosticInfo { get; set; }

		public int LocalizedText { get; set; }
	}
}
