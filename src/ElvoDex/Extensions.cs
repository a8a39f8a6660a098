/*
 * Gives two helpers: With copies a vector and replaces only the coordinates that are passed, and
 * Clear destroys every child of a transform, counting down from the last index.
 */
using UnityEngine;

namespace ElvoDex
{
    public static class Extensions
    {
        public static Vector3 With(this Vector3 vector, float? x = null, float? y = null, float? z = null)
        {
            return new Vector3(x ?? vector.x, y ?? vector.y, z ?? vector.z);
        }

        public static void Clear(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }
}
