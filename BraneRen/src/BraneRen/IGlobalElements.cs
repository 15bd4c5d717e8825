/*
 * Generic interface exposing nine read-only properties, temp_1 through temp_9, each of the type
 * parameter T.
 */
namespace BraneRen
{
    using BraneRen;

    interface IGlobalElements<T>
    {

        T temp_1 { get; }

        T temp_2 { get; }

        T temp_3 { get; }

        T temp_4 { get; }

        T temp_5 { get; }

        T temp_6 { get; }

        T temp_7 { get; }

        T temp_8 { get; }

        T temp_9 { get; }
    }
}
