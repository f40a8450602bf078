using System;

using SOLRELIO.Common;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Base class for configuration exceptions.
    /// </summary>
    public class ConfigurationException : Exception
    {
        ///<summary>
        /// The diagnostic information associated with the exception.
        ///</summary>
        protected DiagnosticInfo _DiagnosticInfo;
        ///<summary>
        /// The diagnostic information associated with the exception.
        ///</summary>
        public DiagnosticInfo DiagnosticInfo
        {
            get { return _DiagnosticInfo; }
        }

        /// <summary>
        /// This field holds the default status code, used by the constructors that take no code.
        /// </summary>
        protected StatusCode _StatusCode = (StatusCode)5100;

        ///<summary>
        /// The status code associated with the exception.
        ///</summary>
        public StatusCode StatusCode
        {
            get { return _StatusCode; }
        }

        ///<summary>
        /// Initializes the object.
        ///</summary>
        public ConfigurationException()
            : this(5100, "")
        {}

        ///<summary>
        /// Initializes the object with the status code.
        ///</summary>
        public ConfigurationException(StatusCode statusCode)
            : this(statusCode.Code, "")
        {}

        ///<summary>
        /// Initializes the object with the message.
        ///</summary>
        public ConfigurationException(string message)
            : this(5100, message)
        {}

        ///<summary>
        /// Initializes the object with the status code and message.
        ///</summary>
        public ConfigurationException(int statusCode, string message)
            : base(message)
        {
            _StatusCode = (StatusCode)statusCode;
            _DiagnosticInfo = new DiagnosticInfo(statusCode);
        }

        ///<summary>
        /// Initializes the object with the message and inner exception.
        ///</summary>
        public ConfigurationException(string message, Exception innerException)
            : this((StatusCode)5100, message, innerException)
        {}

        ///<summary>
        /// Initializes the object with the status code, message and inner exception.
        ///</summary>
        public ConfigurationException(StatusCode statusCode, string message, Exception innerException)
            : base(message, innerException)
        {
            _StatusCode = statusCode;
            // The diagnostic here always uses the default code 5100, whatever statusCode was
            // passed.
            _DiagnosticInfo = new DiagnosticInfo(5100);
        }

        ///<summary>
        /// Initializes the object with the status code, message and diagnostic info.
        ///</summary>
        public ConfigurationException(int statusCode, DiagnosticInfo info)
            : this((StatusCode)statusCode, "", info)
        {
        }

        ///<summary>
        /// Initializes the object with the status code, message and diagnostic info.
        ///</summary>
        public ConfigurationException(StatusCode statusCode, string message, DiagnosticInfo info)
            : base(message)
        {
            _StatusCode = statusCode;
            _DiagnosticInfo = info;
        }

        ///<summary>
        /// Initializes the object with diagnostic info.
        ///</summary>
        public ConfigurationException(DiagnosticInfo info)
        {
            _DiagnosticInfo = info;
            // A null info throws NullReferenceException here.
            _StatusCode = _DiagnosticInfo.StatusCode;
        }
    }

    /// <summary>
    /// This is marked Serializable, while its base class is not.
    /// </summary>
    [Serializable]
    public class ModbusException : ConfigurationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ModbusException"/> class.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        public ModbusException(int errorCode)
            : base((StatusCode)errorCode)
        {
        }
    }
}
