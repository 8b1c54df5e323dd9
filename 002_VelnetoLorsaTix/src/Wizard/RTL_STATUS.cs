/*
 * Declares a three-state right-to-left status; zero means Unknown, so default-initialized values
 * read as Unknown.
 */
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime;
using Microsoft.Win32;



namespace Velneto.LorsaTix.Wizard
{
    enum RTL_STATUS {	Unknown = 0,
						True =1,
						False=2
	};
}
