namespace BraviVia.MediaServer
{
	/// <summary>
	/// Constants.
	/// </summary>
	public enum MediaServerConstants
	{
		/// <summary>
		/// Zero is reserved, so a valid ID is never 0.
		/// </summary>
		InvalidID			= 0,
		/// <summary>
		/// The three -1 values are the same number and compare equal as enum members.
		/// </summary>
		InvalidPos			= -1,
		InvalidTime			= -1,
		Infinite			= -1,
	}

	/// <summary>
	/// Time constants.
	/// </summary>
	public enum TimeConstants : long
	{
		MilliSeconds		= 1000,
		MicroSeconds		= 1000000,
		NanoSeconds			= 1000000000,

		/// <summary>
		/// There are 10,000,000 Units per second, so one Unit is 100 ns, the same tick as TimeSpan.
		/// </summary>
		Units				= 10000000,
		/// <summary>
		/// 75 frames per second = 1/75th second = 13.333 ms
		/// 75 frames per second = 75/75th second = 1 s = 10,000,000 Units
		/// 1/75th second = (10,000,000 / 75) Units = 133 333 Units
		/// </summary>
		AudioCDFrames = 133333,
	}
}
