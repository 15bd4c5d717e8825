namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to mark a property that takes one value only, a second scrubbed value is not added
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class SingleElement : Attribute {
	}
}
