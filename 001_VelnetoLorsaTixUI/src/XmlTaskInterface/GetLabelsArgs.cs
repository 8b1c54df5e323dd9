using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// Builds the "getlabels" command, sending each label at most once.
	/// </summary>
	[ComVisible(true)]
	public class GetLabelsArgs
	{
		public GetLabelsArgs(List<string> a_listLabels = null)
		{
			// A null list is replaced by an empty one so that Labels starts out non-null. The
			// property setter can still set it back to null, and ToArgs handles that case.
			if (a_listLabels != null) {
				this.Labels = a_listLabels;
			} else {
				this.Labels = new List<string>();
			}
		}

		public OsXmlTask.Argument ToCommand()
		{
			return new OsXmlTask.Argument("getlabels", ToArgs());
		}
		/// <summary>
		/// The <c>Labels</c> property gets/sets the camera window value labels to get.
		/// </summary>
		public List<string> Labels
		{
			get
			{
				 return m_listLabels;
			}
			set
			{
				 m_listLabels = value;
			}
		}


		/// <summary>
		/// The search is linear, so n labels cost up to n² comparisons; the first occurrence of
		/// each label keeps its place. For example, a, b, a gives a, b.
		/// </summary>
		private List<OsXmlTask.Argument> ToArgs()
		{
			// ensure we don't add duplicate keys.
			bool blIsAdded = false;

			List<OsXmlTask.Argument> args = new List<OsXmlTask.Argument>();
			if (null != m_listLabels) {
				foreach (string label in m_listLabels) {
					blIsAdded = false;
					// avoid adding duplicate keys
					foreach (OsXmlTask.Argument arg in args) {
						// This uses string equality, which is case-sensitive, so "A" and "a" are
						// both sent.
						if (arg.Value == label) {
							blIsAdded = true;
							break;
						}
					}
					if (blIsAdded == false) {
						args.Add(new OsXmlTask.Argument("labels", label));
					}
				}
			}
			return args;
		}

		/// <summary>
		///  Member variable of <c>Labels</c> property.
		/// </summary>
		private List<string> m_listLabels;
	}
}
