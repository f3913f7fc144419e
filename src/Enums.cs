using System;

namespace Circuit
{
	/// <summary>
	/// Categories combine as bits, and All is the five together, 31.
	/// </summary>
	[Flags]
	public enum LibraryCategory
	{
		None = 0,
		Source = 1,
		Analog = 2,
		Silicon = 4,
		Digital = 8,
		Circuit = 16,
		All = Source | Analog | Silicon | Digital | Circuit
	}

	public enum ScopeTrackRetentionPolicy
	{
		Deactivated,
		AutoAdded,
		Permanent,
		/// <summary>
		/// A kept copy of an earlier trace, drawn light gray.
		/// </summary>
		History
	}

	public enum ScopeTriggerEvent
	{
		RisingEdge = 0x1,
		FallingEdge = 0x2
	}
}
