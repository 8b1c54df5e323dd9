using System;
using System.Linq;
using System.Globalization;
using Velneto.LorsaTix.OS.Logging;
// H2786 Sets OS-specific DisplayFactor and Units.
using Unit = Velneto.LorsaTix.OS.Units.Unit;
// H2786 End

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// UI conversion constants and methods.
    /// </summary>
    /// <remarks>
    /// Provides conversion from 1/1200 inch units into the localized UI units
    /// and back from the localized units into 1/1200 inch units.
    /// Provides the abbreviation for the units.
    /// </remarks>
    // H2738 Needs to be ComVisible for UEI.
    [System.Runtime.InteropServices.ComVisible(true)]
    // H2738 End
    public static class UiConvert
    {
        /// <summary>
        /// Class constructor.
        /// </summary>
        static UiConvert()
        {
            // H2786 Sets OS-specific DisplayFactor and Units.
            DisplayFactorFor1200Inch = 1.0;
            // Together with a factor of 1.0, the defaults display raw 1/1200 inch numbers with 0
            // decimal places and no unit suffix.
            Units = Unit.TwelveHundredthsOfAnInch;
            // H2786 End
            UnitsText = "";
        }

        /// <summary>
        /// Converts 1/1200 inch units units to display values.
        /// </summary>
        /// <param name="a_l1200InchValue">value in units of 1/1200 inch.</param>
        /// <returns>the display value.</returns>
        public static decimal From1200ToDisplay(long a_l1200InchValue)
        {
            // Goes through double because the factor is a double. For example, 12600 with a factor
            // of 1/1200 gives 10.5.
            return (Convert.ToDecimal(Convert.ToDouble(a_l1200InchValue) * DisplayFactorFor1200Inch));
        }

        /// <summary>
        /// Converts a 1/1200 inch value into a display string with the proper number
        /// of decimal places and formatting.
        /// </summary>
        /// <param name="a_l1200InchValue">value in units of 1/1200 inch.</param>
        /// <returns>string of the display value including any decimal places needed.</returns>
        // H2786 Use DecimalPlaces from Unit instead.
        public static string From1200ToDisplayText(long a_l1200InchValue)
        {
            string strDisplayValue = "";
            decimal decDisplayValue = UiConvert.From1200ToDisplay(a_l1200InchValue);
            // The getter is read once, so a change to Units during the call cannot change which
            // branch or format is used.
            int iDecimalPlaces = DecimalPlaces;
            if (DecimalPlaces > 0)
            {
                // Rounds first so that the "F" format and the stored value agree. The invariant
                // culture always gives a '.' separator, whatever the user's locale.
                decDisplayValue = Math.Round(decDisplayValue, iDecimalPlaces);
                strDisplayValue = decDisplayValue.ToString("F" + iDecimalPlaces.ToString(), CultureInfo.InvariantCulture);
            }
            else
            {
                // Convert.ToInt64 rounds halves to even: 2.5 gives "2" and 3.5 gives "4".
                strDisplayValue = Convert.ToInt64(decDisplayValue).ToString();
            }

            return strDisplayValue;
        // H2786 End
        }

        // H2786 Hardware independence
        /// <summary>
        /// Gets or sets the 1/1200 inch conversion factor.
        /// </summary>
        /// <value>value by which to multiply any number in 1/1200 inch units in order
        /// to convert it to the local units.</value>
        public static double DisplayFactorFor1200Inch { get; set; }

        /// <summary>
        /// Gets the number of decimal places to be displayed in the text for the current Units.
        /// </summary>
        public static int DecimalPlaces
        {
            get
            {
                // Any Unit not listed here, including ones added later, gets 2 decimal places
                // through the default case.
                switch (Units)
                {
                    case Unit.Points:
                    case Unit.Pixels:
                    case Unit.TwelveHundredthsOfAnInch:
                        return 0;

                    case Unit.Centimeters:
                    case Unit.Inches:
                    default:
                        return 2;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of measurement units used for display.
        /// </summary>
        public static Unit Units { get; set; }
        // H2786 End

        /// <summary>
        /// Gets or sets the abbreviation for the units of measurement.
        /// </summary>
        public static string UnitsText { get; set; }
    }
}
