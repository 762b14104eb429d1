/*
 * Static vector, quaternion and matrix routines for the physics code: turning directions and
 * rotations into euler angles (pitch in X, yaw in Y, roll in Z), component-wise products, scaled
 * accumulation, skew-symmetric and inertia-tensor matrices, and tolerance comparisons.
 * QuaternionToEuler builds on AngleTo and ArcTanAngle, and SetBlockInertiaTensor builds on
 * ComponentProduct and SetInertiaTensorCoeffs. Matrices follow the XNA row-vector layout, so a
 * transform reads v·M. No state is shared between calls; the only member data is the tolerance
 * constant.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Calvovio.EvPhysics;
using Calvovio.EvHelpers;

namespace Calvovio.EvHelpers 
{
    public class EvMathHelper
    {
        /// <summary>
        /// Tolerance for IsEqualWithEpsilon; two values closer than this count as equal.
        /// </summary>
        public const float MATH_EPSILON = 0.001f;

        // Converts a direction into euler angles
        public static Vector3 AngleTo(Vector3 from, Vector3 location)
        {
            Vector3 angle = new Vector3();
            // The two points must differ, since a zero-length difference has no direction to
            // normalize.
            Vector3 v3 = Vector3.Normalize(location - from);
            // Pitch is the arcsine of the unit direction's height, so it always lies in [-π/2,
            // π/2].
            angle.X = (float)System.Math.Asin((double)v3.Y);
            // Yaw is measured from -Z toward -X: Vector3.Forward (0,0,-1) gives atan2(0, 1) = 0,
            // and Vector3.Left (-1,0,0) gives atan2(1, 0) = π/2.
            angle.Y = (float)System.Math.Atan2((double)-v3.X, (double)-v3.Z);
            return angle;
        }

        // Converts a quaternion rotation to euler angles
        public static Vector3 QuaternionToEuler(Quaternion rotation)
        {
            Vector3 v3Ret = new Vector3();               // Vector3 to be returned.
            Vector3 v3Dir = new Vector3();               // Vector3 to hold the Direction
            Vector3 v3Up = new Vector3();                // Vector3 to hold the Up

            // Get the Direction and up of the quaternion.
            v3Dir = Vector3.Transform(Vector3.Forward, rotation);
            v3Up = Vector3.Transform(Vector3.Up, rotation);

            //Gets the orientation from the direction.
            v3Ret = AngleTo(new Vector3(0, 0, 0), v3Dir);

            // When forward points straight up or down, yaw and roll cannot be told apart, so yaw
            // is read from the rotated up vector and roll is fixed at zero; the test is exact
            // equality with the float-rounded π/2.
            if (v3Ret.X == (float)(System.Math.PI / 2))  // Facing straight up
            {
                v3Ret.Y = EvMathHelper.ArcTanAngle(v3Up.Z, v3Up.X);
                v3Ret.Z = 0f;
            }
            else if (v3Ret.X == (float)(-System.Math.PI / 2))  // Facing straight down
            {
                v3Ret.Y = EvMathHelper.ArcTanAngle(-v3Up.Z, -v3Up.X);
                v3Ret.Z = 0f;
            }
            else // Anywhere else
            {
                // Undo yaw first and then pitch, so the up vector lands in the frame where only
                // roll remains. Example: the identity rotation gives direction (0,0,-1), pitch and
                // yaw 0, up (0,1,0), and roll ArcTanAngle(1, -0) = 0.
                v3Up = Vector3.Transform(v3Up, Matrix.CreateRotationY(-v3Ret.Y));
                v3Up = Vector3.Transform(v3Up, Matrix.CreateRotationX(-v3Ret.X));
                v3Ret.Z = EvMathHelper.ArcTanAngle(v3Up.Y, -v3Up.X);
                
            }
            return v3Ret;
        }

        /// <summary>
        /// Same algorithm as the value-returning overload, taking the quaternion by reference,
        /// writing an out vector and returning early in the straight-up and straight-down cases.
        /// </summary>
        public static void QuaternionToEuler(ref Quaternion a_rotation, out Vector3 a_euler_angles)
        {
            a_euler_angles = new Vector3();                                     // Output vector
            Vector3 v3Up = new Vector3();                                       // Variable to hold the Up vector

            // Get the Direction and up of the quaternion.
            Vector3 lDirectionTransformed = Vector3.Transform( Vector3.Forward, a_rotation );
            v3Up = Vector3.Transform( Vector3.Up, a_rotation );

            // Gets the orientation from the direction.
            a_euler_angles = EvMathHelper.AngleTo( new Vector3( 0, 0, 0 ), lDirectionTransformed );

            // Facing straight up
            if ( a_euler_angles.X == (float)(System.Math.PI / 2) )
            {
                a_euler_angles.Y = EvMathHelper.ArcTanAngle( v3Up.Z, v3Up.X );
                a_euler_angles.Z = 0f;
                return;
            }  
            // Facing straight down
            if ( a_euler_angles.X == (float)(-System.Math.PI / 2 )) 
            {
                a_euler_angles.Y = EvMathHelper.ArcTanAngle( -v3Up.Z, -v3Up.X );
                a_euler_angles.Z = 0f;
                return;
            }
    
            // Anywhere else
            v3Up = Vector3.Transform( v3Up, Matrix.CreateRotationY( -a_euler_angles.Y ) );
            v3Up = Vector3.Transform( v3Up, Matrix.CreateRotationX( -a_euler_angles.X ) );
            a_euler_angles.Z = EvMathHelper.ArcTanAngle( v3Up.Y, -v3Up.X );
            
        }

        // Arctan that takes into account x = 0
        public static float ArcTanAngle(float X, float Y)
        {
            // Check for hemisphere!
            if (X == 0)
            {
                // Then 90(going up) or -90(going down) degrees
                if (Y > 0)
                    return (float)(System.Math.PI / 2);
                else
                    return (float)-(System.Math.PI / 2);
            }
            // Behaves like Atan2(Y, X) with X passed first: X=1, Y=1 gives π/4. The X=0 branch
            // above returns -π/2 when Y is also 0.
            if (X > 0)
            {
                // Return standard ArcTan
                return (float)System.Math.Atan(Y / X);
            }
            // Negative X shifts the result by π into the left half: X=-1, Y=1 gives atan(-1)+π =
            // 3π/4, while Y=0 gives -π rather than π. Only a NaN X fails all three tests and
            // reaches the final return 0.
            if (X < 0)
            {
                // Then > 90(going down) or < -90(going up)
                if (Y > 0)
                    return (float)System.Math.Atan(Y / X) + (float)System.Math.PI;
                else
                    return (float)System.Math.Atan(Y / X) - (float)System.Math.PI;
            }
            // If there's no ArcTan, 0, currently set as default.
            return 0;
        }

        /// <summary>
        /// Writes the component-wise product into an out parameter, where ComponentProduct returns
        /// a new vector instead.
        /// </summary>
        public static void ComponentProductUpdate(ref Vector3 value1, ref Vector3 value2, out Vector3 result)
        {
            float x = value1.X * value2.X;
            float y = value1.Y * value2.Y;
            float z = value1.Z * value2.Z;

            result = new Vector3(x, y, z);
        }

        /// <summary>
        /// Accumulates into result rather than overwriting it, so result must already hold the
        /// starting value: result (1,0,0), vector (0,2,0) and scale 0.5 give (1,1,0).
        /// </summary>
        public static void AddScaledVector(ref Vector3 vector, float scale, ref Vector3 result)
        {
            result.X += vector.X * scale;
            result.Y += vector.Y * scale;
            result.Z += vector.Z * scale;
        }

        /// <summary>
        /// Adds to q1 half of the product of the pure quaternion (vector·scale, w = 0) with q1, the
        /// first-order step for turning an orientation by a rotation vector.
        /// </summary>
        public static void AddScaledVector(ref Quaternion q1, ref Vector3 vector, float scale, out Quaternion result)
        {
            Quaternion q = new Quaternion(vector.X * scale, vector.Y * scale, vector.Z * scale, 0);

            // Quaternion multiplication does not commute, so this operand order fixes the frame
            // the rotation vector is taken in.
            q = q * q1;

            float w = q1.W + q.W * 0.5f;
            float x = q1.X + q.X * 0.5f;
            float y = q1.Y + q.Y * 0.5f;
            float z = q1.Z + q.Z * 0.5f;

            // The result is not normalized here.
            result = Quaternion.Identity;
            result.W = w;
            result.X = x;
            result.Y = y;
            result.Z = z;
        }

        /// <summary>
        /// Builds the cross-product matrix of vector in row-vector layout, so transforming u by
        /// result gives vector × u. Example: vector (1,0,0) and u (0,1,0) give (0,0,1).
        /// </summary>
        public static void SetSkewSymmetric(ref Vector3 vector, out Matrix result)
        {
            result = new Matrix();
            result.M11 = result.M22 = result.M33 = 0.0f;
            result.M44 = 1.0f;

            result.M21 = -vector.Z;
            result.M31 = vector.Y;
            result.M12 = vector.Z;
            result.M32 = -vector.X;
            result.M13 = -vector.Y;
            result.M23 = vector.X;
        }

        /// <summary>
        /// Multiplying by the transpose of a rotation matrix applies its inverse, for example
        /// taking a world direction into body space; TransformNormal ignores the translation row.
        /// </summary>
        public static void TransformTranspose(ref Vector3 vector, ref Matrix matrix, out Vector3 result)
        {
            Matrix transpose;
            Matrix.Transpose(ref matrix, out transpose);
            Vector3.TransformNormal(ref vector, ref transpose, out result);
        }

        /// <summary>
        /// Diagonal tensor with principal moments ix, iy and iz; the off-diagonal entries stay zero
        /// from new Matrix() and M44 is 1.
        /// </summary>
        public static void SetInertiaTensorCoeffs(out Matrix matrix, float ix, float iy, float iz)
        {
            matrix = new Matrix();
            matrix.M11 = ix;
            matrix.M22 = iy;
            matrix.M33 = iz;
            matrix.M44 = 1f;
            
        }

        public static void SetBlockInertiaTensor(Vector3 halfSizes, float mass, ref Matrix matrix)
        {
            // Each diagonal entry is 0.3·mass times the sum of the other two squared half sizes.
            // Half sizes (1,2,3) with mass 1 give squares (1,4,9) and a diagonal of (3.9, 3.0,
            // 1.5).
            if ( mass != 0 )
            {
                Vector3 squares = ComponentProduct( ref halfSizes, ref halfSizes );
                SetInertiaTensorCoeffs( out matrix, 0.3f * mass * ( squares.Y + squares.Z ), 0.3f * mass * ( squares.X + squares.Z ), 0.3f * mass * ( squares.X + squares.Y ) );
            }
            else
            {
                // Zero mass clears only the diagonal, M44 included, and leaves every other entry
                // of the caller's matrix unchanged.
                matrix.M11 = 0;
                matrix.M22 = 0;
                matrix.M33 = 0;
                matrix.M44 = 0;
            }
            
        }

        public static Vector3 ComponentProduct(ref Vector3 v1, ref Vector3 v2)
        {
            return new Vector3(v1.X * v2.X, v1.Y * v2.Y, v1.Z * v2.Z);
        }

        public static void TransformInertiaTensor(out Matrix a_inertia_tensor_world, ref Matrix a_inertia_tensor_body, ref Matrix a_rotation_matrix)
        {
            float t4 = a_rotation_matrix.M11 * a_inertia_tensor_body.M11 + a_rotation_matrix.M21 * a_inertia_tensor_body.M12 + a_rotation_matrix.M31 * a_inertia_tensor_body.M13;
            float t9 = a_rotation_matrix.M11 * a_inertia_tensor_body.M21 + a_rotation_matrix.M21 * a_inertia_tensor_body.M22 + a_rotation_matrix.M31 * a_inertia_tensor_body.M23;
            float t14 = a_rotation_matrix.M11 * a_inertia_tensor_body.M31 + a_rotation_matrix.M21 * a_inertia_tensor_body.M32 + a_rotation_matrix.M31 * a_inertia_tensor_body.M33;

            float t28 = a_rotation_matrix.M12 * a_inertia_tensor_body.M11 + a_rotation_matrix.M22 * a_inertia_tensor_body.M12 + a_rotation_matrix.M32 * a_inertia_tensor_body.M13;
            float t33 = a_rotation_matrix.M12 * a_inertia_tensor_body.M21 + a_rotation_matrix.M22 * a_inertia_tensor_body.M22 + a_rotation_matrix.M32 * a_inertia_tensor_body.M23;
            float t38 = a_rotation_matrix.M12 * a_inertia_tensor_body.M31 + a_rotation_matrix.M22 * a_inertia_tensor_body.M32 + a_rotation_matrix.M32 * a_inertia_tensor_body.M33;

            float t52 = a_rotation_matrix.M13 * a_inertia_tensor_body.M11 + a_rotation_matrix.M23 * a_inertia_tensor_body.M12 + a_rotation_matrix.M33 * a_inertia_tensor_body.M13;
            float t57 = a_rotation_matrix.M13 * a_inertia_tensor_body.M21 + a_rotation_matrix.M23 * a_inertia_tensor_body.M22 + a_rotation_matrix.M33 * a_inertia_tensor_body.M23;
                 
            float t62 = a_rotation_matrix.M13 * a_inertia_tensor_body.M31 + a_rotation_matrix.M23 * a_inertia_tensor_body.M32 + a_rotation_matrix.M33 * a_inertia_tensor_body.M33;

            a_inertia_tensor_world = Matrix.Identity;

            // Set
            a_inertia_tensor_world.M11 = t4 * a_rotation_matrix.M11 + t9 * a_rotation_matrix.M21 + t14 * a_rotation_matrix.M31;
            a_inertia_tensor_world.M21 = t4 * a_rotation_matrix.M12 + t9 * a_rotation_matrix.M22 + t14 * a_rotation_matrix.M32;
            a_inertia_tensor_world.M31 = t4 * a_rotation_matrix.M13 + t9 * a_rotation_matrix.M23 + t14 * a_rotation_matrix.M33;

            // Set
            a_inertia_tensor_world.M12 = t28 * a_rotation_matrix.M11 + t33 * a_rotation_matrix.M21 + t38 * a_rotation_matrix.M31;
            a_inertia_tensor_world.M22 = t28 * a_rotation_matrix.M12 + t33 * a_rotation_matrix.M22 + t38 * a_rotation_matrix.M32;
            a_inertia_tensor_world.M32 = t28 * a_rotation_matrix.M13 + t33 * a_rotation_matrix.M23 + t38 * a_rotation_matrix.M33;
            
            // Set
            a_inertia_tensor_world.M13 = t52 * a_rotation_matrix.M11 + t57 * a_rotation_matrix.M21 + t62 * a_rotation_matrix.M31;
            a_inertia_tensor_world.M23 = t52 * a_rotation_matrix.M12 + t57 * a_rotation_matrix.M22 + t62 * a_rotation_matrix.M32;
            a_inertia_tensor_world.M33 = t52 * a_rotation_matrix.M13 + t57 * a_rotation_matrix.M23 + t62 * a_rotation_matrix.M33;

        }

        public static bool IsEqualWithEpsilon( float a_value, float a_value_to_compare )
        {
            // Uses an open interval, so a difference of exactly MATH_EPSILON, or any NaN, compares
            // unequal, while 1.0 and 1.0005 compare equal.
            return a_value > ( a_value_to_compare - MATH_EPSILON ) && a_value < ( a_value_to_compare + MATH_EPSILON );
        }

        public static bool IsEqualWithSpecifiedEpsilon( float a_value, float a_value_to_compare, float an_epsilon )
        {
            // Same test with a tolerance chosen by the caller; a zero or negative tolerance makes
            // every pair unequal.
            return a_value > ( a_value_to_compare - an_epsilon ) && a_value < ( a_value_to_compare + an_epsilon );
        }
    }
}
