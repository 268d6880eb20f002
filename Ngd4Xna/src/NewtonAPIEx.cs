/*
 * Binds a native debug-callback registration for static tree collisions, delivering vertex lists
 * as XNA Vector3 arrays.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	class NewtonAPIEx
	{
		/// <summary>
		/// SizeParamIndex = 2 sizes the marshalled vertex array from vertexCount; Cdecl must match
		/// the native caller's convention.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void NewtonExTreeCollisionCallback(IntPtr newtonBodyWithTreeCollision, IntPtr newtonBody, int vertexCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] Vector3[] vertex, IntPtr indexArray);

		[DllImport("NewtonEx.dll")]
		public static extern void NewtonStaticCollisionSetDebugCallback (IntPtr treeCollision, NewtonExTreeCollisionCallback userCallback);
	}
}
