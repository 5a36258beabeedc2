/*
 * Provides static math helpers: splitting a TRS matrix into position, rotation and scale rounded
 * to three decimals, building such a matrix, 2D line and segment intersection by cross products,
 * and angle conversion.
 */
using UnityEngine;

static internal class MathUtils
{
    public static void FromMatrix4x4(Transform _transform, Matrix4x4 matrix)
    {
        // Scale goes to localScale, while rotation and position are set in world space.
        _transform.localScale = GetScale(matrix);
		_transform.rotation = GetRotation(matrix);
		_transform.position = GetPosition(matrix);
    }

    public static Matrix4x4 CreateMatrix(Vector3 pos, Vector3 rot, Vector3 scale)
    {
        return Matrix4x4.TRS(pos, Quaternion.Euler(rot), scale);
    }

    public static Quaternion GetRotation(Matrix4x4 matrix)
    {
        // Column 2 is the forward axis and column 1 the up axis. LookRotation normalizes them, so
        // scale in the columns does not change the result.
        Vector4 _z = Vector4Round(matrix.GetColumn(2));
        Vector4 _y = Vector4Round(matrix.GetColumn(1));
        return Quaternion.LookRotation(new Vector3(_z.x, _z.y, _z.z), new Vector3(_y.x, _y.y, _y.z));
    }

    public static Vector3 GetEulerAngles(Matrix4x4 matrix)
    {
        Vector3 rotation = GetRotation(matrix).eulerAngles;
        rotation = Vector3Round(rotation);
        return rotation;
    }

	public static Vector3 GetPosition(Matrix4x4 matrix)
	{
		Vector4 _w = Vector4Round(matrix.GetColumn(3));
		return new Vector3(_w.x, _w.y, _w.z);
	}

    public static Vector3 GetScale(Matrix4x4 matrix)
    {
        // Each column's length is that axis's scale, e.g. a column 0 of (2,0,0,0) gives an x scale
        // of 2.
        Vector4 _x = Vector4Round(matrix.GetColumn(0));
        Vector4 _y = Vector4Round(matrix.GetColumn(1));
        Vector4 _z = Vector4Round(matrix.GetColumn(2));
        return new Vector3(FloatRound(_x.magnitude), FloatRound(_y.magnitude), FloatRound(_z.magnitude));
    }

    public static bool IsEqual(float a, float b)
    {
        // The tolerance is Mathf.Epsilon, the smallest positive float.
        if((a >= (b - Mathf.Epsilon)) && (a <= (b + Mathf.Epsilon))) return true;
        return false;
    }

    public static Vector4 Vector4Round(Vector4 v)
    {
        // Rounds to three decimals: 0.12345 becomes 123.45, rounds to 123, and returns as 0.123.
        v *= 1000.0f;
        v.x = Mathf.Round(v.x);
        v.y = Mathf.Round(v.y);
        v.z = Mathf.Round(v.z);
        v.w = Mathf.Round(v.w);
        v /= 1000.0f;
        return v;
    }

    public static Vector3 Vector3Round(Vector3 v)
    {
        v *= 1000.0f;
        v.x = Mathf.Round(v.x);
        v.y = Mathf.Round(v.y);
        v.z = Mathf.Round(v.z);
        v.x = Mathf.Round(v.x);
        v /= 1000.0f;
        return v;
    }

    public static float FloatRound(float v)
    {
        v *= 1000.0f;
        v = Mathf.Round(v);
        v /= 1000.0f;
        return v;
    }

    /// <summary>
    /// Returns the 2D cross product of B−A and D−C, which is 0 when the two directions are
    /// parallel.
    /// </summary>
    public static float crossProduct2Vector(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
    {
        //AB交叉乘积
        return (D.y - C.y) * (B.x - A.x) - (D.x - C.x) * (B.y - A.y);
    }

    public static bool IsLineIntersect(Vector2 A, Vector2 B, Vector2 C, Vector2 D, ref float S, ref float T)
    {
        //任一线段退化为一个点
        if ((A.x == B.x && A.y == B.y) || (C.x == D.x && C.y == D.y))
        {
            return false;
        }

        float denominator = crossProduct2Vector(A, B, C, D);

        //若分母为0，则两直线平行
        if (denominator == 0f) return false;
        // Solves A + S(B−A) = C + T(D−C). For A(0,0), B(2,0), C(1,−1) and D(1,1), the denominator
        // is 4 and S = T = 0.5, so the lines meet at (1,0).
        S = crossProduct2Vector(C, D, C, A) / denominator;
        T = crossProduct2Vector(A, B, C, A) / denominator;
        return true;
    }

    public static bool IsSegmentIntersect(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
    {
        float S = 0f;
        float T = 0f;
        //直线AB与CD无重合(直线不重合则线段也不重合)，直线AB交直线CD于点P(x,y)，则P为两线段交点
        //0<=S<=1 && 0<=T<=1
        if (IsLineIntersect(A, B, C, D, ref S, ref T))
        {
            // S and T within 0..1 put the crossing inside both segments; collinear segments have a
            // denominator of 0 and return false.
            if (S >= 0.0f && S <= 1.0f && T >= 0.0f && T <= 1.0f) return true;
        }
        return false;
    }

    public static Vector2 get_intersect_point(Vector2 A, Vector2 B, Vector2 C, Vector2 D)
    {
        float S = 0f;
        float T = 0f;
        if (IsLineIntersect(A, B, C, D, ref S, ref T))
        {
            Vector2 P;
            // S is used without a range check, so this is the crossing of the infinite lines.
            P.x = A.x + S * (B.x - A.x);
            P.y = A.y + S * (B.y - A.y);
            return P;
        }
        // Returned for parallel or zero-length input.
        return Vector2.zero;
    }

    public static float RADIANS_TO_DEGREES(float angle)
    {
        return angle * Mathf.Rad2Deg;
    }

    public static float DEGREES_TO_RADIANS(float angle)
    {
        return angle * Mathf.Deg2Rad;
    }
}
