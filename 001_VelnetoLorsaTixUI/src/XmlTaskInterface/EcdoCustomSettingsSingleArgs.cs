using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Builds the "ecdocustomsettingssingle" command from an EcdoCustomSingle and its outline
    /// rectangles.
    /// </summary>
    [ComVisible(true)]
    public class EcdoCustomSettingsSingleArgs
    {
        #region Constructor(s), Destructor

        public EcdoCustomSettingsSingleArgs(EcdoCustomSingle a_ecdocustomsingle = null)
        {
            this.EcdoCustomSingle = a_ecdocustomsingle;
        }
        #endregion

        #region CLI Interface

        /// <summary>
        /// The <c>ToCommand</c> method returns an argument that can be used to execute this command.
        /// </summary>
        /// <returns>The argument to execute a command.</returns>
        public OsXmlTask.Argument ToCommand()
        {
            List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();

            if (null != this.EcdoCustomSingle)
            {
                // Unlike the other builders, "ecdo" is added even when its value is null.
                listArgs.Add(new OsXmlTask.Argument("ecdo", this.EcdoCustomSingle.Ecdo));
                // containsbackground is always sent; Text is never sent.
                listArgs.Add(new OsXmlTask.Argument("containsbackground", OsXmlTask.Argument.ToTrueFalse(this.EcdoCustomSingle.ContainsBackground)));

                if (null != this.EcdoCustomSingle.OutlineItemArray)
                {
                    // Each outline adds four arguments in a fixed order (x, y, width, height), so
                    // the receiver groups them by position: two outlines give eight arguments
                    // after containsbackground. A null item in the list would throw here.
                    foreach (OutlineItem outlineItem in this.EcdoCustomSingle.OutlineItemArray)
                    {
                        // ToString uses the current culture.
                        listArgs.Add(new OsXmlTask.Argument("imageoffsetx", outlineItem.ImageOffsetX.ToString()));
                        listArgs.Add(new OsXmlTask.Argument("imageoffsety", outlineItem.ImageOffsetY.ToString()));
                        listArgs.Add(new OsXmlTask.Argument("imagewidth", outlineItem.ImageWidth.ToString()));
                        listArgs.Add(new OsXmlTask.Argument("imageheight", outlineItem.ImageHeight.ToString()));
                    }
                }
            }

            return new OsXmlTask.Argument("ecdocustomsettingssingle", listArgs);
        }
        #endregion

        #region CLI Properties

        /// <summary>
        /// The <c>EcdoCustomSingle</c> property gets/sets the EcdoCustom Single object to use,
        /// instead of passing the contents of the underlying Single data.
        /// </summary>
        public EcdoCustomSingle EcdoCustomSingle
        {
            get
            {
                return m_ecdocustomsingle;
            }
            set
            {
                m_ecdocustomsingle = value;
            }
        }
        #endregion

        #region Member Variables

        /// <summary>
        /// Member variable of <c>EcdoCustomSingle</c> property.
        /// </summary>
        private EcdoCustomSingle m_ecdocustomsingle;
        #endregion
    }
}
