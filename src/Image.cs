using UnityEngine;

public static class Image
{
    /// <summary>
    /// Returns a new texture of the given size with the picture resampled (bilinear) from src;
    /// src is left as it is. A size below 1 gives src back.
    /// </summary>
    public static Texture2D scaleTexture(Texture2D src, int width, int height)
    {
        if (width < 1 || height < 1)
            return src;
        Texture2D result = new Texture2D(width, height);
        int srcW = src.width;
        int srcH = src.height;
        for (int y = 0; y < height; y++)
        {
            // Centre of the target pixel in source pixel coordinates.
            float sy = Mathf.Clamp((y + 0.5f) * srcH / height - 0.5f, 0f, srcH - 1);
            int y0 = (int)sy;
            int y1 = Mathf.Min(y0 + 1, srcH - 1);
            float ty = sy - y0;
            for (int x = 0; x < width; x++)
            {
                float sx = Mathf.Clamp((x + 0.5f) * srcW / width - 0.5f, 0f, srcW - 1);
                int x0 = (int)sx;
                int x1 = Mathf.Min(x0 + 1, srcW - 1);
                float tx = sx - x0;
                Color bottom = Mix(src.GetPixel(x0, y0), src.GetPixel(x1, y0), tx);
                Color top = Mix(src.GetPixel(x0, y1), src.GetPixel(x1, y1), tx);
                result.SetPixel(x, y, Mix(bottom, top, ty));
            }
        }
        result.Apply();
        return result;
    }

    static Color Mix(Color a, Color b, float t)
    {
        return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
    }
}
