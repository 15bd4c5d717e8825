namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to mark a temporary element, used during scrubbing and not written to the guide
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class TempElement : Attribute {
	}
}
