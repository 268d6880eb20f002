/*
 * Constrains two bodies so they can only slide along one shared axis. Each step, SubmitConstraint
 * rebuilds both joint frames in world space and adds five linear rows, which leave translation
 * along the frames' Forward axis as the only free motion. When travel leaves the Min/Max range it
 * adds a sixth row. Distance reports the last measured travel, and it is updated only while limits
 * are enabled.
 */
using Microsoft.Xna.Framework;
namespace Ngd4Xna.CustomJoints
{
    public class NGDSlider2 : NGDCustomJointBase
    {
        private float mDistance = 0;

        public bool EnableLimits = false;
        public float MinDistance = -1.0f;
        public float MaxDistance = 1.0f;

        public NGDSlider2(NGDWorld world, Vector3 pivotPoint, Vector3 pinDir, NGDBody childBody, NGDBody parentBody)
            : base(world, 6, childBody, parentBody)
        {
            CalculateLocalMatrix(pivotPoint, pinDir, ref LocalMatrix0, ref LocalMatrix1);
        }

        public override void GetInfo(ref NGDJointRecord info)
        {
        }

        public float Distance
        {
            get { return mDistance; }
        }

        protected override void SubmitConstraint(float timestep, int threadIndex)
        {
            Matrix matrix0 = Matrix.Identity;
            Matrix matrix1 = Matrix.Identity;

            CalculateGlobalMatrix(LocalMatrix0, LocalMatrix1, ref matrix0, ref matrix1);

            Vector3 p0 = matrix0.Translation;
            // p1 is p0 projected onto the line through matrix1's origin along matrix1.Forward, so
            // the Up and Right rows pull p0 onto the slide line without resisting motion along it.
            Vector3 p1 = Vector3.Add(matrix1.Translation, Vector3.Multiply(matrix1.Forward,Vector3.Dot(Vector3.Subtract(p0, matrix1.Translation), matrix1.Forward)));

            AddLinearRow(p0, p1, matrix0.Up);
            AddLinearRow(p0, p1, matrix0.Right);


            // Repeating the Up and Right rows at points 50 units along Forward removes rotation
            // about Up and Right. The single Right row at points 50 units along Up removes roll
            // about Forward.
            Vector3 q0 = Vector3.Add(p0, Vector3.Multiply(matrix0.Forward, 50));
            Vector3 q1 = Vector3.Add(p1, Vector3.Multiply(matrix1.Forward, 50));
            AddLinearRow(q0, q1, matrix0.Up);
            AddLinearRow(q0, q1, matrix0.Right);

            Vector3 r0 = Vector3.Add(p0, Vector3.Multiply(matrix0.Up, 50));
            Vector3 r1 = Vector3.Add(p1, Vector3.Multiply(matrix1.Up, 50));
            AddLinearRow(r0, r1, matrix0.Right);

            if (EnableLimits)
            {
                // Example: if matrix0's origin lies 1.5 units along its Forward from matrix1's
                // origin, mDistance is 1.5. That is above the default MaxDistance of 1, so the
                // upper branch adds a stop row.
                mDistance =Vector3.Dot(Vector3.Subtract(matrix0.Translation ,matrix1.Translation) , matrix0.Forward);

                if (mDistance < MinDistance)
                {
                    // Both points are the same, so the row carries no position error. The zero
                    // friction bound limits the row's force on one side, so it acts as a one-sided
                    // stop rather than a lock.
                    AddLinearRow(matrix0.Translation, matrix0.Translation, matrix0.Forward);
                    SetRowMinimumFriction(0);
                }
                else if (mDistance > MaxDistance)
                {
                    AddLinearRow(matrix0.Translation, matrix0.Translation, matrix0.Forward);
                    SetRowMaximumFriction(0);
                }
            }
            else
                mDistance = 0;
        }
    }
}
