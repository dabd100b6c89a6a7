/*
 * Converts colors between RGB and HSV. ConvertRgbToHsv takes channels in 0–255 and returns an
 * HsvColor with the hue mirrored as 360 minus the computed angle, S in 0–1, and V scaled to 0–1 by
 * dividing by 255. ConvertHsvToRgb takes hue in degrees and S and V as fractions, and passes the
 * results straight into a Unity Color. Because of the hue mirroring, the two conversions do not
 * undo each other.
 */
using System;
using UnityEngine;
/**
* HSVUtil
*
* Description: Convert HSV to RGB and RGB to HSV
*/
public static class HSVUtil
{
    /**
* Converts an RGB color to an HSV color, the H channel is
* inverted
*/
    public static HsvColor ConvertRgbToHsv(Color color)
    {
        // Channels are scaled to 0–255 and truncated, so 0.5 becomes 127.
        return ConvertRgbToHsv((int)(color.r*255), (int)(color.g*255), (int)(color.b*255));
    }
    public static HsvColor ConvertRgbToHsv(double r, double b, double g)
    {
        double delta, min;
        double h = 0, s, v;
        min = Math.Min(Math.Min(r, g), b);
        v = Math.Max(Math.Max(r, g), b);
        delta = v - min;
        if (v == 0.0)
            s = 0;
        else
            s = delta / v;
        // Zero saturation (grey or black) has no hue, so 360 is used; the mirroring at the end
        // turns it into an H of 0.
        if (s == 0)
            h = 360.0;
        else
        {
            // Hue is first found as a sector offset: 0 near red, 2 near green, 4 near blue, with
            // the fraction taken from the other two channels. E.g. r=0, g=255, b=0 gives 2, then
            // 120 degrees, then H = 240 after mirroring.
            if (r == v)
                h = (g - b) / delta;
            else if (g == v)
                h = 2 + (b - r) / delta;
            else if (b == v)
                h = 4 + (r - g) / delta;
            h *= 60;
            // Wraps negative angles into range; an angle of exactly 0 also becomes 360, so pure
            // red ends up as H = 0.
            if (h <= 0.0)
                h += 360;
        }
        HsvColor hsvColor = new HsvColor();
        hsvColor.H = 360 - h;
        hsvColor.S = s;
        hsvColor.V = (v / 255);
        return hsvColor;
    }
    /**
* Converts an HSV color to an RGB color.
*/
    public static Color ConvertHsvToRgb(double h, double s, double v, float alpha)
    {
        double r = 0;
        double g = 0;
        double b = 0;
        // With no saturation every channel equals v, giving a grey.
        if (s == 0)
        {
            r = v;
            g = v;
            b = v;
        }
        else
        {
            int i;
            double f, p, q, t;
            // An h of exactly 360 maps to sector 0; any other h becomes a position 0–6 whose whole
            // part i picks the case and whose fraction f blends within it. E.g. h=90, s=1, v=1
            // gives h=1.5, i=1, f=0.5, so p=0, q=0.5, t=0.5, and case 1 gives (0.5, 1, 0).
            if (h == 360)
                h = 0;
            else
                h = h / 60;
            i = (int)h;
            f = h - i;

            p = v * (1.0 - s);
            q = v * (1.0 - (s * f));
            t = v * (1.0 - (s * (1.0 - f)));

            switch (i)
            {

                case 0:
                    r = v;
                    g = t;
                    b = p;
                    break;

                case 1:
                    r = q;
                    g = v;
                    b = p;
                    break;

                case 2:
                    r = p;
                    g = v;
                    b = t;
                    break;

                case 3:
                    r = p;
                    g = q;
                    b = v;
                    break;

                case 4:
                    r = t;
                    g = p;
                    b = v;
                    break;

                // Covers sector 5 and also any i outside 0–4, such as from a negative hue.
                default:
                    r = v;
                    g = p;
                    b = q;
                    break;
            }
        }
        return new Color((float)r, (float)g, (float)b, alpha);
    }

}
public struct HsvColor
{
    public double H;
    public double S;
    public double V;
    public HsvColor(double h, double s, double v)
    {
        H = h;
        S = s;
        V = v;
    }
    /// <summary>
    /// Maps H to 0–1 by dividing by 360; the setter scales back up.
    /// </summary>
    public float normalizedH
    {
        get
        {
            return (float)H / 360f;
        }
        set
        {
            H = value * 360;
        }
    }
    /// <summary>
    /// S and V are already fractions, so these accessors only convert to and from float.
    /// </summary>
    public float normalizedS
    {
        get
        {
            return (float)S / 1f;
        }
        set
        {
            S = value;
        }
    }
    public float normalizedV
    {
        get
        {
            return (float)V / 1f;
        }
        set
        {
            V = value;
        }
    }
    public override string ToString()
    {
        return "{" + H.ToString("f2") + "," + S.ToString("f2") + "," + V.ToString("f2") + "}";
    }
}
