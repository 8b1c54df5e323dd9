/*
 * Converts text to and from Base64 through UTF-8 bytes, with decoding that returns a
 * caller-supplied default instead of throwing.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Provides conversion methods
    /// </summary>
    [ComVisible(true)]
    public class OsConvert
    {
        public static string StringFromBase64( string a_szbase64, string a_szDefault = "" )
        {
            if ( string.IsNullOrEmpty( a_szbase64 ) )
            {
                return a_szDefault;
            }
            byte[] combytes;
            // Malformed Base64, such as a bad length or illegal characters, throws here, and any
            // exception returns the default.
            try
            {
				combytes = Convert.FromBase64String( a_szbase64 );
            }
            catch ( Exception )
            {
                return a_szDefault;
            }
			return Encoding.UTF8.GetString( combytes );
        }

		public static string StringToBase64( string a_sz )
		{
            if ( string.IsNullOrEmpty( a_sz ) )
            {
                // A null input becomes an empty string, so it encodes to an empty string instead
                // of throwing.
                a_sz = "";
            }
			byte[] strbytes = Encoding.UTF8.GetBytes( a_sz );
			return Convert.ToBase64String( strbytes );
		}

    }
}
