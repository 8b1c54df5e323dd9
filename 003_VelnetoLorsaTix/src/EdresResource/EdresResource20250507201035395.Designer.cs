namespace Velneto.LorsaTix.EdresResource {
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public class EdresResource20250507201035395 {
		
		public EdresResource20250507201035395() {
		}
	}
}
