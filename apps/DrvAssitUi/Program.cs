using System;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;

namespace Velneto.LorsaTix.DrvAssitUi
{
    static class Program
    {
        /// <summary>
        /// The driver starts the dialog (KDS_UIIP/KDS_UIPORT set); "install" starts it without
        /// driver connections.
        /// </summary>
        [STAThread]
        static void Main(string[] a_astrArgs)
        {
            OsCfg.OsServicesStart("<arguments><uniquename>drvassitui</uniquename><entity>drvassitui</entity></arguments>");
            Application.EnableVisualStyles();
            Application.Run(new MainForm(Array.IndexOf(a_astrArgs, "install") >= 0));
        }
    }
}
