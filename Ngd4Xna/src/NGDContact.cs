/*
 * Resolves a native contact to the material pair event registered for its pair of materials, then
 * points that event at the contact's current material handle, so callers see that contact's
 * material.
 */
using System;

namespace Ngd4Xna
{
    /// <summary>
    /// Provides access to a contact joints NGDMaterialPairEvent.
    /// </summary>
    public class NGDContact
    {
        private IntPtr mHandle;

        internal NGDContact(IntPtr handle)
        {
            mHandle = handle;
        }

        internal IntPtr Handle
        {
            get { return mHandle; }
        }

        /// <summary>
        /// Returns the contact joints NGDMaterialPairEvent
        /// </summary>
        public NGDMaterialPairEvent GetMaterialPairEvent()
        {
            IntPtr materialHandle = NewtonAPI.NewtonContactGetMaterial(Handle);
            IntPtr materialPairHandle = NewtonAPI.NewtonMaterialGetMaterialPairUserData(materialHandle);
            NGDMaterialPairEvent materialPairEvent = NGDMaterialPairEvent.InstanceOf(materialPairHandle);
            // The event object is shared by the whole material pair, so its Handle is reset to
            // this contact's material on every call.
            materialPairEvent.Handle = materialHandle;
            return materialPairEvent;
        }
    }
}
