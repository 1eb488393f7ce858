/*
 * Exception that carries a typed error value, which is also formatted into its message.
 */
using System;

namespace Tobii.XR.Common
{
    public class InteropException<T> : Exception
    {
        public T Error { get; private set; }
        public InteropException(T error) : base($"Something went wrong: {error}")
        {
            Error = error;
        }
    }
}
