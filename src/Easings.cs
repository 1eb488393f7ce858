/// <summary>
/// Easing functions that map a progress in [0, 1] to an eased progress.
/// </summary>
public static class Easings
{
        /// <summary>
        /// Starts fast and slows down towards the end: y = -x * (x - 2).
        /// </summary>
        public static float QuadraticEaseOut(float p)
        {
                return -(p * (p - 2f));
        }
}
