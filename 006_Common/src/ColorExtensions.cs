/*
 * Formats a colour's red, green and blue channels as (R,G,B), ignoring alpha.
 */
using System.Drawing;

public static class ColorExtensions
{

    public static string FormatToString(this Color clr)
    {
        return "(" + clr.R + "," + clr.G + "," + clr.B + ")";
    }

}
