using System;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Units of length as the driver names them, and the conversion between them (pixels at a
    /// resolution in dots per inch).
    /// </summary>
    public class Units
    {
        public enum Unit { Inches, Centimeters, Pixels, TwelveHundredthsOfAnInch, Points }

        private static double PerInch(Unit a_unit, double a_dResolution)
        {
            switch (a_unit)
            {
                case Unit.Centimeters: return 2.54;
                case Unit.Pixels: return a_dResolution;
                case Unit.TwelveHundredthsOfAnInch: return 1200;
                case Unit.Points: return 72;
                default: return 1;
            }
        }

        public static double Convert(Unit a_unitFrom, Unit a_unitTo, double a_dValue, double a_dResolution)
        {
            return a_dValue / PerInch(a_unitFrom, a_dResolution) * PerInch(a_unitTo, a_dResolution);
        }

        /// <summary>
        /// The unit of a driver value (inches, centimeters, pixels, points, 1200ths); inches when unknown.
        /// </summary>
        public static Unit UnitFromName(string a_strName)
        {
            string strName = (a_strName ?? "").Trim().ToLowerInvariant();
            foreach (Unit unit in Enum.GetValues(typeof(Unit)))
            {
                if (unit.ToString().ToLowerInvariant() == strName)
                {
                    return unit;
                }
            }
            return strName.Contains("1200") ? Unit.TwelveHundredthsOfAnInch : strName.StartsWith("cent") ? Unit.Centimeters : strName.StartsWith("pix") ? Unit.Pixels : Unit.Inches;
        }
    }
}
