/*
 * SetAlpha changes only the alpha of the material's _Color, and ToColor parses an RRGGBB hex
 * string, with or without '#', into an opaque Color.
 */
using System.Globalization;
using UnityEngine;

public static class MaterialExtensions
{
    public static void SetAlpha(this Material material, float alpha)
    {
        var c = material.color;
        c.a = alpha;
        material.SetColor("_Color", c);
    }
    
    public static Color ToColor(this string hex)
    {
        hex = hex.Trim('#');
        var nstyle = NumberStyles.HexNumber;
        
        // Only the first six hex digits are read; "#FF8000" gives (255, 128, 0, 255), and a
        // shorter string throws.
        var r = byte.Parse(hex.Substring(0, 2), nstyle);
        var g = byte.Parse(hex.Substring(2, 2), nstyle);
        var b = byte.Parse(hex.Substring(4, 2), nstyle);
        return new Color32(r, g, b, (byte)255);
    }
}
