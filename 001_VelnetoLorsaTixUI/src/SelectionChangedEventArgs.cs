/*
 * Packages one selection-region change into an event argument object for listeners: the
 * selection's id, its bounding rectangle, its rotation angle and the kind of change. The
 * constructor fixes all four values, and get-only properties only read them afterwards, so every
 * handler sees exactly what the raiser passed in.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI
{
    /// <summary>
    /// Selection Changed Event Args
    /// </summary>
    [ComVisible(true)]
    public class SelectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Copied as given with no null or empty check, so a null id reaches listeners unchanged.
        /// </summary>
        private string m_strSelectionId;
        private Rectangle m_rectangle;
        /// <summary>
        /// Kept exactly as passed, with no range check or normalisation.
        /// </summary>
        private float m_fAngle;
        private SelectionFrame.ChangeMode m_changemode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="a_strId">Selection Id</param>
        /// <param name="a_rectangle">Selection Rectangle</param>
        /// <param name="a_fAngle">Angle</param>
        /// <param name="a_changemode">Type of Change</param>
        public SelectionChangedEventArgs(string a_strId, Rectangle a_rectangle,
                                         float a_fAngle, SelectionFrame.ChangeMode a_changemode)
        {
            m_strSelectionId = a_strId;
            m_rectangle = a_rectangle;
            m_fAngle = a_fAngle;
            m_changemode = a_changemode;
        }

        /// <summary>
        /// Selection Id
        /// </summary>
        public string SelectionId
        {
            get { return m_strSelectionId; }
        }

        /// <summary>
        /// Selection Rectangle
        /// </summary>
        public Rectangle Rectangle
        {
            // Rectangle is a struct, so callers receive a copy and editing it leaves these args
            // unchanged.
            get { return m_rectangle; }
        }

        /// <summary>
        /// Angle
        /// </summary>
        public float Angle
        {
            get { return m_fAngle; }
        }

        /// <summary>
        /// Type of Change
        /// </summary>
        public SelectionFrame.ChangeMode TypeOfChange
        {
            get { return m_changemode; }
        }
    }
}
