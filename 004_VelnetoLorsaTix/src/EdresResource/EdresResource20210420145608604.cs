/*
 * Exposes an otherwise empty class to COM, which can create it through its public parameterless
 * constructor.
 */
namespace Velneto.LorsaTix.EdresResource {
    [System.Runtime.InteropServices.ComVisible(true)] public class EdresResource20210420145608604 {
        public EdresResource20210420145608604() { }
    }
}
