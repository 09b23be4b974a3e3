// Stand-in for the community script TextureScale: scales a texture's pixels and size bilinearly.
using UnityEngine;

public class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        newWidth = System.Math.Max(1, newWidth);
        newHeight = System.Math.Max(1, newHeight);
        Color[] src = tex.pixels;
        Color[] dst = new Color[newWidth * newHeight];
        float rx = newWidth > 1 ? (tex.width - 1f) / (newWidth - 1f) : 0;
        float ry = newHeight > 1 ? (tex.height - 1f) / (newHeight - 1f) : 0;
        for (int y = 0; y < newHeight; y++)
        {
            float fy = y * ry;
            int y0 = (int)fy, y1 = System.Math.Min(y0 + 1, tex.height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float fx = x * rx;
                int x0 = (int)fx, x1 = System.Math.Min(x0 + 1, tex.width - 1);
                Color top = Color.Lerp(src[y0 * tex.width + x0], src[y0 * tex.width + x1], fx - x0);
                Color bottom = Color.Lerp(src[y1 * tex.width + x0], src[y1 * tex.width + x1], fx - x0);
                dst[y * newWidth + x] = Color.Lerp(top, bottom, fy - y0);
            }
        }
        tex.Reinitialize(newWidth, newHeight, dst);
    }
}
