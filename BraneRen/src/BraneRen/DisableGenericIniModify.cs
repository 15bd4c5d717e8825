namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to disable INI file modification for a property
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class DisableGenericIniModify : Attribute {
	}
}
