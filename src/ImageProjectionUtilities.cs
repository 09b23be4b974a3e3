using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Where the clients' camera vectors meet the image plane, in 0..1 image coordinates.
/// </summary>
public class ImageProjectionUtilities
{
    /// <summary>
    /// Each vector meets the plane z = 1 at (x/z, y/z); each axis is then scaled to 0..1 over the
    /// set, and a lone value, or values all equal, give 0.5. The list keeps the input order.
    /// </summary>
    public static List<Vector2> getImageCoords(IEnumerable<Vector3> vectors)
    {
        List<Vector2> hits = vectors.Select(v => new Vector2(v.x / v.z, v.y / v.z)).ToList();
        List<Vector2> coords = new List<Vector2>();
        if (hits.Count == 0)
        {
            return coords;
        }

        float minX = hits.Min(h => h.x), maxX = hits.Max(h => h.x);
        float minY = hits.Min(h => h.y), maxY = hits.Max(h => h.y);
        foreach (Vector2 h in hits)
        {
            coords.Add(new Vector2(Scale(h.x, minX, maxX), Scale(h.y, minY, maxY)));
        }
        return coords;
    }

    private static float Scale(float value, float min, float max)
    {
        return max - min == 0 ? 0.5f : (value - min) / (max - min);
    }
}
