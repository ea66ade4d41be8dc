/*
 * Client playback profile flags: the low 28 bits mark clients, and the top bits hold one speed
 * value.
 */
using System;

namespace BraviVia.MediaServer
{
	/// <summary>
	/// Types for client playback profiles.
	/// </summary>
	[Flags]
	public enum ProfileFlags
	{
		Clear					= 0,

		Showcenter1				= 1,
		Showcenter2				= 2,
		MediaManager			= 0x0010,
		MediaCenter				= 0x0020,
		Any						= 0x0FFFFFFF,

		/// <summary>
		/// Speeds are numbered values, not single bits: Speed_3Mb equals Speed_Below1Mb |
		/// Speed_1Mb.
		/// </summary>
		Speed_Below1Mb			= 0x10000000,
		Speed_1Mb				= 0x20000000,
		Speed_3Mb				= 0x30000000,
		Speed_6Mb				= 0x40000000,
		Speed_10Mb				= 0x50000000,
		Speed_50Mb				= 0x60000000,
		Speed_100Mb				= 0x70000000,
	}
}
