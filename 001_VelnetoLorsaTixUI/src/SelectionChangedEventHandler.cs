using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI
{
    /// <summary>
    /// Raised by a selection frame when the user moved, sized or turned it.
    /// </summary>
    [ComVisible(true)]
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
