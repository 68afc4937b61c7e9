/*
 * Color helpers that replace the alpha or pack and unpack RGB as 0xRRGGBB in an int. ToInt drops
 * alpha, and FromInt sets alpha to 255.
 */
using UnityEngine;

public static class ColorExtensions
{
    public static Color WithAlpha(this Color col, float value) => new Color(col.r, col.g, col.b, value);
   
    public static int ToInt(this Color col)
    {
        Color32 c = col;
        return (c.r << 16) | (c.g << 8) | c.b;
    }

    /// <summary>
    /// The receiver is ignored; only hexInt is read.
    /// </summary>
    public static Color FromInt(this Color col, int hexInt)
    {
        byte r = (byte)((hexInt & 0xff0000) >> 16);
        byte g = (byte)((hexInt & 0xff00) >> 8);
        byte b = (byte)(hexInt & 0xff);

        return new Color32(r, g, b, 255);
    }
}
