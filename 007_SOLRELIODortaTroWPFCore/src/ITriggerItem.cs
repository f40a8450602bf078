namespace SOLRELIO.DortaTro.WPFCore
{
	/// <summary>
	/// gives a restriciton on startdate, enddate and trigger time
	/// for a certain task. This is done in the TriggerSettings
	/// class.
	/// <seealso cref="TriggerSettings"/>
	/// </summary>
	public interface ITriggerItem
	{
		/// <summary>
		/// Gets or sets the tag.
		/// </summary>
		/// <value>The tag.</value>
		object Tag { get; set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="ITriggerItem"/> is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets the start date.
		/// </summary>
		/// <value>The start date.</value>
		string XMLStartDate { get; set; }

		/// <summary>
		/// The End Time Set to start.
		/// </summary>
		/// <value>The end date.</value>
		string XMLEndDate { get; set; }

		/// <summary>
		/// The time during the day that is reoccuring
		/// </summary>
		/// <value>The trigger time.</value>
		string XMLTriggerTime { get; set; }
	}
}
