namespace BraviVia.MediaServer
{
	#region MediaDatabaseAPI Events

	/// <summary>
	/// A delegate to a MediaServerShutdown event handler.
	/// </summary>
	/// <remarks>
	/// Event is fired when the media server is shutting down.
	/// It might be useful to disconnect from the media database at this point.
	/// </remarks>
	public delegate void MediaServerShutdown();

	/// <summary>
	/// A delegate to MediaServerRestarted event handler.
	/// </summary>
	/// <remarks>
	/// Event is fired right after the media server had been shut down and started again.
	/// It might be useful to (re-)connect to the media database at this point.
	/// </remarks>
	public delegate void MediaServerRestarted();

	/// <summary>
	/// A delegate to workflow state changed event handler.
	/// </summary>
	public delegate void WorkflowStateChangedEH(WorkflowStates newState);

	/// <summary>
	/// A delegate to setting changed event handler.
	/// </summary>
	public delegate void SettingsChangedEH(object sender);

	#endregion MediaDatabaseAPI Events
}
