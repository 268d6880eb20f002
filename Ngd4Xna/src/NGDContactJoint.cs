using System;

namespace Ngd4Xna
{
	/// <summary>
	/// The contact joint between two touching bodies; it hands out its contacts.
	/// </summary>
	public class NGDContactJoint
	{
		private IntPtr mHandle;

		internal NGDContactJoint(IntPtr handle)
		{
			mHandle = handle;
		}

		/// <summary>
		/// Zero past the end of a body's contact-joint list.
		/// </summary>
		public IntPtr Handle
		{
			get { return mHandle; }
		}

		/// <summary>
		/// Returns null when the joint holds no contact.
		/// </summary>
		public NGDContact GetFirstContact()
		{
			return Wrap(NewtonAPI.NewtonContactJointGetFirstContact(Handle));
		}

		/// <summary>
		/// Returns null after the last contact.
		/// </summary>
		public NGDContact GetNextContact(NGDContact contact)
		{
			return Wrap(NewtonAPI.NewtonContactJointGetNextContact(Handle, contact.Handle));
		}

		private static NGDContact Wrap(IntPtr contact)
		{
			if (contact == IntPtr.Zero)
				return null;
			return new NGDContact(contact);
		}
	}
}
