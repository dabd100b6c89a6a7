// Stand-in for the TextureScale utility: a small working replacement that resizes a texture's pixels in
// memory with bilinear filtering.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] src = tex.GetPixels();
        int w = tex.width, h = tex.height;
        Color[] dst = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
            for (int x = 0; x < newWidth; x++)
            {
                float fx = newWidth > 1 ? x * (w - 1f) / (newWidth - 1f) : 0f, fy = newHeight > 1 ? y * (h - 1f) / (newHeight - 1f) : 0f;
                int x0 = (int)fx, y0 = (int)fy, x1 = Mathf.Min(x0 + 1, w - 1), y1 = Mathf.Min(y0 + 1, h - 1);
                Color bottom = Color.Lerp(src[y0 * w + x0], src[y0 * w + x1], fx - x0);
                Color top = Color.Lerp(src[y1 * w + x0], src[y1 * w + x1], fx - x0);
                dst[y * newWidth + x] = Color.Lerp(bottom, top, fy - y0);
            }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(dst);
    }
}
