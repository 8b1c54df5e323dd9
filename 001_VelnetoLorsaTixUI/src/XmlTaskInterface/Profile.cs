/*
 * Holds one profile entry, filled either directly through the first constructor or from an
 * OsXmlTask argument list by ParseProfile. Equals and GetHashCode use five of the seven fields.
 * ProfileState and GraphicFilename are left out, so two profiles that differ only in those compare
 * equal and hash alike. Parsing resets every field, then copies recognised arguments in list
 * order, and the last duplicate wins.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     Profile class for loading ChildProfile info from OsXmlTask.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class Profile
	{
		// ----- Public Methods and Initializers -----

		public Profile(
			String a_strValue = null,
			String a_strText = null,
			bool a_blReadOnly = false,
			bool a_blDefault = false,
			String a_strProfileId = null,
			String a_strProfileState = null,
			String a_strGraphicFilename = null)
		{
			Value = a_strValue;
			Text = a_strText;
			ReadOnly = a_blReadOnly;
			Default = a_blDefault;
			ProfileId = a_strProfileId;
			ProfileState = a_strProfileState;
			GraphicFilename = a_strGraphicFilename;
		}



		/// <summary>
		/// All fields are reset inside ParseProfile, so a profile built from a null or empty list
		/// ends with null strings and both flags false.
		/// </summary>
		public Profile(
			List<Argument> a_listArgs = null)
		{
			ParseProfile(a_listArgs);
		}


        public override bool Equals(object a_object)
        {
            // The exact-type test means an instance of a derived class never equals a plain
            // Profile, which keeps the comparison symmetric.
            if (a_object == null || this.GetType() != a_object.GetType())
                return false;

            Profile prof = a_object as Profile;

            if (prof == null)
                return false;

            // Strings compare with ==, which is ordinal and case-sensitive: profiles with Text
            // "Main" and "main" are not equal.
            bool bResult = (prof.Default == this.Default)
                           && (prof.ProfileId == this.ProfileId)
                           && (prof.ReadOnly == this.ReadOnly)
                           && (prof.Text == this.Text)
                           && (prof.Value == this.Value);
            return bResult;
        }



        public override int GetHashCode()
        {
            // Built from exactly the fields Equals compares, so equal profiles always hash
            // equally; a null string contributes 0 to the XOR.
            int nResult = Default.GetHashCode()
                          ^ ((ProfileId == null) ? (0) : (ProfileId.GetHashCode()))
                          ^ ReadOnly.GetHashCode()
                          ^ ((Text == null) ? (0) : (Text.GetHashCode()))
                          ^ ((Value == null) ? (0) : (Value.GetHashCode()));

            return nResult;  
        }



		// ---------- Public Properties ----------
		
		public String Value
		{
			get { return m_strValue; }

			set { m_strValue = value; }
		}

		public String Text
		{
			get { return m_strText; }

			set { m_strText = value; }
		}

		public bool ReadOnly
		{
			get { return m_blReadOnly; }

			set { m_blReadOnly = value; }
		}
		
		public bool Default
		{
			get { return m_blDefault; }

			set { m_blDefault = value; }
		}

		public String ProfileId
		{
			get { return m_strProfileId; }

			set { m_strProfileId = value; }
		}

		public String ProfileState
		{
			get { return m_strProfileState; }

			set { m_strProfileState = value; }
		}

		public String GraphicFilename
		{
			get { return m_strGraphicFilename; }

			set { m_strGraphicFilename = value; }
		}


		// ---------- Private Members ----------

		private void ParseProfile(
			List<Argument> a_listArgs)
		{
			Value = null;
			Text = null;
			ReadOnly = false;
			Default = false;
			ProfileId = null;
			ProfileState = null;
			GraphicFilename = null;

			// A null list is only logged; the reset values above remain.
			if (a_listArgs == null)
			{
				OsLog.WriteMessage(
					"Null argument: a_listArgs");
				return;
			}

			foreach (Argument argIter in a_listArgs)
			{
				// This return ends the whole parse, not just this argument. For value="A", then
				// text with a null value, then readonly="true", Value stays "A" but ReadOnly stays
				// false, because the third argument is never read.
				if (argIter.Value == null)
				{
					OsLog.WriteMessage(
						"Missing argument value: "
						+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
					return;
				}

				switch (argIter.Name)
				{
					case "value":
						Value = argIter.Value;
						break;

					case "text":
						Text = argIter.Value;
						break;

					case "readonly":
						// Both flags go through the Argument's FromTrueFalse helper, with false
						// passed in.
						ReadOnly = argIter.FromTrueFalse(false);
						break;

					case "default":
                        Default = argIter.FromTrueFalse(false);
						break;

					case "profileid":
						ProfileId = argIter.Value;
						break;

					case "profilestate":
						ProfileState = argIter.Value;
						break;

					case "graphicfilename":
						GraphicFilename = argIter.Value;
						break;

					default:
						OsLog.WriteDebugMessage(
							"Unexpected argument: "
							+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
						break;
				}
			}
		}

		// ----- Private Member Data -----

		private String m_strValue;
		private String m_strText;
		private bool m_blReadOnly;
		private bool m_blDefault;
		private String m_strProfileId;
		private String m_strProfileState;
		private String m_strGraphicFilename;

	}	// End of class Profile
}
