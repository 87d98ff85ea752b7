/*
 * Swizzle and conversion helpers between Vector2, Vector3 and Vector4.
 */
using UnityEngine;
public static class VectorExtensions
{
    public static Vector2 xy(this Vector3 obj)
    {
        return new Vector2(obj.x,obj.y);
    }

    public static Vector2 xz(this Vector3 obj)
    {
        return new Vector2(obj.x, obj.z);
    }

    public static Vector2 yz(this Vector3 obj)
    {
        return new Vector2(obj.y, obj.z);
    }

    public static Vector3 ClampMagnitude(this Vector3 obj, float magnitude)
    {
        // Compares squared lengths to skip a square root; e.g. (3, 4, 0) clamped to 2 has 25 > 4
        // and becomes (1.2, 1.6, 0).
        if (obj.sqrMagnitude > magnitude*magnitude)
        {
            return obj.normalized*magnitude;
        }
        else
        {
            return obj;
        }
    }
    public static Vector4 ToVector4(this Vector3 v, float w)
    {
        return new Vector4(v.x, v.y, v.z, w);
    }
    public static Vector3 xyz(this Vector4 w)
    {
        // Scales x, y and z by w, so ToVector4(v, 2).xyz() gives 2v and w = 1 returns v.
        return new Vector3(w.x*w.w, w.y*w.w, w.z*w.w);
    }

    public static Vector3 x0z(this Vector2 w, float y = 0)
    {
        // The 2D y component becomes z, with the height passed separately.
        return new Vector3(w.x, y, w.y);
    }
}
