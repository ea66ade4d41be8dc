namespace BraviVia.MediaServer
{
	/// <summary>
	/// The workflow states.
	/// </summary>
	public enum WorkflowStates
	{
		/// <summary>
		/// Worflow state is stopped.
		/// </summary>
		Stopped = 0,

		/// <summary>
		/// Worflow state is paused.
		/// </summary>
		Paused,

		/// <summary>
		/// Worflow state is running.
		/// </summary>
		Running,
	}
}
