using System.Drawing;
using System.IO;
using System.Resources;

namespace Velneto.LorsaTix.DrvAssitUi.Properties
{
    /// <summary>
    /// The program's images, from Resources.resx (blank placeholders).
    /// </summary>
    internal class Resources
    {
        private static ResourceManager ms_resourcemanager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (ms_resourcemanager == null)
                {
                    ms_resourcemanager = new ResourceManager("Velneto.LorsaTix.DrvAssitUi.Properties.Resources", typeof(Resources).Assembly);
                }
                return ms_resourcemanager;
            }
        }

        internal static Bitmap Help
        {
            get { return GetBitmap("Help"); }
        }

        internal static Bitmap StatusWarning
        {
            get { return GetBitmap("StatusWarning"); }
        }

        private static Bitmap GetBitmap(string a_strName)
        {
            return new Bitmap(new MemoryStream((byte[])ResourceManager.GetObject(a_strName)));
        }
    }
}
