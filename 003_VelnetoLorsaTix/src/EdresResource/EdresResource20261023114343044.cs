/*
 * Declares a stateless class whose only member is a public parameterless constructor.
 */
namespace Velneto.LorsaTix.EdresResource
{
    /// <summary>
    /// COM clients create instances through that public default constructor.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class EdresResource20261023114343044
    {
        /// <summary>
        /// default constructor
        /// </summary>
        public EdresResource20261023114343044() { }
    }
}
