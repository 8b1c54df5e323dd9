using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Builds the "ecdocustomsettingsmultiple" command from an EcdoCustomMultiple.
    /// </summary>
    [ComVisible(true)]
    public class EcdoCustomSettingsMultipleArgs
    {
        #region Constructor(s), Destructor

        public EcdoCustomSettingsMultipleArgs(EcdoCustomMultiple a_ecdocustommultiple = null)
        {
            this.EcdoCustomMultiple = a_ecdocustommultiple;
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

            // A null EcdoCustomMultiple gives the command with no arguments.
            if (null != this.EcdoCustomMultiple)
            {
                // Unlike the other builders, "ecdo" is added even when its value is null.
                listArgs.Add(new OsXmlTask.Argument("ecdo", this.EcdoCustomMultiple.Ecdo));

                if (null != this.EcdoCustomMultiple.EcdoSingleArray)
                {
                    // Each "ecdosingle" argument repeats the same name, so the receiver depends on
                    // their order; duplicates are not removed.
                    foreach (string strEcdoSingle in this.EcdoCustomMultiple.EcdoSingleArray)
                    {
                        listArgs.Add(new OsXmlTask.Argument("ecdosingle", strEcdoSingle));
                    }
                }
            }

            return new OsXmlTask.Argument("ecdocustomsettingsmultiple", listArgs);
        }
        #endregion

        #region CLI Properties

        /// <summary>
        /// The <c>EcdoCustomMultiple</c> property gets/sets the EcdoCustom Multiple object to use,
        /// instead of passing the contents of the underlying Multiple data.
        /// </summary>
        public EcdoCustomMultiple EcdoCustomMultiple
        {
            get
            {
                return m_ecdocustommultiple;
            }
            set
            {
                m_ecdocustommultiple = value;
            }
        }
        #endregion

        #region Member Variables

        /// <summary>
        ///  Member variable of <c>EcdoCustomMultiple</c> property.
        /// </summary>
        private EcdoCustomMultiple m_ecdocustommultiple;
        #endregion
    }
}
