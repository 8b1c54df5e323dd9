using System.Drawing;
using System.IO;
using System.Reflection;

namespace Velneto.LorsaTix.UI.Properties
{
    /// <summary>
    /// The images of the UI part, embedded beside this file (blank placeholders for the missing art).
    /// </summary>
    internal class Resources
    {
        internal static Bitmap ColorPicker_Location { get { return Load("ColorPicker_Location.png"); } }
        internal static Bitmap ColorPicker_LocationInvert { get { return Load("ColorPicker_LocationInvert.png"); } }
        internal static Bitmap ColorPicker_LocationBrightness { get { return Load("ColorPicker_LocationBrightness.png"); } }

        private static Bitmap Load(string a_strName)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(Resources), a_strName);
            return new Bitmap(stream);
        }
    }
}
