using System;

namespace SOLRELIO.Common
{
	/// <summary>
	/// A job a data source runs for a client, known by its ID. Derived tasks do the work in Start
	/// and give its result through GetData.
	/// </summary>
	public class SOLRELIOTask
	{
		public SOLRELIOTask(string name)
		{
			Name = name;
			ID = Guid.NewGuid().ToString();
			Status = SOLRELIOTaskStatus.Pending;
		}

		public string Name { get; set; }

		public string ID { get; set; }

		public int Priority { get; set; }

		public int Address { get; set; }

		public SOLRELIOTaskStatus Status { get; set; }

		public virtual void Start()
		{
			Status = SOLRELIOTaskStatus.InProgress;
		}

		public virtual bool Stop()
		{
			Status = SOLRELIOTaskStatus.Stoped;
			return true;
		}

		public virtual object GetData()
		{
			return null;
		}

		public SOLRELIOTaskStatus GetTaskStatus()
		{
			return Status;
		}
	}
}
