/*
 * Plain COM-visible data holder for one window region: an id, X and Y offsets, width, height and a
 * skew angle. The constructor copies its optional arguments into the properties, so a
 * default-constructed instance has a null id and every number 0. No range checks are made, so
 * negative sizes or angles are stored as given.
 */
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class Window
    {
        //
        //  Constructor
        //
        public Window(string a_strId     = null,
                      int a_iOffsetX     = 0,
                      int a_iOffsetY     = 0,
                      int a_iWidth       = 0,
                      int a_iHeight      = 0,
                      int a_iSkewAngle   = 0)
        {
            Id      = a_strId;
            OffsetX = a_iOffsetX;
            OffsetY = a_iOffsetY;
            Width   = a_iWidth;
            Height  = a_iHeight;
            SkewAngle  = a_iSkewAngle;
        }

        //
        //  C# accessors
        //
        private string m_strId;
        private int m_iOffsetX;
        private int m_iOffsetY;
        private int m_iWidth;
        private int m_iHeight;
        private int m_iSkewAngle;

        public string Id
        {
            get { return m_strId; }
            set { m_strId = value; }
        }
        public int OffsetX
        {
            get { return m_iOffsetX; }
            set { m_iOffsetX = value; }
        }
        public int OffsetY
        {
            get { return m_iOffsetY; }
            set { m_iOffsetY = value; }
        }
        public int Width
        {
            get { return m_iWidth; }
            set { m_iWidth = value; }
        }
        public int Height
        {
            get { return m_iHeight; }
            set { m_iHeight = value; }
        }
        public int SkewAngle
        {
            get { return m_iSkewAngle; }
            set { m_iSkewAngle = value; }
        }
    }
}
