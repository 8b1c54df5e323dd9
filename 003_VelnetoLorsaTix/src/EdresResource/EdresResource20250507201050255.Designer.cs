namespace Velneto.LorsaTix.EdresResource {
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public class EdresResource20250507201050255 {
		
		public EdresResource20250507201050255() {
		}
	}
}
