namespace Velneto.LorsaTix.EdresResource {
    [global::System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class EdresResource20250808090913733 {
        
        public EdresResource20250808090913733() {
        }
    }
}
