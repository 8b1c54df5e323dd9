/*
 * Stands in for the WinForms MessageBox with the same Show overloads, each forwarding to
 * ShowInternal, which shows a MessageBoxForm as a modal dialog. Overloads without an owner window
 * use DriverFormBase.MessageBoxParent(); missing arguments default to an empty caption, an OK
 * button, no icon and the first button as default.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.DriverForms
{
  [ComVisible(true)]
  public class MessageBox
  {
    /// <summary>
    /// The owner is looked up anew on every call.
    /// </summary>
    public static DialogResult Show(String a_szText)
    {
      return ShowInternal(DriverFormBase.MessageBoxParent(), a_szText,
        "", MessageBoxButtons.OK, MessageBoxIcon.None,
        MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(IWin32Window a_iwin32window,
      String a_szText)
    {
      return ShowInternal(a_iwin32window, a_szText,
        "", MessageBoxButtons.OK,
        MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(String a_szText, String a_szCaption)
    {
      return ShowInternal(DriverFormBase.MessageBoxParent(), a_szText,
        a_szCaption, MessageBoxButtons.OK, MessageBoxIcon.None,
        MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(IWin32Window a_iwin32window,
      String a_szText, String a_szCaption)
    {
      return ShowInternal(a_iwin32window, a_szText,
        a_szCaption, MessageBoxButtons.OK,
        MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(String a_szText, String a_szCaption, MessageBoxButtons a_messageboxbuttons)
    {
      return ShowInternal(DriverFormBase.MessageBoxParent(), a_szText,
        a_szCaption, a_messageboxbuttons, MessageBoxIcon.None,
        MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(IWin32Window a_iwin32window,
      String a_szText, String a_szCaption, MessageBoxButtons a_messageboxbuttons)
    {
      return ShowInternal(a_iwin32window, a_szText,
        a_szCaption, a_messageboxbuttons,
        MessageBoxIcon.None, MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(String a_szText, String a_szCaption,
      MessageBoxButtons a_messageboxbuttons, MessageBoxIcon a_messageboxicon)
    {
      return ShowInternal(DriverFormBase.MessageBoxParent(), a_szText,
        a_szCaption, a_messageboxbuttons, a_messageboxicon,
        MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(IWin32Window a_iwin32window,
      String a_szText, String a_szCaption, MessageBoxButtons a_messageboxbuttons,
      MessageBoxIcon a_messageboxicon)
    {
      return ShowInternal(a_iwin32window, a_szText,
        a_szCaption, a_messageboxbuttons, a_messageboxicon,
        MessageBoxDefaultButton.Button1);
    }

    public static DialogResult Show(String a_szText, String a_szCaption,
      MessageBoxButtons a_messageboxbuttons, MessageBoxIcon a_messageboxicon,
      MessageBoxDefaultButton a_messageboxdefaultbutton)
    {
      return ShowInternal(DriverFormBase.MessageBoxParent(), a_szText,
        a_szCaption, a_messageboxbuttons, a_messageboxicon,
        a_messageboxdefaultbutton);
    }

    public static DialogResult Show(IWin32Window a_iwin32window,
      String a_szText, String a_szCaption, MessageBoxButtons a_messageboxbuttons,
      MessageBoxIcon a_messageboxicon, MessageBoxDefaultButton a_messageboxdefaultbutton)
    {
      return ShowInternal(a_iwin32window, a_szText,
          a_szCaption, a_messageboxbuttons, a_messageboxicon,
          a_messageboxdefaultbutton);
    }

    private static DialogResult ShowInternal(IWin32Window a_iwin32window,
      String a_szText, String a_szCaption, MessageBoxButtons a_messageboxbuttons,
      MessageBoxIcon a_messageboxicon, MessageBoxDefaultButton a_messageboxdefaultbutton)
    {
      // The form is disposed once the dialog closes; the result is whatever ShowDialog returns.
      using (MessageBoxForm messageboxform = new MessageBoxForm(
        a_szText, a_szCaption, a_messageboxbuttons,
        a_messageboxicon, a_messageboxdefaultbutton))
      {
        return messageboxform.ShowDialog(a_iwin32window);
      }
    }
  }
}
