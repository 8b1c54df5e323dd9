// Stand-in for a driverlet's own installer (the Windows exe a driverlet folder carries, its PcFile),
// which the setup wizard runs after copying the folder to the PC: <exe> --mode=install [--silent]
// [args] and the uninstaller --mode=uninstall. Installing registers the driverlet by writing
// installed.txt beside this program (the folder's files and the arguments it was given);
// uninstalling removes that file. Any other mode is an error (exit code 1).
using System;
using System.IO;
using System.Linq;

static class DrvletInstall
{
    static int Main(string[] args)
    {
        var here = AppDomain.CurrentDomain.BaseDirectory;
        var marker = Path.Combine(here, "installed.txt");
        var mode = args.FirstOrDefault(a => a.StartsWith("--mode=", StringComparison.OrdinalIgnoreCase));
        switch (mode == null ? "" : mode.Substring(7).ToLowerInvariant())
        {
            case "install":
                File.WriteAllLines(marker, new[] { "arguments: " + string.Join(" ", args) }
                    .Concat(Directory.GetFiles(here).Select(f => "file: " + Path.GetFileName(f)).Where(f => f != "file: installed.txt")));
                return 0;
            case "uninstall":
                if (File.Exists(marker)) File.Delete(marker);
                return 0;
            default:
                Console.Error.WriteLine("usage: --mode=install|uninstall [--silent] [args]");
                return 1;
        }
    }
}
