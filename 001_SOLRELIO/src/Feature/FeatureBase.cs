using SOLRELIO.Client;
using SOLRELIO.Configuration;
using SOLRELIO.Network;
using System;
using System.Collections.Generic;

namespace SOLRELIO.Feature
{
	/// <summary>
	/// Abstract base class for creating feature objects, that can be used to enable and disable various UI elements in a device controller
	/// </summary>
	public abstract class FeatureBase : IFeature
	{
		#region Fields
		/// <summary>
		/// Derived features set this flag; the base class only returns it.
		/// </summary>
		protected bool _IsInitiazed;
		#endregion

		#region Private Fields
		protected IDevice _Device;
		protected string _Value;
		private FeatureChangedDelegate _FeatureChanged;

		//Create a sorted set to track current features
		protected SortedSet<string> _CurrentFeatureSet = new SortedSet<string>();
		#endregion

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="T:SOLRELIO.Feature.FeatureBase"/> class.
		/// </summary>
		public FeatureBase(string value, IDevice device)
		{
			_Value = value;
			_Device = device;
		}

		/// <summary>
		/// Releases unmanaged resources that are used by the feature
		/// </summary>
		public virtual void Close()
		{
			// Close releases the device and value but keeps the event subscribers and the feature
			// set; Dispose clears the feature set.
			_Device = null;
			_Value = null;
		}

		/// <summary>
		/// Raises the <see cref="E:FeatureChanged"/> event in this feature
		/// </summary>
		protected void OnFeatureChanged(string featureName, FeatureActionType e)
		{
			OnFeatureChanged(new FeatureChangedEventArgs(featureName, e));
		}

		/// <summary>
		/// Raises the <see cref="E:FeatureChanged"/> event with the specified event arguments
		/// </summary>
		/// <param name="args">An object that contains the event data</param>
		protected void OnFeatureChanged(FeatureChangedEventArgs args)
		{
			// The delegate is read once into the call so that it is checked for null before it is
			// invoked.
			if (_FeatureChanged != null)
			{
				_FeatureChanged(this, args);
			}
		}

		/// <summary>
		/// Release the unmanaged resources used by this instance.
		/// </summary>
		public void Dispose()
		{
			//Dispose Of Unmanaged Resources
			Dispose(true);

			//Tell Garbage Collector To Skip The Destructor
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Dispose of the unmanaged resources in this instance.
		/// </summary>
		/// <param name="disposable">Indicates whether or not this method was called as part of execution of the Dispose() method.</param>
		protected virtual void Dispose(bool disposable)
		{
			if (disposable)
			{
				if (_Device != null)
				{
					_Device = null;
				}

				if (_CurrentFeatureSet != null)
				{
					_CurrentFeatureSet.Clear();
					// After Dispose the set is null, so derived code must not use it afterwards.
					_CurrentFeatureSet = null;
				}
			}
		}
		#endregion

		#region Event Handler
		/// <summary>
		/// Notifies clients that a feature changed.
		/// </summary>
		public event FeatureChangedDelegate FeatureChanged
		{
			add { _FeatureChanged += value; }
			remove { _FeatureChanged -= value; }
	    }
		#endregion

		#region Public Method
		/// <summary>
		/// The base does nothing; derived features override it to set themselves up.
		/// </summary>
		public virtual void InitializeFeature()
		{
		}

		/// <summary>
		/// Whether the name is in the current feature set; derived features decide for themselves.
		/// </summary>
		public virtual bool IsFeatureEnabled(string name)
		{
			return _CurrentFeatureSet.Contains(name);
		}

		/// <summary>
		/// Returns whether the feature is initialized or not
		/// </summary>
		/// <returns>true if initialized, otherwise false</returns>
		public virtual bool IsInitialized()
		{
			return _IsInitiazed;
		}
		#endregion
	}
}
