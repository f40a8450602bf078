using System;
using System.Collections.Generic;
using System.Threading;
using SOLRELIO.Common;
using SOLRELIO.DataAccess;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Base of channels: queries are queued by ExecuteQuery and taken one at a time by the worker
	/// thread (Run) that Startup starts. The last transactions are kept for GetChannelTrafficData.
	/// The channel is shared: it shuts down when the last data source releases it.
	/// </summary>
	public abstract class ChannelBase : IChannel
	{
		public const int MaxTrafficData = 1000;

		protected NamedProperties _ConnectionProperties;
		protected bool _StopMaster;
		protected IOBuffer _CurrTrafficData;
		protected object _TrafficeQueueLock = new object();

		private Queue<IChannelQuery> _RequestQueue = new Queue<IChannelQuery>();
		private List<IOBuffer> _TrafficData = new List<IOBuffer>();
		private List<IDataSource> _DataSources = new List<IDataSource>();
		private long _TrafficID;
		private Thread _Worker;

		public ChannelBase()
		{
		}

		public ChannelBase(NamedProperties connectionProperties)
		{
			_ConnectionProperties = connectionProperties;
		}

		public string Name { get; set; }

		public NamedProperties ConnectionProperties
		{
			get { return _ConnectionProperties; }
		}

		/// <summary>
		/// The query the worker is handling.
		/// </summary>
		public IChannelQuery CurrentRequest { get; set; }

		public virtual void Initialize(NamedProperties connectionProperties)
		{
			_ConnectionProperties = connectionProperties;
		}

		/// <summary>
		/// Starts the worker.
		/// </summary>
		public virtual StatusCode Connect(out DiagnosticInfo diagnosticInfo)
		{
			diagnosticInfo = new DiagnosticInfo();
			Startup();
			return StatusCode.Good;
		}

		public virtual void RequestChannel(IDataSource dataSource)
		{
			lock (_DataSources)
			{
				if (!_DataSources.Contains(dataSource))
				{
					_DataSources.Add(dataSource);
				}
			}
		}

		/// <summary>
		/// Removes the data source; when none is left the channel shuts down.
		/// </summary>
		public virtual void ReleaseChannel(IDataSource dataSource)
		{
			bool last;
			lock (_DataSources)
			{
				_DataSources.Remove(dataSource);
				last = _DataSources.Count == 0;
			}
			if (last)
			{
				Shutdown();
			}
		}

		/// <summary>
		/// Queues the query for the worker and returns its AsyncQueryResult, which completes when
		/// the answer is in. The query is prepared (framed) first; one the channel does not take
		/// then completes at once as Bad.
		/// </summary>
		public virtual IAsyncResult ExecuteQuery(IChannelQuery query)
		{
			AsyncQueryResult result = new AsyncQueryResult();
			query.AsyncResult = result;
			PreProcessRequest(query);
			if (!IsValidRequest(query))
			{
				result.Response.StatusCode = StatusCode.Bad;
				result.IsCompleted = true;
				return result;
			}
			lock (_RequestQueue)
			{
				_RequestQueue.Enqueue(query);
				Monitor.PulseAll(_RequestQueue);
			}
			return result;
		}

		/// <summary>
		/// Queues the query and waits for its answer.
		/// </summary>
		public virtual IChannelResponse ExecuteQuerySync(IChannelQuery query)
		{
			AsyncQueryResult result = (AsyncQueryResult)ExecuteQuery(query);
			result.AsyncWaitHandle.WaitOne();
			return result.Response;
		}

		/// <summary>
		/// Up to count recorded transactions from position on, oldest first.
		/// </summary>
		public virtual List<IOBuffer> GetChannelTrafficData(int position, int count)
		{
			lock (_TrafficeQueueLock)
			{
				if (position < 0 || position >= _TrafficData.Count)
				{
					return new List<IOBuffer>();
				}
				return _TrafficData.GetRange(position, Math.Min(count, _TrafficData.Count - position));
			}
		}

		/// <summary>
		/// Stops the worker; it leaves its loop once the query in hand is done.
		/// </summary>
		public virtual void Shutdown()
		{
			_StopMaster = true;
			lock (_RequestQueue)
			{
				Monitor.PulseAll(_RequestQueue);
			}
		}

		/// <summary>
		/// Starts the worker thread that runs Run.
		/// </summary>
		protected void Startup()
		{
			_StopMaster = false;
			_Worker = new Thread(Run);
			_Worker.IsBackground = true;
			_Worker.Name = GetType().Name;
			_Worker.Start();
		}

		/// <summary>
		/// Waits for the next queued query; null once the channel is stopping.
		/// </summary>
		protected IChannelQuery GetNextRequest()
		{
			lock (_RequestQueue)
			{
				while (_RequestQueue.Count == 0 && !_StopMaster)
				{
					Monitor.Wait(_RequestQueue, 100);
				}
				return _RequestQueue.Count > 0 && !_StopMaster ? _RequestQueue.Dequeue() : null;
			}
		}

		/// <summary>
		/// Records the current transaction, keeping the last MaxTrafficData.
		/// </summary>
		protected void EnqueueChannelTrafficData()
		{
			lock (_TrafficeQueueLock)
			{
				if (_CurrTrafficData == null)
				{
					return;
				}
				_CurrTrafficData.ID = ++_TrafficID;
				_TrafficData.Add(_CurrTrafficData);
				if (_TrafficData.Count > MaxTrafficData)
				{
					_TrafficData.RemoveAt(0);
				}
			}
		}

		/// <summary>
		/// The worker: takes each query and answers it. This base has no link to send on, so it
		/// records the request and answers Bad; channels with a link override it.
		/// </summary>
		protected virtual void Run()
		{
			while (!_StopMaster)
			{
				CurrentRequest = GetNextRequest();
				if (CurrentRequest == null)
				{
					continue;
				}
				_CurrTrafficData = new IOBuffer();
				SetIOBufferRequest();
				AsyncQueryResult result = (AsyncQueryResult)CurrentRequest.AsyncResult;
				result.Response.StatusCode = StatusCode.Bad;
				SetIOBufferResponse(false);
				result.IsCompleted = true;
			}
		}

		protected virtual void SetIOBufferRequest()
		{
			lock (_TrafficeQueueLock)
			{
				_CurrTrafficData.RequestData.Data = CurrentRequest.Data;
				_CurrTrafficData.RequestData.TimeStamp = DateTime.Now;
			}
		}

		protected virtual void SetIOBufferResponse(bool isValid = true)
		{
			lock (_TrafficeQueueLock)
			{
				_CurrTrafficData.ResponseData.Data = ((AsyncQueryResult)CurrentRequest.AsyncResult).Response.Data;
				_CurrTrafficData.ResponseData.TimeStamp = DateTime.Now;
				_CurrTrafficData.ResponseData.IsValid = isValid;
			}
			EnqueueChannelTrafficData();
		}

		/// <summary>
		/// Whether the channel takes the query; the base takes any with data.
		/// </summary>
		protected virtual bool IsValidRequest(IChannelQuery query)
		{
			return query != null && query.Data != null;
		}

		/// <summary>
		/// Prepares a query before it is queued, for example framing; the base leaves it as is.
		/// </summary>
		protected virtual void PreProcessRequest(IChannelQuery query)
		{
		}
	}
}
