/*
 * Creates an up-vector constraint on a single body and exposes its pin direction, which is read
 * from or written to the engine on every access.
 */
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
	public class NGDUpVectorJoint : NGDJointBase
	{
		public NGDUpVectorJoint(
			NGDWorld world,
			Vector3 pinDir,
			NGDBody body) : base(world, NewtonAPI.NewtonConstraintCreateUpVector(world.Handle, ref pinDir, body.Handle), body, null)
		{
		}
		public Vector3 PinDir
		{
			get
			{
				Vector3 pinDir = Vector3.Zero;
				NewtonAPI.NewtonUpVectorGetPin(Handle,  ref pinDir);
				return pinDir;
			}
			set
			{
				NewtonAPI.NewtonUpVectorSetPin(Handle,  ref value);
			}
		}
	}
}
