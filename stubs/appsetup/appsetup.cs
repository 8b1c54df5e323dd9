// Stand-in for the installer of an application bundled on the setup media (the Windows
// apps\<app>\setup.exe that the wizard's Applications page runs): it installs the application by
// copying the files of its own folder into <Program Files>\<folder name> and writes install.log
// there. Off Windows Program Files lies under $LORSATIX_ROOT (default ~/.local/share/lorsatix).
using System;
using System.IO;

static class AppSetup
{
    static int Main(string[] args)
    {
        var here = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            var root = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
            if (string.IsNullOrEmpty(root)) root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorsatix");
            programFiles = Path.Combine(root, "ProgramFiles");
        }
        var dest = Path.Combine(programFiles, Path.GetFileName(here));
        Directory.CreateDirectory(dest);
        using (var log = new StreamWriter(Path.Combine(dest, "install.log")))
        {
            foreach (var file in Directory.GetFiles(here))
            {
                File.Copy(file, Path.Combine(dest, Path.GetFileName(file)), true);
                log.WriteLine("File Copy: " + Path.Combine(dest, Path.GetFileName(file)));
            }
        }
        return 0;
    }
}
