/*
 * Supplies matrix and quaternion operations over the framework's Matrix, Quaternion and Vector3
 * structs, plus identity and zero constants set up in the static constructor. Matrices use the
 * row-vector layout: translation sits in M41..M43, rotations act on a point multiplied on the
 * left, and MatrixMultiply(a, b) applies a first and then b. MatrixDecompose splits a matrix into
 * scale, rotation and translation. It measures row lengths, divides them out, and hands the pure
 * rotation to QuaternionCreateFromRotationMatrix. MatrixCreateFromQuaternion goes the other way,
 * and the translation helpers read and write the same fourth row.
 */
using System;
using Microsoft.Xna.Framework;

namespace CraftStudioCommon
{
  public static class MonoHelpers
  {
    /// <summary>
    /// Readonly static structs start all-zero, so only the diagonal of MatrixIdentity and W of
    /// QuaternionIdentity need setting; Vector3Zero keeps its all-zero default. Readonly static
    /// fields can only be assigned here.
    /// </summary>
    static MonoHelpers()
    {
      MatrixIdentity.M11 = 1.0f;
      MatrixIdentity.M22 = 1.0f;
      MatrixIdentity.M33 = 1.0f;
      MatrixIdentity.M44 = 1.0f;
      QuaternionIdentity.W = 1.0f;
    }

    /// <summary>
    /// Converts the 3x3 rotation part of a matrix to a quaternion. When the trace M11+M22+M33 is
    /// positive, W comes from sqrt(trace+1)/2 and X, Y, Z from differences of mirrored off-diagonal
    /// entries. Otherwise the largest diagonal entry picks which of X, Y or Z is taken from the
    /// square root, which keeps the value under the root well above zero. Example: the identity
    /// gives trace 3, sqrt 2, W 1 and X=Y=Z=0. The rows must already be unscaled, as
    /// MatrixDecompose prepares them.
    /// </summary>
    public static Quaternion QuaternionCreateFromRotationMatrix(Matrix matrix)
    {
      Quaternion quaternion;

      float sqrt;
      float half;
      float scale = matrix.M11 + matrix.M22 + matrix.M33;

      if (scale <= 0.0f)
      {
        // M11 is not the largest diagonal entry, so the choice falls between M22 and M33; a tie
        // between them goes to the Z branch.
        if (matrix.M11 < matrix.M22 || matrix.M11 < matrix.M33)
        {
          if (matrix.M22 <= matrix.M33)
          {
            sqrt = (float)Math.Sqrt(1.0f + matrix.M33 - matrix.M11 - matrix.M22);
            half = 0.5f / sqrt;

            quaternion.X = (matrix.M31 + matrix.M13) * half;
            quaternion.Y = (matrix.M32 + matrix.M23) * half;
            quaternion.Z = 0.5f * sqrt;
            quaternion.W = (matrix.M12 - matrix.M21) * half;
          }
          else
          {
            sqrt = (float)Math.Sqrt(1.0f + matrix.M22 - matrix.M11 - matrix.M33);
            half = 0.5f / sqrt;

            quaternion.X = (matrix.M21 + matrix.M12) * half;
            quaternion.Y = 0.5f * sqrt;
            quaternion.Z = (matrix.M32 + matrix.M23) * half;
            quaternion.W = (matrix.M31 - matrix.M13) * half;
          }
        }
        else
        {
          sqrt = (float)Math.Sqrt(1.0f + matrix.M11 - matrix.M22 - matrix.M33);
          half = 0.5f / sqrt;

          quaternion.X = 0.5f * sqrt;
          quaternion.Y = (matrix.M12 + matrix.M21) * half;
          quaternion.Z = (matrix.M13 + matrix.M31) * half;
          quaternion.W = (matrix.M23 - matrix.M32) * half;
        }
      }
      else
      {
        // Example: a 90 degree turn from MatrixCreateRotationZ has M11=M22=0, M33=1, so the trace
        // is 1 and W = sqrt(2)/2 ≈ 0.707. With M12=1 and M21=-1, Z = 2 * (0.5/sqrt(2)) ≈ 0.707.
        sqrt = (float)Math.Sqrt(scale + 1.0f);
        quaternion.W = sqrt * 0.5f;
        // sqrt is reused as 0.5/(2W) = 1/(4W), the shared factor for the three remaining terms.
        sqrt = 0.5f / sqrt;

        quaternion.X = (matrix.M23 - matrix.M32) * sqrt;
        quaternion.Y = (matrix.M31 - matrix.M13) * sqrt;
        quaternion.Z = (matrix.M12 - matrix.M21) * sqrt;
      }

      return quaternion;
    }

    /// <summary>
    /// Scales the quaternion in place to unit length by multiplying each component by 1/sqrt of the
    /// sum of squares. Example: (0,0,0,2) has squared length 4 and becomes (0,0,0,1). A zero
    /// quaternion gives 1/0 = infinity and NaN components.
    /// </summary>
    public static void NormalizeQuaternion(ref Quaternion _quat)
    {
      float fLength = (_quat.X * _quat.X) + (_quat.Y * _quat.Y) + (_quat.Z * _quat.Z) + (_quat.W * _quat.W);
      float fInvLength = 1.0f / (float)Math.Sqrt((double)fLength);
      _quat.X = _quat.X * fInvLength;
      _quat.Y = _quat.Y * fInvLength;
      _quat.Z = _quat.Z * fInvLength;
      _quat.W = _quat.W * fInvLength;
    }

    /// <summary>
    /// Returns the conjugate (negated X, Y, Z, same W) divided by the squared norm, so q times the
    /// result is the identity. For a unit quaternion this equals the conjugate, the opposite
    /// rotation. A zero quaternion divides by zero.
    /// </summary>
    public static Quaternion QuaternionInverse(Quaternion _quat)
    {
      Quaternion inv;

      float fNorm = (_quat.X * _quat.X) + (_quat.Y * _quat.Y) + (_quat.Z * _quat.Z) + (_quat.W * _quat.W);
      float fInvNorm = 1.0f / fNorm;

      inv.X = -_quat.X * fInvNorm;
      inv.Y = -_quat.Y * fInvNorm;
      inv.Z = -_quat.Z * fInvNorm;
      inv.W = _quat.W * fInvNorm;

      return inv;
    }

    /// <summary>
    /// Hamilton product _quat1 * _quat2 written with vector parts: vector = p*q3 + q*p3 + p×q and W
    /// = p3*q3 - p·q. The cross term makes argument order matter for rotations about different
    /// axes. Example: the identity (0,0,0,1) times any q returns q, since every cross and dot term
    /// is zero.
    /// </summary>
    public static Quaternion QuaternionMultiply(Quaternion _quat1, Quaternion _quat2)
    {
      Quaternion multiplyQuat;

      float p0, p1, p2, p3;
      float q0, q1, q2, q3;

      float cross0, cross1, cross2;
      float dot;

      p0 = _quat1.X;
      p1 = _quat1.Y;
      p2 = _quat1.Z;
      p3 = _quat1.W;

      q0 = _quat2.X;
      q1 = _quat2.Y;
      q2 = _quat2.Z;
      q3 = _quat2.W;

      // Cross product of the two vector parts, p × q.
      cross0 = (p1 * q2) - (p2 * q1);
      cross1 = (p2 * q0) - (p0 * q2);
      cross2 = (p0 * q1) - (p1 * q0);

      dot = p0 * q0 + p1 * q1 + p2 * q2;

      multiplyQuat.X = (p0 * q3) + (q0 * p3) + cross0;
      multiplyQuat.Y = (p1 * q3) + (q1 * p3) + cross1;
      multiplyQuat.Z = (p2 * q3) + (q2 * p3) + cross2;
      multiplyQuat.W = (p3 * q3) - dot;

      return multiplyQuat;
    }

    /// <summary>
    /// Rotation about X in row-vector form: row Y becomes (0, cos, sin) and row Z becomes (0, -sin,
    /// cos). Example: at pi/2 the point (0,1,0) maps to about (0,0,1).
    /// </summary>
    public static Matrix MatrixCreateRotationX(float radians)
    {
      float fCos = (float)Math.Cos((double)radians);
      float fSin = (float)Math.Sin((double)radians);

      Matrix rotationMatrix;

      rotationMatrix.M11 = 1.0f;
      rotationMatrix.M12 = 0.0f;
      rotationMatrix.M13 = 0.0f;
      rotationMatrix.M14 = 0.0f;

      rotationMatrix.M21 = 0.0f;
      rotationMatrix.M22 = fCos;
      rotationMatrix.M23 = fSin;
      rotationMatrix.M24 = 0.0f;

      rotationMatrix.M31 = 0.0f;
      rotationMatrix.M32 = -fSin;
      rotationMatrix.M33 = fCos;
      rotationMatrix.M34 = 0.0f;

      rotationMatrix.M41 = 0.0f;
      rotationMatrix.M42 = 0.0f;
      rotationMatrix.M43 = 0.0f;
      rotationMatrix.M44 = 1.0f;

      return rotationMatrix;
    }

    /// <summary>
    /// Rotation about Y in the same layout: X maps to (cos, 0, -sin) and Z to (sin, 0, cos), so at
    /// pi/2 the Z axis turns onto X.
    /// </summary>
    public static Matrix MatrixCreateRotationY(float radians)
    {
      float fCos = (float)Math.Cos((double)radians);
      float fSin = (float)Math.Sin((double)radians);

      Matrix rotationMatrix;

      rotationMatrix.M11 = fCos;
      rotationMatrix.M12 = 0.0f;
      rotationMatrix.M13 = -fSin;
      rotationMatrix.M14 = 0.0f;

      rotationMatrix.M21 = 0.0f;
      rotationMatrix.M22 = 1.0f;
      rotationMatrix.M23 = 0.0f;
      rotationMatrix.M24 = 0.0f;

      rotationMatrix.M31 = fSin;
      rotationMatrix.M32 = 0.0f;
      rotationMatrix.M33 = fCos;
      rotationMatrix.M34 = 0.0f;

      rotationMatrix.M41 = 0.0f;
      rotationMatrix.M42 = 0.0f;
      rotationMatrix.M43 = 0.0f;
      rotationMatrix.M44 = 1.0f;

      return rotationMatrix;
    }

    /// <summary>
    /// Rotation about Z: at pi/2 the point (1,0,0) maps to about (0,1,0) and (0,1,0) to about
    /// (-1,0,0).
    /// </summary>
    public static Matrix MatrixCreateRotationZ(float _fRadians)
    {
      float fCos = (float)Math.Cos((double)_fRadians);
      float fSin = (float)Math.Sin((double)_fRadians);

      Matrix rotationMatrix;

      rotationMatrix.M11 = fCos;
      rotationMatrix.M12 = fSin;
      rotationMatrix.M13 = 0.0f;
      rotationMatrix.M14 = 0.0f;

      rotationMatrix.M21 = -fSin;
      rotationMatrix.M22 = fCos;
      rotationMatrix.M23 = 0.0f;
      rotationMatrix.M24 = 0.0f;

      rotationMatrix.M31 = 0.0f;
      rotationMatrix.M32 = 0.0f;
      rotationMatrix.M33 = 1.0f;
      rotationMatrix.M34 = 0.0f;

      rotationMatrix.M41 = 0.0f;
      rotationMatrix.M42 = 0.0f;
      rotationMatrix.M43 = 0.0f;
      rotationMatrix.M44 = 1.0f;

      return rotationMatrix;
    }

    /// <summary>
    /// Uniform scale on the diagonal, with M44 kept at 1 so the w component is untouched. A scale
    /// of 0 gives a matrix that MatrixDecompose reports as false.
    /// </summary>
    public static Matrix MatrixCreateScale(float _fScale)
    {
      Matrix scaleMatrix;

      scaleMatrix.M11 = _fScale;
      scaleMatrix.M12 = 0.0f;
      scaleMatrix.M13 = 0.0f;
      scaleMatrix.M14 = 0.0f;

      scaleMatrix.M21 = 0.0f;
      scaleMatrix.M22 = _fScale;
      scaleMatrix.M23 = 0.0f;
      scaleMatrix.M24 = 0.0f;

      scaleMatrix.M31 = 0.0f;
      scaleMatrix.M32 = 0.0f;
      scaleMatrix.M33 = _fScale;
      scaleMatrix.M34 = 0.0f;

      scaleMatrix.M41 = 0.0f;
      scaleMatrix.M42 = 0.0f;
      scaleMatrix.M43 = 0.0f;
      scaleMatrix.M44 = 1.0f;

      return scaleMatrix;
    }

    /// <summary>
    /// Per-axis scale: each vector component goes to its matching diagonal entry. Example: (2,1,3)
    /// stretches X by 2 and Z by 3.
    /// </summary>
    public static Matrix MatrixCreateScale(Vector3 _vScale)
    {
      Matrix scaleMatrix;

      scaleMatrix.M11 = _vScale.X;
      scaleMatrix.M12 = 0.0f;
      scaleMatrix.M13 = 0.0f;
      scaleMatrix.M14 = 0.0f;

      scaleMatrix.M21 = 0.0f;
      scaleMatrix.M22 = _vScale.Y;
      scaleMatrix.M23 = 0.0f;
      scaleMatrix.M24 = 0.0f;

      scaleMatrix.M31 = 0.0f;
      scaleMatrix.M32 = 0.0f;
      scaleMatrix.M33 = _vScale.Z;
      scaleMatrix.M34 = 0.0f;

      scaleMatrix.M41 = 0.0f;
      scaleMatrix.M42 = 0.0f;
      scaleMatrix.M43 = 0.0f;
      scaleMatrix.M44 = 1.0f;

      return scaleMatrix;
    }

    /// <summary>
    /// Identity matrix, filled in by the static constructor; as a readonly field it cannot be
    /// changed through this field.
    /// </summary>
    public static readonly Matrix MatrixIdentity;

    /// <summary>
    /// Builds the rotation matrix from the doubled products 2xx, 2yy, 2zz, 2xy, 2zw, 2zx, 2yw, 2yz
    /// and 2xw. The layout matches the row-vector rotations above, so it reverses
    /// QuaternionCreateFromRotationMatrix. Example: the identity (0,0,0,1) zeroes every product and
    /// gives the identity matrix. The formula is a pure rotation only for unit-length input.
    /// </summary>
    public static Matrix MatrixCreateFromQuaternion(Quaternion _quat)
    {
      float fVal1 = 2.0f * _quat.X * _quat.X;
      float fVal2 = 2.0f * _quat.Y * _quat.Y;
      float fVal3 = 2.0f * _quat.Z * _quat.Z;
      float fVal4 = 2.0f * _quat.X * _quat.Y;
      float fVal5 = 2.0f * _quat.Z * _quat.W;
      float fVal6 = 2.0f * _quat.Z * _quat.X;
      float fVal7 = 2.0f * _quat.Y * _quat.W;
      float fVal8 = 2.0f * _quat.Y * _quat.Z;
      float fVal9 = 2.0f * _quat.X * _quat.W;

      Matrix quatMatrix;

      quatMatrix.M11 = 1.0f - (fVal2 + fVal3);
      quatMatrix.M12 = (fVal4 + fVal5);
      quatMatrix.M13 = (fVal6 - fVal7);
      quatMatrix.M14 = 0.0f;

      quatMatrix.M21 = (fVal4 - fVal5);
      quatMatrix.M22 = 1.0f - (fVal3 + fVal1);
      quatMatrix.M23 = (fVal8 + fVal9);
      quatMatrix.M24 = 0.0f;

      quatMatrix.M31 = (fVal6 + fVal7);
      quatMatrix.M32 = (fVal8 - fVal9);
      quatMatrix.M33 = 1.0f - (fVal2 + fVal1);
      quatMatrix.M34 = 0.0f;

      quatMatrix.M41 = 0.0f;
      quatMatrix.M42 = 0.0f;
      quatMatrix.M43 = 0.0f;
      quatMatrix.M44 = 1.0f;

      return quatMatrix;
    }

    /// <summary>
    /// Translation goes in the fourth row because points are row vectors with w = 1.
    /// MatrixGetTranslation and MatrixDecompose read it back from the same entries.
    /// </summary>
    public static Matrix MatrixCreateTranslation(Vector3 _vPosition)
    {
      Matrix translationMatrix;

      translationMatrix.M11 = 1.0f;
      translationMatrix.M12 = 0.0f;
      translationMatrix.M13 = 0.0f;
      translationMatrix.M14 = 0.0f;

      translationMatrix.M21 = 0.0f;
      translationMatrix.M22 = 1.0f;
      translationMatrix.M23 = 0.0f;
      translationMatrix.M24 = 0.0f;

      translationMatrix.M31 = 0.0f;
      translationMatrix.M32 = 0.0f;
      translationMatrix.M33 = 1.0f;
      translationMatrix.M34 = 0.0f;

      translationMatrix.M41 = _vPosition.X;
      translationMatrix.M42 = _vPosition.Y;
      translationMatrix.M43 = _vPosition.Z;
      translationMatrix.M44 = 1.0f;

      return translationMatrix;
    }

    /// <summary>
    /// 4x4 product matrix1 * matrix2; each entry is row i of matrix1 dotted with column j of
    /// matrix2. With row vectors the result applies matrix1 first and then matrix2, so scale *
    /// rotation * translation scales before rotating and moving.
    /// </summary>
    public static Matrix MatrixMultiply(Matrix matrix1, Matrix matrix2)
    {
      Matrix result;

      result.M11 = (matrix1.M11 * matrix2.M11) + (matrix1.M12 * matrix2.M21) + (matrix1.M13 * matrix2.M31) + (matrix1.M14 * matrix2.M41);
      result.M12 = (matrix1.M11 * matrix2.M12) + (matrix1.M12 * matrix2.M22) + (matrix1.M13 * matrix2.M32) + (matrix1.M14 * matrix2.M42);
      result.M13 = (matrix1.M11 * matrix2.M13) + (matrix1.M12 * matrix2.M23) + (matrix1.M13 * matrix2.M33) + (matrix1.M14 * matrix2.M43);
      result.M14 = (matrix1.M11 * matrix2.M14) + (matrix1.M12 * matrix2.M24) + (matrix1.M13 * matrix2.M34) + (matrix1.M14 * matrix2.M44);
      result.M21 = (matrix1.M21 * matrix2.M11) + (matrix1.M22 * matrix2.M21) + (matrix1.M23 * matrix2.M31) + (matrix1.M24 * matrix2.M41);
      result.M22 = (matrix1.M21 * matrix2.M12) + (matrix1.M22 * matrix2.M22) + (matrix1.M23 * matrix2.M32) + (matrix1.M24 * matrix2.M42);
      result.M23 = (matrix1.M21 * matrix2.M13) + (matrix1.M22 * matrix2.M23) + (matrix1.M23 * matrix2.M33) + (matrix1.M24 * matrix2.M43);
      result.M24 = (matrix1.M21 * matrix2.M14) + (matrix1.M22 * matrix2.M24) + (matrix1.M23 * matrix2.M34) + (matrix1.M24 * matrix2.M44);
      result.M31 = (matrix1.M31 * matrix2.M11) + (matrix1.M32 * matrix2.M21) + (matrix1.M33 * matrix2.M31) + (matrix1.M34 * matrix2.M41);
      result.M32 = (matrix1.M31 * matrix2.M12) + (matrix1.M32 * matrix2.M22) + (matrix1.M33 * matrix2.M32) + (matrix1.M34 * matrix2.M42);
      result.M33 = (matrix1.M31 * matrix2.M13) + (matrix1.M32 * matrix2.M23) + (matrix1.M33 * matrix2.M33) + (matrix1.M34 * matrix2.M43);
      result.M34 = (matrix1.M31 * matrix2.M14) + (matrix1.M32 * matrix2.M24) + (matrix1.M33 * matrix2.M34) + (matrix1.M34 * matrix2.M44);
      result.M41 = (matrix1.M41 * matrix2.M11) + (matrix1.M42 * matrix2.M21) + (matrix1.M43 * matrix2.M31) + (matrix1.M44 * matrix2.M41);
      result.M42 = (matrix1.M41 * matrix2.M12) + (matrix1.M42 * matrix2.M22) + (matrix1.M43 * matrix2.M32) + (matrix1.M44 * matrix2.M42);
      result.M43 = (matrix1.M41 * matrix2.M13) + (matrix1.M42 * matrix2.M23) + (matrix1.M43 * matrix2.M33) + (matrix1.M44 * matrix2.M43);
      result.M44 = (matrix1.M41 * matrix2.M14) + (matrix1.M42 * matrix2.M24) + (matrix1.M43 * matrix2.M34) + (matrix1.M44 * matrix2.M44);

      return result;
    }
    
    /// <summary>
    /// Splits an affine matrix into scale, rotation and translation. Translation is the fourth row,
    /// and each scale component is the length of a row's first three entries. Dividing those rows
    /// by their lengths leaves a rotation that is turned into a quaternion. Example:
    /// MatrixCreateScale(2) times a translation (5,0,0) gives scale (2,2,2), identity rotation and
    /// translation (5,0,0). If any row has length zero it returns false with an identity rotation,
    /// with scale and translation still set.
    /// </summary>
    public static bool MatrixDecompose(
      Matrix _matrix, out Vector3 scale, out Quaternion rotation, out Vector3 translation)
    {
      translation.X = _matrix.M41;
      translation.Y = _matrix.M42;
      translation.Z = _matrix.M43;

      // A row's sign is -1 only when the product of all four of its entries is negative; any zero
      // entry in the row makes the product zero and the sign +1.
      float xSign = (Math.Sign(_matrix.M11 * _matrix.M12 * _matrix.M13 * _matrix.M14)) < 0 ? -1.0f : 1.0f;
      float ySign = (Math.Sign(_matrix.M21 * _matrix.M22 * _matrix.M23 * _matrix.M24)) < 0 ? -1.0f : 1.0f;
      float zSign = (Math.Sign(_matrix.M31 * _matrix.M32 * _matrix.M33 * _matrix.M34)) < 0 ? -1.0f : 1.0f;

      scale.X = xSign * (float)Math.Sqrt(_matrix.M11 * _matrix.M11 + _matrix.M12 * _matrix.M12 + _matrix.M13 * _matrix.M13);
      scale.Y = ySign * (float)Math.Sqrt(_matrix.M21 * _matrix.M21 + _matrix.M22 * _matrix.M22 + _matrix.M23 * _matrix.M23);
      scale.Z = zSign * (float)Math.Sqrt(_matrix.M31 * _matrix.M31 + _matrix.M32 * _matrix.M32 + _matrix.M33 * _matrix.M33);

      if (scale.X == 0.0 || scale.Y == 0.0 || scale.Z == 0.0)
      {
        rotation = QuaternionIdentity;
        return false;
      }

      // The fourth row and column are reset so v holds only the unscaled 3x3 rotation for the
      // quaternion conversion.
      Matrix v;
      v.M11 = _matrix.M11 / scale.X;
      v.M12 = _matrix.M12 / scale.X;
      v.M13 = _matrix.M13 / scale.X;
      v.M14 = 0.0f;
      v.M21 = _matrix.M21 / scale.Y;
      v.M22 = _matrix.M22 / scale.Y;
      v.M23 = _matrix.M23 / scale.Y;
      v.M24 = 0.0f;
      v.M31 = _matrix.M31 / scale.Z;
      v.M32 = _matrix.M32 / scale.Z;
      v.M33 = _matrix.M33 / scale.Z;
      v.M34 = 0.0f;
      v.M41 = 0.0f;
      v.M42 = 0.0f;
      v.M43 = 0.0f;
      v.M44 = 1.0f;

      rotation = MonoHelpers.QuaternionCreateFromRotationMatrix(v);

      return true;
    }
    
    public static readonly Quaternion QuaternionIdentity;

    public static readonly Vector3 Vector3Zero;

    /// <summary>
    /// The parameter is a by-value copy passed as both input and output. This works because the
    /// other overload reads every entry into locals before writing any result.
    /// </summary>
    public static Matrix MatrixInvert(Matrix matrix)
    {
      MatrixInvert(ref matrix, out matrix);
      return matrix;
    }

    /// <summary>
    /// Inverts a general 4x4 matrix by cofactor expansion along the first row. d1..d6 are 2x2
    /// determinants of rows 3 and 4, and with row 2 they give the first-row cofactors t1..t4. The
    /// determinant is row 1 dotted with those cofactors, and each output entry is a cofactor times
    /// 1/det. Products are formed in double before rounding to float. A singular matrix makes the
    /// determinant zero and the result infinite or NaN.
    /// </summary>
    public static void MatrixInvert(ref Matrix matrix, out Matrix result)
    {
      // Copying all sixteen entries first lets the same variable be passed as both matrix and
      // result.
      float M11 = matrix.M11;
      float M12 = matrix.M12;
      float M13 = matrix.M13;
      float M14 = matrix.M14;
      float M21 = matrix.M21;
      float M22 = matrix.M22;
      float M23 = matrix.M23;
      float M24 = matrix.M24;
      float M31 = matrix.M31;
      float M32 = matrix.M32;
      float M33 = matrix.M33;
      float M34 = matrix.M34;
      float M41 = matrix.M41;
      float M42 = matrix.M42;
      float M43 = matrix.M43;
      float M44 = matrix.M44;

      var d1 = (float)((double)M33 * M44 - (double)M34 * M43);
      var d2 = (float)((double)M32 * M44 - (double)M34 * M42);
      var d3 = (float)((double)M32 * M43 - (double)M33 * M42);
      var d4 = (float)((double)M31 * M44 - (double)M34 * M41);
      var d5 = (float)((double)M31 * M43 - (double)M33 * M41);
      var d6 = (float)((double)M31 * M42 - (double)M32 * M41);

      var t1 = (float)((double)M22 * d1 - (double)M23 * d2 + (double)M24 * d3);
      var t2 = (float)(-(double)M21 * d1 + (double)M23 * d4 - (double)M24 * d5);
      var t3 = (float)((double)M21 * d2 - (double)M22 * d4 + (double)M24 * d6);
      var t4 = (float)(-(double)M21 * d3 + (double)M22 * d5 - (double)M23 * d6);

      // Example: for the identity, d1 = 1 and d2 = d3 = 0, so t1 = 1, the determinant is 1 and
      // inverseDet is 1.
      var inverseDet = (float)(1.0 / ((double)M11 * t1 + (double)M12 * t2 + (double)M13 * t3 + (double)M14 * t4));

      result.M11 = t1 * inverseDet;
      result.M21 = t2 * inverseDet;
      result.M31 = t3 * inverseDet;
      result.M41 = t4 * inverseDet;
      result.M12 = (float)(-((double)M12 * d1 - (double)M13 * d2 + (double)M14 * d3)) * inverseDet;
      result.M22 = (float)((double)M11 * d1 - (double)M13 * d4 + (double)M14 * d5) * inverseDet;
      result.M32 = (float)(-((double)M11 * d2 - (double)M12 * d4 + (double)M14 * d6)) * inverseDet;
      result.M42 = (float)((double)M11 * d3 - (double)M12 * d5 + (double)M13 * d6) * inverseDet;

      // The 2x2 determinants are recomputed from rows 2 and 4 to give the cofactors for the third
      // column of the result.
      d1 = (float)((double)M23 * M44 - (double)M24 * M43);
      d2 = (float)((double)M22 * M44 - (double)M24 * M42);
      d3 = (float)((double)M22 * M43 - (double)M23 * M42);
      d4 = (float)((double)M21 * M44 - (double)M24 * M41);
      d5 = (float)((double)M21 * M43 - (double)M23 * M41);
      d6 = (float)((double)M21 * M42 - (double)M22 * M41);

      result.M13 = (float)((double)M12 * d1 - (double)M13 * d2 + (double)M14 * d3) * inverseDet;
      result.M23 = (float)(-((double)M11 * d1 - (double)M13 * d4 + (double)M14 * d5)) * inverseDet;
      result.M33 = (float)((double)M11 * d2 - (double)M12 * d4 + (double)M14 * d6) * inverseDet;
      result.M43 = (float)(-((double)M11 * d3 - (double)M12 * d5 + (double)M13 * d6)) * inverseDet;

      // Rows 2 and 3 now supply the 2x2 determinants for the fourth column of the result.
      d1 = (float)((double)M23 * M34 - (double)M24 * M33);
      d2 = (float)((double)M22 * M34 - (double)M24 * M32);
      d3 = (float)((double)M22 * M33 - (double)M23 * M32);
      d4 = (float)((double)M21 * M34 - (double)M24 * M31);
      d5 = (float)((double)M21 * M33 - (double)M23 * M31);
      d6 = (float)((double)M21 * M32 - (double)M22 * M31);

      result.M14 = (float)(-((double)M12 * d1 - (double)M13 * d2 + (double)M14 * d3)) * inverseDet;
      result.M24 = (float)((double)M11 * d1 - (double)M13 * d4 + (double)M14 * d5) * inverseDet;
      result.M34 = (float)(-((double)M11 * d2 - (double)M12 * d4 + (double)M14 * d6)) * inverseDet;
      result.M44 = (float)((double)M11 * d3 - (double)M12 * d5 + (double)M13 * d6) * inverseDet;
    }
    
    /// <summary>
    /// Returns the fourth row's first three entries, the same place MatrixCreateTranslation writes
    /// to.
    /// </summary>
    public static Vector3 MatrixGetTranslation(Matrix _matrix)
    {
      Vector3 t;

      // Get the translation
      t.X = _matrix.M41;
      t.Y = _matrix.M42;
      t.Z = _matrix.M43;

      return t;
    }

  }
}
