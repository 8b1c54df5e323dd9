// Stand-in for the Windows shell (explorer.exe <address>) that the setup wizard starts to open a web
// address or a document. There is no browser here: the address is written, one line per call, to
// explorer.log in $LORSATIX_ROOT (default ~/.local/share/lorsatix), the root of the PC's folders.
using System;
using System.IO;

static class Explorer
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: explorer.exe <address>");
            return 1;
        }
        var root = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
        if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorsatix");
        Directory.CreateDirectory(root);
        File.AppendAllText(Path.Combine(root, "explorer.log"), string.Join(" ", args) + Environment.NewLine);
        return 0;
    }
}
