/*
 * Declares a second stateless class with the same shape, differing only in name.
 */
namespace Velneto.LorsaTix.EdresResource
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EdresResource20261023114354436
    {
        /// <summary>
        /// Constructing an instance has no side effects.
        /// </summary>
        public EdresResource20261023114354436()
        {

        }
    }
}
