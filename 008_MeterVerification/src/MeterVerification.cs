namespace MeterVerification
{
    /// <summary>
    /// Each state has an explicit number, and changing one changes every integer cast of it.
    /// </summary>
    public enum MVState
    {
        Idle = 0,
		Started = 1,
		InProgress = 2,
		Completed = 3,
		Passed = 4,
		Failed = 5,
		ManualAbort = 6,
		DeviceAbort = 7,
		DeviceAbortAtStart = 8,
    }

    /// <summary>
    /// Represents a method that handles each mv finish event
    /// </summary>
    public delegate void FinishMethodEventHandler(object sender, SOLRELIO.UI.IMethodPage currentPage);
}
