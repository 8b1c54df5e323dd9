namespace Velneto.LorsaTix.EdresResource {
    [global::System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class EdresResource20250808090922875 {
        
        public EdresResource20250808090922875() {
        }
    }
}
