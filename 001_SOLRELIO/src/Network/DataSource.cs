using System;
using System.Collections.Generic;
using SOLRELIO.Common;
using SOLRELIO.Core;
using SOLRELIO.Data;
using SOLRELIO.DataAccess;

namespace SOLRELIO.Network
{
	/// <summary>
	/// Base of data sources. A data source reads and writes through its array forms; the
	/// collection forms hand on to them, and the single-item forms to the collection forms, so a
	/// derived source's own logic runs whichever form is called.
	/// </summary>
	public abstract class DataSource : IDataSource, IDisposable
	{
		protected IChannel _Channel;
		protected int _CommunicationStatus;
		protected List<SOLRELIOTask> _Tasks = new List<SOLRELIOTask>();
		private IDPIApplication _SOLRELIOApplication;

		public DataSource()
		{
		}

		public DataSource(IDPIApplication application)
		{
			_SOLRELIOApplication = application;
		}

		public DataSource(NamedProperties connectionProperties, IDPIApplication application) : this(application)
		{
			ConnectionProperties = connectionProperties;
		}

		public IChannel Channel
		{
			get { return _Channel; }
		}

		public IDPIApplication SOLRELIOApplication
		{
			get { return _SOLRELIOApplication; }
		}

		public DeviceIdentity Identity { get; set; }

		public NamedProperties ConnectionProperties { get; set; }

		public DeviceDefinition DeviceDefinition { get; set; }

		public DataSourceDefinition DataSourceDefinition { get; set; }

		public int ReadDelay { get; set; }

		public int WriteDelay { get; set; }

		public int RetryDelay { get; set; }

		/// <summary>
		/// Takes the device definition and, when none is set yet, its data source for the
		/// connection type of the connection properties.
		/// </summary>
		public virtual void Initialize(DeviceDefinition deviceDefinition)
		{
			DeviceDefinition = deviceDefinition;
			if (DataSourceDefinition == null && deviceDefinition != null && ConnectionProperties != null
				&& ConnectionProperties.ContainsKey("CONNECTION_TYPE"))
			{
				DataSourceDefinition = deviceDefinition.GetDataSource(ConnectionProperties["CONNECTION_TYPE"]);
			}
		}

		public virtual void SetConnectionParameters(NamedProperties properties)
		{
			ConnectionProperties = properties;
		}

		/// <summary>
		/// 0 while the device answers, 1 after a failed transaction.
		/// </summary>
		public virtual void SetCommunicationStatus(int status)
		{
			_CommunicationStatus = status;
		}

		public int GetCommunicationStatus()
		{
			return _CommunicationStatus;
		}

		/// <summary>
		/// Takes the device's definition from the registry of the application by the identity,
		/// when none is set yet, and with it the data source of the connection type.
		/// </summary>
		protected void LoadFDAConfiguration()
		{
			if (DeviceDefinition == null && Identity != null && SOLRELIOApplication != null && SOLRELIOApplication.DeviceRegistry != null)
			{
				DeviceDefinition = SOLRELIOApplication.DeviceRegistry.Configuration.GetDeviceDefinition(Identity);
			}
			Initialize(DeviceDefinition);
		}

		public virtual List<IOBuffer> GetChannelTrafficData(int position, int count)
		{
			return _Channel != null ? _Channel.GetChannelTrafficData(position, count) : new List<IOBuffer>();
		}

		/// <summary>
		/// Starts the task of the name; this base runs none and answers Bad.
		/// </summary>
		public virtual DiagnosticInfo ExecuteTask(string taskName)
		{
			return new DiagnosticInfo(StatusCode.BadCode);
		}

		public virtual SOLRELIOTask GetTask(string taskID)
		{
			return _Tasks.Find(task => task.ID == taskID);
		}

		public virtual object GetData(string taskID)
		{
			SOLRELIOTask task = GetTask(taskID);
			return task != null ? task.GetData() : null;
		}

		public virtual SOLRELIOTaskStatus GetTaskStatus(string taskID)
		{
			SOLRELIOTask task = GetTask(taskID);
			return task != null ? task.GetTaskStatus() : SOLRELIOTaskStatus.None;
		}

		public virtual bool CloseTask(string taskID)
		{
			SOLRELIOTask task = GetTask(taskID);
			return task != null && task.Stop();
		}

		public abstract StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResult[] values, out DiagnosticInfo[] diagnosticInfos);

		public abstract StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, ref ItemResult[] results, ref DiagnosticInfo[] diagnosticInfos);

		public virtual StatusCode Read(OperationContext context, ItemCollection itemsToRead, out ItemValueResultCollection values, out DiagnosticInfoCollection diagnosticInfos)
		{
			ItemValueResult[] valueArray;
			DiagnosticInfo[] diagnosticArray;
			StatusCode status = Read(context, itemsToRead, out valueArray, out diagnosticArray);
			values = new ItemValueResultCollection();
			if (valueArray != null)
			{
				values.AddRange(valueArray);
			}
			diagnosticInfos = new DiagnosticInfoCollection();
			if (diagnosticArray != null)
			{
				diagnosticInfos.AddRange(diagnosticArray);
			}
			return status;
		}

		public virtual StatusCode Write(OperationContext context, ItemValueCollection itemsToWrite, out ItemResultCollection results, out DiagnosticInfoCollection diagnosticInfos)
		{
			ItemResult[] resultArray = new ItemResult[itemsToWrite.Count];
			DiagnosticInfo[] diagnosticArray = new DiagnosticInfo[itemsToWrite.Count];
			StatusCode status = Write(context, itemsToWrite, ref resultArray, ref diagnosticArray);
			results = new ItemResultCollection();
			if (resultArray != null)
			{
				results.AddRange(resultArray);
			}
			diagnosticInfos = new DiagnosticInfoCollection();
			if (diagnosticArray != null)
			{
				diagnosticInfos.AddRange(diagnosticArray);
			}
			return status;
		}

		/// <summary>
		/// Reads one item through the collection form.
		/// </summary>
		public StatusCode Read(OperationContext context, Item item, out ItemValueResult value, out DiagnosticInfo diagnosticInfo)
		{
			ItemCollection items = new ItemCollection();
			items.Add(item);
			ItemValueResultCollection values;
			DiagnosticInfoCollection diagnosticInfos;
			StatusCode status = Read(context, items, out values, out diagnosticInfos);
			value = values != null && values.Count > 0 ? values[0] : new ItemValueResult(item, status);
			diagnosticInfo = diagnosticInfos != null && diagnosticInfos.Count > 0 ? diagnosticInfos[0] : new DiagnosticInfo(status);
			return status;
		}

		/// <summary>
		/// Writes one item through the collection form.
		/// </summary>
		public StatusCode Write(OperationContext context, ItemValue item, out ItemResult result, out DiagnosticInfo diagnosticInfo)
		{
			ItemValueCollection items = new ItemValueCollection();
			items.Add(item);
			ItemResultCollection results;
			DiagnosticInfoCollection diagnosticInfos;
			StatusCode status = Write(context, items, out results, out diagnosticInfos);
			result = results != null && results.Count > 0 && results[0] != null ? results[0] : new ItemResult(item, status);
			diagnosticInfo = diagnosticInfos != null && diagnosticInfos.Count > 0 ? diagnosticInfos[0] : new DiagnosticInfo(status);
			return status;
		}

		/// <summary>
		/// Gives the channel back.
		/// </summary>
		public virtual void Disconnect()
		{
			if (_Channel != null)
			{
				_Channel.ReleaseChannel(this);
				_Channel = null;
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				Disconnect();
			}
		}
	}
}
