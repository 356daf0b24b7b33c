/*
 * Holds a local and remote version and a user conflict callback. StaticInvoke runs that callback
 * from an untyped state object and hands the resulting task to Conclude. Dispose frees the native
 * resolution function if one is held.
 */
using System;
using System.Threading.Tasks;

namespace CloudFsInterop;

internal partial class ConflictCallbackCapture : IDisposable
{
	private SyveTro.CCFSCloudStorageVersion _localVersion;

	private SyveTro.CCFSCloudStorageVersion _remoteVersion;

	private SyveTro.CCFSCloudFileContext.ConflictCallback _userCallback;

	private unsafe std.ResolutionFunction* _resolutionCallback;

	private unsafe void ReleaseResolutionCallback()
	{
		std.ResolutionFunction* resolutionCallback = _resolutionCallback;
		if (resolutionCallback != null)
		{
			// The function is destroyed first, and its 64-byte block is then deleted.
			NativeModule.DestroyResolutionFunction((std.ResolutionFunctionBase*)resolutionCallback);
			NativeModule.delete((void*)resolutionCallback, 64ul);
		}
		GC.KeepAlive(this);
	}

	/// <summary>
	/// A state of any other type throws InvalidCastException.
	/// </summary>
	public static void StaticInvoke(object state)
	{
		((ConflictCallbackCapture)state).Invoke();
	}

	private void Invoke()
	{
		// Conclude runs once the task finishes, whether it succeeded, faulted or was canceled.
		_userCallback.Invoke(_localVersion, _remoteVersion).ContinueWith(new Action<Task<SyveTro.CCFSCloudStorageVersion>>(Conclude));
		GC.KeepAlive(this);
	}

	protected virtual void Dispose(bool disposing)
	{
		// Only the disposing path releases the native function.
		if (disposing)
		{
			ReleaseResolutionCallback();
		}
	}

	public void Dispose()
	{
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}
}
