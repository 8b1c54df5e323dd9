/*
 * Declares two empty classes exposed to COM, each with only a public parameterless constructor and
 * no fields or behavior.
 */
namespace Velneto.LorsaTix.EdresResource {
	using System.Xml.XPath;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.Drawing.Imaging;
	using System.ServiceProcess;

	/// <summary>
	/// COM clients can only create a .NET class through a public parameterless constructor like the
	/// one below.
	/// </summary>
	[ComVisible(true)]
	public class EdresResource20250808090827825 {
		public EdresResource20250808090827825() {
		}
	}

	[ComVisible(true)]
	public class EdresResource20250808090838138 {
		public EdresResource20250808090838138() {
		}
	}
}
