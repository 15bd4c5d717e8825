namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to enable INI file modification for a property
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class EnableGenericIniModify : Attribute {
	}
}
