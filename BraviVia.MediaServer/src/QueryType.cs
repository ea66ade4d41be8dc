namespace BraviVia.MediaServer
{
	/// <summary>
	/// Query types.
	/// </summary>
	internal enum QueryType
	{
		/// <summary>
		/// The default value is Insert, because it is 0.
		/// </summary>
		Insert,
		Update,
	}
}
