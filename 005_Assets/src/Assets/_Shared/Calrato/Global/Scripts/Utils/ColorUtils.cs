/*
 * Color helpers that share no state. One parses hex strings into Color. One averages a texture's
 * pixels into an opaque Color32, with the summing done on a worker thread. One classifies a color
 * as light or dark by weighted brightness.
 */
using System.Threading.Tasks;
using UnityEngine;

namespace CalraTo.Utils
{
    public static class ColorUtils
    {
        /// <summary>
        /// Accepts RRGGBB or RRGGBBAA, with "0x" and "#" removed anywhere in the string. For
        /// example, "#FF8000" gives (1, 0.502, 0, 1). Characters that are not hex digits make
        /// byte.Parse throw.
        /// </summary>
        public static Color Parse(this string hex)
        {
            Color newCcolor = Color.black;

            hex = hex.Trim();
            hex = hex.Replace("0x", "");
            hex = hex.Replace("#", "");

            // Strings shorter than six characters after cleanup return opaque black.
            if (hex.Length >= 6)
            {
                byte a = 255;
                byte r = 0;
                byte g = 0;
                byte b = 0;

                r = byte.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
                g = byte.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
                b = byte.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);

                // Alpha is read only with eight or more characters, and anything after the eighth
                // is ignored; otherwise alpha stays 255.
                if (hex.Length >= 8)
                {
                    a = byte.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
                }

                newCcolor = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
            }

            return newCcolor;
        }

        public static async Task<Color32> GetAverageColorFromTextureAsync(Texture2D tex)
        {

            if (tex == null)
            {
                Debug.LogWarning("[ColorUtils]: GetAverageColorFromTextureAsync - given texture is null");
                // A null texture yields white rather than an exception.
                return Color.white;
            }

            // Pixels are read on the calling thread because Unity texture APIs must run on the
            // main thread; only the summing moves to Task.Run.
            Color32[] texColors = tex.GetPixels32();
            return await Task.Run(() =>
                                            {
                                                int total = texColors.Length;
                                                float r = 0;
                                                float g = 0;
                                                float b = 0;

                                                for (int i = 0; i < total; i++)
                                                {
                                                    r += texColors[i].r;
                                                    g += texColors[i].g;
                                                    b += texColors[i].b;
                                                }

                                                // Each channel is the mean, truncated by the byte
                                                // cast. For example, pixels (255,0,0) and (0,0,0)
                                                // average to (127,0,0). Alpha is always 255.
                                                return new Color32((byte)(r / total), (byte)(g / total), (byte)(b / total), 255);
                                            });
        }

        public static bool IsColorLight(Color32 color)
        {
            // A weighted root of squared channels. White gives 255, which counts as light. Pure
            // blue gives sqrt(0.114 × 65025) ≈ 86.1, which counts as dark. Byte products reach at
            // most 65025, so the int math does not overflow.
            double YIQ = Mathf.Sqrt(0.299f * (color.r * color.r) + 0.587f * (color.g * color.g) + 0.114f * (color.b * color.b));
            if (YIQ > 127.5f)
            {
                return true;
            }
            return false;
        }
    }
}
