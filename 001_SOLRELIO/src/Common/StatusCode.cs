namespace SOLRELIO.Common
{
	/// <summary>
	/// Result of an operation: 0 is good, 5100 is the general bad code. Good and Bad return a
	/// new instance on every get, because callers change the Code of what they receive.
	/// </summary>
	public class StatusCode
	{
		public const int GoodCode = 0;
		public const int BadCode = 5100;

		public StatusCode()
		{
		}

		public StatusCode(int code)
		{
			Code = code;
		}

		/// <summary>
		/// A status taken from a configured error definition, with its classification and message.
		/// </summary>
		public StatusCode(ErrorDefinition errorDefinition)
		{
			Code = errorDefinition.Code;
			Classification = errorDefinition.Classification;
			Message = errorDefinition.Message;
			SpecErrorCode = errorDefinition.Code;
		}

		public int Code { get; set; }

		/// <summary>
		/// "Error", "Warning" or "Information"; null when the status was built from a bare code.
		/// </summary>
		public string Classification { get; set; }

		public string Message { get; set; }

		public int SpecErrorCode { get; set; }

		public static StatusCode Good
		{
			get { return new StatusCode(GoodCode); }
		}

		public static StatusCode Bad
		{
			get { return new StatusCode(BadCode); }
		}

		public static StatusCode ErrorUnknown
		{
			get { return new StatusCode(5107); }
		}

		public static StatusCode Bad_NotFound
		{
			get { return new StatusCode(5108); }
		}

		public static StatusCode BadNoLock
		{
			get { return new StatusCode(5112); }
		}

		public static StatusCode BadNoWriteMask
		{
			get { return new StatusCode(5113); }
		}

		public static bool IsGood(StatusCode statusCode)
		{
			return statusCode != null && statusCode.Code == GoodCode;
		}

		public static bool IsGood(uint statusCode)
		{
			return statusCode == GoodCode;
		}

		/// <summary>
		/// True for every status classified "Error", and for any unclassified status whose code is
		/// not good (Bad included). A warning or information status is no error.
		/// </summary>
		public static bool IsError(StatusCode statusCode)
		{
			if (statusCode == null)
			{
				return false;
			}
			if (statusCode.Classification != null)
			{
				return statusCode.Classification == "Error";
			}
			return statusCode.Code != GoodCode;
		}

		/// <summary>
		/// Two statuses are equal when their codes are (as in "status == StatusCode.Good").
		/// </summary>
		public static bool operator ==(StatusCode left, StatusCode right)
		{
			if (ReferenceEquals(left, right))
			{
				return true;
			}
			if (ReferenceEquals(left, null) || ReferenceEquals(right, null))
			{
				return false;
			}
			return left.Code == right.Code;
		}

		public static bool operator !=(StatusCode left, StatusCode right)
		{
			return !(left == right);
		}

		public override bool Equals(object obj)
		{
			return obj is StatusCode && this == (StatusCode)obj;
		}

		public override int GetHashCode()
		{
			return Code;
		}

		public static implicit operator StatusCode(int code)
		{
			return new StatusCode(code);
		}

		public static implicit operator int(StatusCode statusCode)
		{
			return statusCode.Code;
		}

		public override string ToString()
		{
			return string.IsNullOrEmpty(Message) ? Code.ToString() : Code + " " + Message;
		}
	}
}
