using System.Collections.Concurrent;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Data;
using SOLRELIO.Network;
using SOLRELIO.Util;
using SOLRELIO.DataAccess;
using System.Threading;

namespace SOLRELIO.Modbus
{
    /// <summary>
    /// Shared receive buffer and frame parsing state for Modbus master channels.
    /// </summary>
    public abstract class ModbusChannelBase : ChannelBase
    {
        #region Fields
        protected HiPerfTimer _Timer = new HiPerfTimer();
        protected int _TimeoutPeriod = 1000;
        protected byte[] _DataBuffer = new byte[MaxBuffSize];
        /// <summary>
        /// Buffer length for each received frame; Reset clears all of it.
        /// </summary>
        protected static readonly int MaxBuffSize = 10024;
        protected bool _ThreadStarted;
        protected StatusCode _ErrorCode = 0;
        protected IEnumerator<ModbusFrameState> _FrameEnum;
        protected ModbusMasterRequestState _SendState;
        protected int _FrameStart;
        protected int _TransmissionMode = ModbusTransmissionMode.Rtu;
        protected int _CurrentPosition;
        protected int _ProcessCursorPosition;
        protected ModbusFrameState _FrameState;
        protected ModbusFrame _ResponseFrame;
        #endregion

        public ModbusChannelBase()
        {
        }
        public ModbusChannelBase(NamedProperties connectionProperties) : base(connectionProperties)
        {
        }

        #region Properties
        public delegate void MasterClosingDelegate(IChannel channel);
        protected MasterClosingDelegate _MasterClosing;
        protected bool _IsRunning;

        public MasterClosingDelegate MasterClosing
        {
            get { return _MasterClosing; }
            set { _MasterClosing = value; }
        }

		/// <summary>
		/// This get set property was necessary to get around an internal placeholder in ChannelBase.
		/// </summary>
        public bool StopMaster
        {
            get { return _StopMaster; }
            set { _StopMaster = value; }
        }

        protected bool IsRunning
        {
            get { return _IsRunning; }
            set { _IsRunning = value; }
        }
        #endregion
        /// <summary>
        /// Notifies the MasterClosing handler; when the channel stops (its last data source gone),
        /// blocks until the running flag is cleared, so this call waits for the channel loop to
        /// finish.
        /// </summary>
        public override void ReleaseChannel(IDataSource dataSource)
        {
            base.ReleaseChannel(dataSource);

            if (_MasterClosing != null)
            {
                _MasterClosing(this);
            }

            // Waits only for a master that is stopping (the last data source released it); a
            // stopped channel leaves the registry so the next request builds a new one.
            while (IsRunning && StopMaster)
            {
                Thread.Sleep(10);
            }
            if (StopMaster && Name != null)
            {
                ObjectRegistry.UnregisterComponent(Name);
            }
        }

        /// <summary>
        /// Moves every cursor back to the buffer start and zeroes the buffer so no bytes from an
        /// earlier frame are parsed again.
        /// </summary>
        protected void Reset()
        {
            _CurrentPosition = 0;
            _ProcessCursorPosition = 0;
            _FrameStart = 0;
            for (int i = 0; i < _DataBuffer.Length; i++)
            {
                _DataBuffer[i] = 0;
            }
        }
    }
}
