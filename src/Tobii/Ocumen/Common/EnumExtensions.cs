/*
 * Adds Next to any enum value: it returns the value that follows in Enum.GetValues order and wraps
 * from the last value back to the first.
 */
using System;

namespace Tobii.Ocumen.Common
{
    public static class EnumExtensions
    {
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

            T[] values = (T[])Enum.GetValues(src.GetType());
            int nextIndex = Array.IndexOf<T>(values, src) + 1;
            return (values.Length == nextIndex) ? values[0] : values[nextIndex];
        }
    }
}
