using System;

namespace Tobii.Ocumen.Common
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Cycles in declaration order, wrapping the last value to the first.
        /// </summary>
        public static T Next<T>(this T src) where T : struct
        {
            if (!typeof(T).IsEnum) throw new ArgumentException(String.Format("Argument {0} is not an Enum", typeof(T).FullName));

            T[] Arr = (T[])Enum.GetValues(src.GetType());
            // A value not defined in the enum gives index -1, so the first value is returned.
            int j = Array.IndexOf<T>(Arr, src) + 1;
            return (Arr.Length == j) ? Arr[0] : Arr[j];
        }
    }
}
