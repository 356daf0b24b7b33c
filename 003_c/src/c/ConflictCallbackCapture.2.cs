/*
 * Holds a local and a remote CCFSCloudStorageVersion, a user conflict callback and a native
 * pointer. StaticInvoke takes an untyped state object, casts it back and runs Invoke. Invoke
 * passes both versions to the callback and queues Conclude on the task it returns. Dispose(true)
 * frees the native callback object.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using SyveTro;

namespace c
{
	internal partial class ConflictCallbackCapture : IDisposable
	{
		private CCFSCloudStorageVersion _localVersion;

		private CCFSCloudStorageVersion _remoteVersion;

		private CCFSCloudFileContext.ConflictCallback _userCallback;

		private unsafe std.ei* _resolutionCallback;

		private unsafe void ReleaseResolutionCallback()
		{
			std.ei* ptr = _resolutionCallback;
			if (ptr != null)
			{
				Module1.awz((std.ej*)ptr);
				// awz gets the pointer before delete frees 64 bytes there, so that call runs while
				// the memory is still valid.
				Module1.delete(ptr, 64ul);
			}
			GC.KeepAlive(this);
		}

		public static void StaticInvoke(object state)
		{
			((ConflictCallbackCapture)state).Invoke();
		}

		private void Invoke()
		{
			Task<CCFSCloudStorageVersion> task = _userCallback(_localVersion, _remoteVersion);
			Action<Task<CCFSCloudStorageVersion>> continuationAction = Conclude;
			task.ContinueWith(continuationAction);
			GC.KeepAlive(this);
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseResolutionCallback();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
