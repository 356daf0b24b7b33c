/*
 * Holds the local and remote versions and a user conflict callback so that StaticInvoke, given the
 * instance as an untyped state object, can run the callback and chain Conclude onto the task it
 * returns. Disposal releases the native resolution callback pointer.
 */
using System;
using System.Runtime.InteropServices;
using AcCloudFsMgd;

namespace AcCloudFsMgd
{
    internal partial class ConflictCallbackCapture : IDisposable
    {
        private CCFSCloudStorageVersion _localVersion;

        private CCFSCloudStorageVersion _remoteVersion;

        private CCFSCloudFileContext.ConflictCallback _userCallback;

        private unsafe std.eb* _resolutionCallback;

        private unsafe void DestroyResolutionCallback()
        {
            std.eb* resolutionCallback = _resolutionCallback;
            // Skips the release when no native callback object is held.
            if (resolutionCallback != null)
            {
                Module1.fbd((std.ep*)resolutionCallback);
                Module1.delete((void*)resolutionCallback, 64uL);
            }
        }

        /// <summary>
        /// The state argument must be a ConflictCallbackCapture, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public static void StaticInvoke(object state)
        {
            ((ConflictCallbackCapture)state).Invoke();
        }

        private void Invoke()
        {
            _userCallback(_localVersion, _remoteVersion).ContinueWith(Conclude);
        }

        /// <summary>
        /// Only the disposing path frees the native object; when disposing is false, nothing is
        /// released.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DestroyResolutionCallback();
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
