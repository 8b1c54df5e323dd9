// Stand-in for the scanner's configuration manager (the Windows kacfgmgr.exe) as far as the setup
// wizard and the uninstaller drive it: -ox stops it, -os starts it. Its state is kacfgmgr.state
// beside this program ("running", "stopped" or "busy"); a busy manager refuses to stop (exit 1).
using System;
using System.IO;

static class CfgMgr
{
    static int Main(string[] args)
    {
        var state = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "kacfgmgr.state");
        var now = File.Exists(state) ? File.ReadAllText(state).Trim() : "stopped";
        var option = args.Length > 0 ? args[0].ToLowerInvariant() : "";
        if (option == "-ox")
        {
            if (now == "busy")
            {
                Console.Error.WriteLine("kacfgmgr is busy and cannot stop");
                return 1;
            }
            File.WriteAllText(state, "stopped");
            return 0;
        }
        if (option == "-os")
        {
            if (now != "busy") File.WriteAllText(state, "running");
            return 0;
        }
        Console.Error.WriteLine("usage: kacfgmgr -ox|-os");
        return 1;
    }
}
