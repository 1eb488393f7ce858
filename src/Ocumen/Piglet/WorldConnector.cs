/*
 * Opens a native connection to recorded data from a single file, from a multiple-files handle or
 * from a network address, and answers queries about its readiness and versions. Each static
 * factory builds a blank instance and has the native side fill its _context, throwing
 * InteropException on any error other than Success. Every later method passes that handle back to
 * the native side. Context exposes the handle, and its IntPtr type matches the parameter of
 * WorldReader.FromConnector.
 */
namespace Ocumen.Piglet
{
    using Tobii.XR.Common;

    using System;

    public class WorldConnector : IDisposable
    {
        public static WorldConnector FromFile(string uri)
        {
            var new_instance = new WorldConnector();

            Error error = Interop.world_connector_from_file(ref new_instance._context, uri);

            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        /// <summary>
        /// sources is a raw native handle of the type MultipleFiles.Context returns; nothing in
        /// this class disposes the object that handle came from, so that stays the caller's job.
        /// </summary>
        public static WorldConnector FromMultipleFiles(System.IntPtr sources)
        {
            var new_instance = new WorldConnector();

            Error error = Interop.world_connector_from_multiple_files(ref new_instance._context, sources);

            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        public static WorldConnector FromNetwork(string uri, string mirror_copy)
        {
            var new_instance = new WorldConnector();

            Error error = Interop.world_connector_from_network(ref new_instance._context, uri, mirror_copy);

            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }

            return new_instance;
        }

        public void Dispose()
        {
            Error error = Interop.world_connector_destroy(ref _context);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// ConnectionState, AppVersion and StreamVersion fill their out argument through the native
        /// call and throw when it reports an error, so a caller never continues with the result of
        /// a failed query.
        /// </summary>
        public void ConnectionState(out ConnectionReadyState ready_state)
        {
            Error error = Interop.world_connector_connection_state(_context, out ready_state);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void AppVersion(out Version version)
        {
            Error error = Interop.world_connector_app_version(_context, out version);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        public void StreamVersion(out Version version)
        {
            Error error = Interop.world_connector_stream_version(_context, out version);
            if (error != Error.Success)
            {
                throw new InteropException<Error>(error);
            }
        }

        /// <summary>
        /// Returns nothing: incompatibility surfaces only as an InteropException carrying the
        /// native error code, so callers test it with try/catch rather than a return value.
        /// </summary>
        public void CheckCompatible()
        {
            Error error = Interop.world_connector_check_compatible(_context);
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

        private WorldConnector() { }

        private IntPtr _context = IntPtr.Zero;
    }
}
