/*
 * Adds XNA math helpers: a component-wise, tolerance-based quaternion comparison and a conversion
 * from quaternion to Euler angles in degrees (pitch in X, yaw in Y, roll in Z). The conversion
 * handles the two gimbal-lock poles separately. It then rebuilds a quaternion from the angles, and
 * if that equals the negated input it shifts pitch, then yaw if still needed, by a full turn.
 */
using Microsoft.Xna.Framework;
using System;

namespace CraftStudioCommon.Xna
{
    /// <summary>
    /// Provides some extensions to the XNA framework classes.
    /// </summary>
    public static class XNAExtensions
    {
        /// <summary>
        /// Each component difference must be strictly below this value.
        /// </summary>
        public static float Epsilon = 0.00000001f;

        /// <summary>
        /// The comparison is component-wise, so q and -q compare unequal although they give the
        /// same rotation; ToEulerAngles uses that to detect a negated result.
        /// </summary>
        public static bool Equals(ref Quaternion a, ref Quaternion b)
        {
            return
                Math.Abs(a.X - b.X) < Epsilon &&
                Math.Abs(a.Y - b.Y) < Epsilon &&
                Math.Abs(a.Z - b.Z) < Epsilon &&
                Math.Abs(a.W - b.W) < Epsilon;
        }

        public static Vector3 ToEulerAngles(this Quaternion q)
        {
            var euler = new Vector3();

            var q2 = q.X*q.X;
            var q3 = q.Y*q.Y;
            var q4 = q.Z*q.Z;
            var q5 = q.W*q.W;
            var magnitude = q2 + q3 + q4 + q5;
            // The pole test compares heading with the squared magnitude, so at the poles heading
            // is about ±0.5 times magnitude.
            var heading = q.X*q.W - q.Y*q.Z;

            // Near a pole, pitch is fixed at ±π/2, roll is set to 0, and yaw takes the whole
            // remaining rotation.
            if (heading > 0.4999999f*magnitude)
            {
                euler.X = 1.57079637f; // pitch = pi/2
                euler.Y = 2f*(float)Math.Atan2(q.Y, q.W); // yaw
                euler.Z = 0;
            }
            else if (heading < -0.4999999f*magnitude)
            {
                euler.X = -1.57079637f; // pitch = -pi/2
                euler.Y = 2f*(float)Math.Atan2(q.Y, q.W); // yaw
                euler.Z = 0;
            }
            else
            {
                var x1 = 2f*(q.X*q.Z + q.Y*q.W);
                var y1 = 1f - 2f*(q3 + q2);
                var x2 = 2f*(q.X*q.Y + q.Z*q.W);
                var y2 = 1f - 2f*(q2 + q4);

                // Asin(2*heading) is not divided by the magnitude, so this step expects a unit
                // quaternion.
                euler.X = (float)Math.Asin(2f*heading); // pitch 
                euler.Y = (float)Math.Atan2(x1, y1); // yaw
                euler.Z = (float)Math.Atan2(x2, y2); // roll
            }

            // Check if the calculated combined rotation is the negation of the original one.
            var negQ = -q;
            Quaternion calcQ;
            // CreateFromYawPitchRoll takes yaw, pitch, roll in that order, which is why Y, X, Z
            // are passed.
            Quaternion.CreateFromYawPitchRoll(euler.Y, euler.X, euler.Z, out calcQ);
            if (Equals(ref negQ, ref calcQ))
            {
                // Opposite sign, so alters resulting semi-circle
                if (euler.X < 0)
                {
                    // Adding or subtracting 2π to an angle shifts its half angle by π, which
                    // negates the rebuilt quaternion and flips it back to the input's sign.
                    euler.X = euler.X + (float)Math.PI * 2;
                }
                else
                {
                    euler.X = euler.X - (float)Math.PI * 2;
                }
                Quaternion.CreateFromYawPitchRoll(euler.Y, euler.X, euler.Z, out calcQ);
                // If pitch alone did not restore the sign, yaw is shifted by a full turn as well.
                if (Equals(ref negQ, ref calcQ))
                {
                    if (euler.Y < 0)
                    {
                        euler.Y = euler.Y + (float)Math.PI * 2;
                    }
                    else
                    {
                        euler.Y = euler.Y - (float)Math.PI * 2;
                    }
                }
            }

            // Angles are computed in radians and returned in degrees.
            euler.X = MathHelper.ToDegrees(euler.X);
            euler.Y = MathHelper.ToDegrees(euler.Y);
            euler.Z = MathHelper.ToDegrees(euler.Z);

            return euler;
        }
    }
}
