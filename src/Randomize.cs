/*
 * Static helpers driven by a caller-supplied System.Random. They return shuffled copies of lists
 * and arrays, leaving the input order unchanged, and floats drawn from 100 evenly spaced steps.
 */
using System;
using System.Collections.Generic;
using Random = System.Random;

public static class Randomize
{
        /// <summary>
        /// Randomizes a list using the Knuth shuffle algorithm.
        /// </summary>
        public static List<T> List<T>(List<T> list, Random random)
        {
                // A null list throws here, while an empty or one-item list comes back as an
                // unshuffled copy.
                var newList = new List<T>(list.Count);
                foreach (T t in list)
                {
                        newList.Add(t);
                }                
                
                int n = newList.Count;
                while (n > 1) {
                        // Next(0, n) already lies in 0..n-1, so the modulo leaves it unchanged.
                        // For 3 items, one of slots 0–2 moves into slot 2, then one of slots 0–1
                        // moves into slot 1.
                        int k = (random.Next(0, n) % n);
                        n--;
                        T value = newList[k];
                        newList[k] = newList[n];
                        newList[n] = value;
                }
                return newList;
        }

        /// <summary>
        /// Randomizes an array using the Knuth shuffle algorithm.
        /// </summary>
        public static T[] Array<T>(T[] array, Random random)
        {
                var newArray = new T[array.Length];
                for (int i = 0; i < array.Length; i++)
                {
                        newArray[i] = array[i];
                }
                
                int n = newArray.Length;
                while (n > 1) {
                        int k = (random.Next(0, n) % n);
                        n--;
                        T value = newArray[k];
                        newArray[k] = newArray[n];
                        newArray[n] = value;
                }
                return newArray;
        }

        public static float NormalizedValue(Random rand)
        {
                // Next(0, 100) gives 0..99, so the result runs from 0.00 to 0.99 in steps of 0.01
                // and never reaches 1.
                return rand.Next(0, 100) / 100f;
        }

        public static float Range(Random rand, float min, float max)
        {
                var val = NormalizedValue(rand);
                var range = max - min;
                // Max is never reached. If min > max, results count down, so Range(r, 4, 2) gives
                // values from 4 down to 2.02.
                return min + val * range;
        }
}
