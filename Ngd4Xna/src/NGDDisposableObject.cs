using System;

namespace Ngd4Xna
{
	/// <summary>
	/// Base of the wrappers that own a native handle. The handle is released once, by Dispose or
	/// by a subclass finalizer, whichever comes first.
	/// </summary>
	public abstract class NGDDisposableObject : IDisposable
	{
		IntPtr mHandle;

		/// <summary>
		/// Set once the native handle is gone; the engine's destructor callbacks may set it too.
		/// </summary>
		protected bool disposed = false;

		protected NGDDisposableObject(IntPtr handle)
		{
			mHandle = handle;
		}

		public IntPtr Handle
		{
			get { return mHandle; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected void Dispose(bool userInvoked)
		{
			if (disposed)
				return;
			disposed = true;
			ReleaseHandle(userInvoked);
		}

		protected abstract void ReleaseHandle(bool userInvoked);
	}
}
