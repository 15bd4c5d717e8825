namespace BraneRen {
	using System;

	/// <summary>
	/// Attribute to mark a property that holds an episode list
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public sealed class IsEpisodeList : Attribute {
	}
}
