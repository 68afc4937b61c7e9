/*
 * Swizzle helpers that return new vectors. The letters name the components kept from the receiver,
 * and the others come from zero, a replacement vector or a float.
 */
using UnityEngine;

public static class VectorExtensions
{
    /// <summary>
    /// These keep the named component and zero the other.
    /// </summary>
    public static Vector2 X(this Vector2 vec) => new Vector2(vec.x, 0);
    public static Vector2 Y(this Vector2 vec) => new Vector2(0, vec.y);

    /// <summary>
    /// The float fills the other component, so (3, 4).X(9) gives (3, 9); the Vector3 built here
    /// becomes a Vector2 and its z is dropped.
    /// </summary>
    public static Vector2 X(this Vector2 vec, float replacement) => new Vector3(vec.x, replacement);
    public static Vector2 Y(this Vector2 vec, float replacement) => new Vector3(replacement, vec.y);

    public static Vector2 XY(this Vector2 vec) => new Vector3(vec.x, vec.y);

    public static Vector3 X(this Vector3 vec) => new Vector3(vec.x, 0, 0);
    public static Vector3 Y(this Vector3 vec) => new Vector3(0, vec.y, 0);
    public static Vector3 Z(this Vector3 vec) => new Vector3(0, 0, vec.z);
    public static Vector3 XY(this Vector3 vec) => new Vector3(vec.x, vec.y, 0);
    public static Vector3 XZ(this Vector3 vec) => new Vector3(vec.x, 0, vec.z);
    public static Vector3 YZ(this Vector3 vec) => new Vector3(0, vec.y, vec.z);

    /// <summary>
    /// The named components come from vec, and the rest from replacement.
    /// </summary>
    public static Vector3 X(this Vector3 vec, Vector3 replacement) => new Vector3(vec.x, replacement.y, replacement.z);
    public static Vector3 Y(this Vector3 vec, Vector3 replacement) => new Vector3(replacement.x, vec.y, replacement.z);
    public static Vector3 Z(this Vector3 vec, Vector3 replacement) => new Vector3(replacement.x, replacement.y, vec.z);
    public static Vector3 XY(this Vector3 vec, Vector3 replacement) => new Vector3(vec.x, vec.y, replacement.z);
    public static Vector3 XZ(this Vector3 vec, Vector3 replacement) => new Vector3(vec.x, replacement.y, vec.z);
    public static Vector3 YZ(this Vector3 vec, Vector3 replacement) => new Vector3(replacement.x, vec.y, vec.z);

    /// <summary>
    /// The float fills the one component the name leaves out: (1, 2, 3).XZ(9) gives (1, 9, 3).
    /// </summary>
    public static Vector3 XY(this Vector3 vec, float replacement) => new Vector3(vec.x, vec.y, replacement);
    public static Vector3 XZ(this Vector3 vec, float replacement) => new Vector3(vec.x, replacement, vec.z);
    public static Vector3 YZ(this Vector3 vec, float replacement) => new Vector3(replacement, vec.y, vec.z);

    /// <summary>
    /// Returns a plain copy, as XY does for a Vector2.
    /// </summary>
    public static Vector3 XYZ(this Vector3 vec) => new Vector3(vec.x, vec.y, vec.z);
}
