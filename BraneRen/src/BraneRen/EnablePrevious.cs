namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to let a property take the value of the previous show when the scrub finds none
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class EnablePrevious : Attribute {
	}
}
