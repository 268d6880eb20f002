/*
 * Wraps a chamfer cylinder collision shape from the Newton physics API and keeps its radius and
 * length for reading back. The public constructors create a new native shape, with or without an
 * offset matrix, and store the sizes passed in. The internal constructor wraps an existing handle
 * and reads the sizes from that shape's info record.
 */
using System;
using Microsoft.Xna.Framework;

namespace Ngd4Xna
{
    public class NGDChamferCylinder : NGDCollisionBase
    {
        float mRadius = 0f;
        float mLength = 0f;

        internal NGDChamferCylinder(NGDWorld world, IntPtr handle)
            : base(world, handle)
        {
            NewtonAPI.NewtonCollisionInfoRecord i = new NewtonAPI.NewtonCollisionInfoRecord();
            NGDCollisionBase.GetInfo(handle, ref i);

            // Sizes are read only when the handle reports the chamfer cylinder type. Any other
            // type leaves both at 0.
            if (i.m_collisionType == (int)NGDCollisionType.NGD_SHAPE_CHAMFERCYLINDER)
            {
                mRadius = i.m_chamferCylinder.m_r;
                mLength = i.m_chamferCylinder.m_height;
            }
        }

        public NGDChamferCylinder(NGDWorld world, float radius, float length)
            : base(world, NewtonAPI.NewtonCreateChamferCylinder(world.Handle, radius, length, null))
        {
            mRadius = radius;
            mLength = length;
        }

        /// <summary>
        /// The offset matrix goes both to the native creation call and to the base class.
        /// </summary>
        public NGDChamferCylinder(NGDWorld world, float radius, float length, Matrix offsetMatrix)
            : base(world, NewtonAPI.NewtonCreateChamferCylinder2(world.Handle, radius, length, ref offsetMatrix), offsetMatrix)
        {
            mRadius = radius;
            mLength = length;
        }

        //=================================================================================
        // Accessors
        //=================================================================================
        public float Radius
        {
            get
            {
                return mRadius;
            }
        }

        public float Length
        {
            get
            {
                return mLength;
            }
        }
    }
}
