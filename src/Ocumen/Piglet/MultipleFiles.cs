/*
 * Wraps a native handle for a set of source files. New has the native side create that handle into
 * _context, and AddFile appends sources to it. Context passes the raw handle to IntPtr parameters,
 * such as the one on WorldConnector.FromMultipleFiles. Any native error other than Success becomes
 * an InteropException, and the handle is released only through Dispose.
 */
namespace Ocumen.Piglet
{
    using Tobii.XR.Common;

    using System;

    public class MultipleFiles : IDisposable
    {
        public static MultipleFiles New()
        {
            var new_instance = new MultipleFiles();

            Error error = Ocumen.Piglet.Interop.multiple_files_new(ref new_instance._context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        public void Dispose()
        {
            var error = Interop.multiple_files_destroy(ref _context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void AddFile(string source)
        {
            Error error = Interop.multiple_files_add_file(_context, source);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public IntPtr Context
        {
            get
            {
                return _context;
            }
        }

        private MultipleFiles() { }

        private IntPtr _context = IntPtr.Zero;
    }
}
