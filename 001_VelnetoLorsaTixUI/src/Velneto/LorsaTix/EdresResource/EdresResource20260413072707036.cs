/*
 * Exposes to COM a class whose only member is an empty public parameterless constructor.
 */
namespace Velneto.LorsaTix.EdresResource
{
   using System.Management;
   using Microsoft.Win32;
   using System.Runtime.InteropServices;

  [ComVisibleAttribute(true)]
  public class EdresResource20260413072707036
  {
    public EdresResource20260413072707036() 
    {
    } 
  }
}
