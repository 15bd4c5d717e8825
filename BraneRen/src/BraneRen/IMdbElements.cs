/*
 * Declares the MDB element names as properties of a generic type T; several names, such as title,
 * actor and description, also appear in IElements.
 */
namespace BraneRen
{
	/// <summary>
	/// Specific MDB-Elements
	/// </summary>
	/// <typeparam name="T"></typeparam>
	interface IMdbElements<T>
	{

		[OnlyScrubIfNotSet]
		T title { get; }

		[OnlyScrubIfNotSet]
		T subtitle { get; }

		/// <summary>
		/// episodetitlelist and episodenumlist are the only members marked IsEpisodeList, and both
		/// are also OnlyScrubIfNotSet.
		/// </summary>
		[OnlyScrubIfNotSet]
		[IsEpisodeList]
		T episodetitlelist { get; }

		[OnlyScrubIfNotSet]
		T episode_id { get; }

		[OnlyScrubIfNotSet]
		[IsEpisodeList]
		T episodenumlist { get; }

		/// <summary>
		/// episode, unlike its neighbours, has no OnlyScrubIfNotSet mark.
		/// </summary>
		T episode { get; }

		[OnlyScrubIfNotSet]
		T productiondate { get; }

		[OnlyScrubIfNotSet]
		T actor { get; }

		[OnlyScrubIfNotSet]
		T director { get; }

		/// <summary>
		/// From starrating through category, no member is marked OnlyScrubIfNotSet.
		/// </summary>
		T starrating { get; }

		T starratingvotes { get; }

		T commentsummary { get; }

		T review { get; }

		T plot { get; }

		T description { get; }

		T showicon { get; }

		T category { get; }

		/// <summary>
		/// Unlike the programme set, these temp elements carry no EnablePrevious attribute.
		/// </summary>
		[TempElement]
		T temp_1 { get; }

		[TempElement]
		T temp_2 { get; }

		[TempElement]
		T temp_3 { get; }

		[TempElement]
		T temp_4 { get; }

		[TempElement]
		T temp_5 { get; }

		[TempElement]
		T temp_6 { get; }

		[TempElement]
		T temp_7 { get; }

		[TempElement]
		T temp_8 { get; }

		[TempElement]
		T temp_9 { get; }
	}
}
