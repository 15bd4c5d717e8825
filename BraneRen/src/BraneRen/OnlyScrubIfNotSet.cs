namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to scrub a property only when it has no value yet
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class OnlyScrubIfNotSet : Attribute {
	}
}
