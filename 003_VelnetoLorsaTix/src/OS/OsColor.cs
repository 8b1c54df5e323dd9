/*
 * Converts System.Drawing colors to and from six-digit hex strings, and between RGB and HSV with
 * every HSV component on a 0 to 1 scale. The hex methods and the HSV methods do not call each
 * other; HsvToRgb alone uses ColorValueFromFloat to turn each float channel into a byte. The hex
 * methods never throw to the caller: bad input falls back to black. Null, empty, unparsable or
 * Color.Empty input is also logged through OsLog.
 */
using System;
using System.Drawing;
using System.Globalization;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    	public class OsColor
	{
		public OsColor()
		{
		}
        /// <summary>
        /// Writes each channel as two lowercase hex digits in R, G, B order and drops alpha, so
        /// Color.FromArgb(255, 128, 0) gives "ff8000". Only Color.Empty takes the early "000000"
        /// path; a real black color is formatted normally.
        /// </summary>
        public static String ColorToLexicon(Color a_color)
        {
            String strRet = "000000";

            if (a_color.IsEmpty)
            {
                OsLog.WriteMessage("Invalid color: null or empty");
                return strRet;
            }

            // Each channel is already a byte, so masking with 255 leaves it unchanged and only
            // widens it to Int32 for the "x2" format.
            Int32 iR = ((int)255 & (int)a_color.R);
            Int32 iG = ((int)255 & (int)a_color.G);
            Int32 iB = ((int)255 & (int)a_color.B);
                    
            try
            {
                strRet = iR.ToString("x2") + iG.ToString("x2") + iB.ToString("x2");
            }
            catch
            {
                OsLog.WriteMessage("Invalid color: " + a_color.ToString());
                strRet = "000000";
            }
            return strRet;
        }

        /// <summary>
        /// Digits are taken from the right, two per channel starting at blue, so a short string
        /// leaves the leading channels short or zero. For example, "ff8000" gives (255, 128, 0),
        /// "abc" gives (0, 10, 188) and "f" gives (0, 0, 15).
        /// </summary>
        public static Color ColorFromLexicon(String a_str)
        {
            Int32 R, G, B;
            if (String.IsNullOrEmpty(a_str))
            {
                OsLog.WriteMessage("Invalid color lexicon string: null or empty");
                return Color.FromArgb(0, 0, 0);
            }
            try
            {
                // Anything longer than six characters, such as "#ff8000", reaches default and
                // gives black without a log entry. A non-hex character in a shorter string makes
                // Int32.Parse throw into the catch below.
                switch (a_str.Length)
                {
                    case 1:
                        R = 0;
                        G = 0;
                        B = Int32.Parse(a_str.Substring(0, 1), NumberStyles.HexNumber);
                        break;

                    case 2:
                        R = 0;
                        G = 0;
                        B = Int32.Parse(a_str.Substring(0, 2), NumberStyles.HexNumber);
                        break;

                    case 3:
                        R = 0;
                        G = Int32.Parse(a_str.Substring(0, 1), NumberStyles.HexNumber);
                        B = Int32.Parse(a_str.Substring(1, 2), NumberStyles.HexNumber);
                        break;

                    case 4:
                        R = 0;
                        G = Int32.Parse(a_str.Substring(0, 2), NumberStyles.HexNumber);
                        B = Int32.Parse(a_str.Substring(2, 2), NumberStyles.HexNumber);
                        break;

                    case 5:
                        R = Int32.Parse(a_str.Substring(0, 1), NumberStyles.HexNumber);
                        G = Int32.Parse(a_str.Substring(1, 2), NumberStyles.HexNumber);
                        B = Int32.Parse(a_str.Substring(3, 2), NumberStyles.HexNumber);
                        break;

                    case 6:
                        R = Int32.Parse(a_str.Substring(0, 2), NumberStyles.HexNumber);
                        G = Int32.Parse(a_str.Substring(2, 2), NumberStyles.HexNumber);
                        B = Int32.Parse(a_str.Substring(4, 2), NumberStyles.HexNumber);
                        break;

                    default:
                        R = 0;
                        G = 0;
                        B = 0;
                        break;
                }
            }
            catch
            {
                R = 0;
                G = 0;
                B = 0;
                OsLog.WriteMessage("Invalid color lexicon string: " + a_str);
            }

            return Color.FromArgb(R, G, B);
        }

        // Convert an HSV value to RGB.
        public static Color HsvToRgb(float a_fHue, float a_fSat, float a_fVal)
        {
            // All three inputs are expected on a 0 to 1 scale. The resulting channels are those
            // fractions times 255, truncated by ColorValueFromFloat.
            float fRed, fGreen, fBlue;

            // Zero value gives black whatever the hue. Zero saturation gives a gray of that value,
            // for example value 0.5 gives (127, 127, 127).
            if (a_fVal <= 0)
            {
                fRed = fGreen = fBlue = 0;
            }
            else if (a_fSat <= 0)
            {
                fRed = fGreen = fBlue = a_fVal;
            }
            else
            {
                // hf splits the hue circle into six sectors: i picks the sector and f is the
                // position within it. pv, qv and tv are the low, falling and rising channel
                // levels. For hue 0.5, saturation 1 and value 1: hf = 3, i = 3, f = 0, pv = 0 and
                // qv = 1, so the result is (0, 255, 255).
                float hf = a_fHue * 6;
                int i = (int)Math.Floor(hf);
                float f = hf - i;
                float pv = a_fVal * (1 - a_fSat);
                float qv = a_fVal * (1 - a_fSat * f);
                float tv = a_fVal * (1 - a_fSat * (1 - f));
                switch (i)
                {
                    case 0:
                    // Case 6 catches a hue of 1, where f is 0 and tv equals pv, giving the same
                    // color as hue 0.
                    case 6:
                        fRed = a_fVal;
                        fGreen = tv;
                        fBlue = pv;
                        break;
                    case 1:
                        fRed = qv;
                        fGreen = a_fVal;
                        fBlue = pv;
                        break;
                    case 2:
                        fRed = pv;
                        fGreen = a_fVal;
                        fBlue = tv;
                        break;
                    case 3:
                        fRed = pv;
                        fGreen = qv;
                        fBlue = a_fVal;
                        break;
                    case 4:
                        fRed = tv;
                        fGreen = pv;
                        fBlue = a_fVal;
                        break;
                    case 5:
                        fRed = a_fVal;
                        fGreen = pv;
                        fBlue = qv;
                        break;
                    // Hues below 0, or from 7/6 upward, land here and give a gray of the value
                    // instead of wrapping around the circle.
                    default:
                        fRed = fGreen = fBlue = a_fVal;
                        break;
                }
            }
            return Color.FromArgb(ColorValueFromFloat(fRed),
                                  ColorValueFromFloat(fGreen),
                                  ColorValueFromFloat(fBlue));
        }

        // Convert an RGB value to HSV.
        public static void RgbToHsv(Color a_color, ref float a_fHue, ref float a_fSat, ref float a_fVal)
        {
            // Channels are scaled to 0 to 1. Value is the largest channel and saturation is the
            // spread divided by it. Hue and saturation stay 0 for grays, where max equals min.
            float fRed = a_color.R / 255.0F;
            float fGreen = a_color.G / 255.0F;
            float fBlue = a_color.B / 255.0F;
            float fMax = fRed;
            if (fGreen > fMax) fMax = fGreen;
            if (fBlue > fMax) fMax = fBlue;
            float fMin = fRed;
            if (fGreen < fMin) fMin = fGreen;
            if (fBlue < fMin) fMin = fBlue;
            a_fHue = a_fSat = 0.0F;
            a_fVal = fMax;
            if (fMax != fMin)
            {
                float fDelta = fMax - fMin;
                a_fSat = fDelta / fMax;
                // Red counts as the maximum only when it strictly exceeds both others; ties fall
                // to the green or blue formula. For example, (255, 255, 0) takes the green branch:
                // (0 − 1) / 1 + 2 = 1, then 1/6.
                if ((fRed > fGreen) && (fRed > fBlue))
                {
                    // Adding 6 when green is below blue keeps the red-sector hue non-negative. For
                    // example, (255, 0, 128) gives (0 − 0.502) / 1 + 6 ≈ 5.498, and after dividing
                    // by 6 the hue is ≈ 0.916.
                    a_fHue = (fGreen - fBlue) / fDelta + (fGreen < fBlue ? 6 : 0);
                }
                else if (fGreen > fBlue)
                {
                    a_fHue = (fBlue - fRed) / fDelta + 2.0F;
                }
                else
                {
                    a_fHue = (fRed - fGreen) / fDelta + 4.0F;
                }
                a_fHue = a_fHue / 6.0F;
            }

        }

        /// <summary>
        /// Truncates rather than rounds, so 0.999 gives 254. Results outside 0 to 255 are clamped
        /// to the nearest end.
        /// </summary>
        static private Int32 ColorValueFromFloat(float a_fValue)
        {
            int nValue = (int)(a_fValue * 255.0F);
            if (nValue < 0)
                return 0;
            else if (nValue > 255)
                return 255;
            return nValue;
        }
    }

}
