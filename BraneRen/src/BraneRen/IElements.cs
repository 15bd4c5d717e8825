
/*
 * Declares each programme element name as a property of a generic type T, so an implementing type
 * can map every element to a value of its chosen type. Attributes flag elements for handling done
 * elsewhere.
 */
namespace BraneRen
{
	/// <summary>
	/// Basic program elements
	/// </summary>
	interface IElements<T>
	{

		/// <summary>
		/// Only title and titleoriginal carry SingleElement.
		/// </summary>
		[SingleElement]
		T title { get; }

		[SingleElement]
		T titleoriginal { get; }

		/// <summary>
		/// titlelanguage is the only member marked DisableGenericIniModify, and it has no other
		/// attribute.
		/// </summary>
		[DisableGenericIniModify]
		T titlelanguage { get; }

		/// <summary>
		/// The members from here through country carry no attributes.
		/// </summary>
		T showicon { get; }

		T director { get; }

		T actor { get; }

		T presenter { get; }

		T producer { get; }

		T writer { get; }

		T composer { get; }

		T commentator { get; }

		T rating { get; }

		T ratingicon { get; }

		T subtitle { get; }

		/// <summary>
		/// description is the only writable member here.
		/// </summary>
		T description { get; set; }

		T category { get; }

		T productiondate { get; }

		T starrating { get; }

		T episode { get; }

		T videoaspect { get; }

		T videoquality { get; }

		T subtitles { get; }

		T premiere { get; }

		T previousshown { get; }

		T url { get; }

		T country { get; }

		/// <summary>
		/// The nine temp elements carry both EnablePrevious and TempElement attributes.
		/// </summary>
		[EnablePrevious]
		[TempElement]
		T temp_1 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_2 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_3 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_4 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_5 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_6 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_7 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_8 { get; }

		[EnablePrevious]
		[TempElement]
		T temp_9 { get; }

	}
}
