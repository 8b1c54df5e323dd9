using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Resources;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The string table the wizard tests give WizardData.Init (a program gives its Strings table).
    /// </summary>
    public class WizardTestStrings : ResourceManager
    {
        public static readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            { "ButtonOk", "Okay" }, { "ButtonCancel", "Stop" }, { "ButtonYes", "Sure" }, { "ButtonNo", "Nope" },
            { "ButtonAbort", "Quit" }, { "ButtonRetry", "Again" }, { "ButtonIgnore", "Skip" },
            { "IsRtl", "0" }, { "Error_InstallFile", "Missing file: {0}" },
            { "Choice_A", "Alpha" }, { "Choice_ADesc", "first letter" }, { "Choice_B", "Beta" }, { "Choice_BInfo", "about beta" },
            { "Choice_C", "Gamma" }, { "Choice_CDesc2", "third, second text" },
        };

        public override string GetString(string name) { return GetString(name, null); }

        public override string GetString(string name, CultureInfo culture)
        {
            string value;
            return Values.TryGetValue(name, out value) ? value : null;
        }
    }

    public static class WizardEnv
    {
        static WizardEnv()
        {
            string root = Env.Root;
            WizardData.Init(new WizardTestStrings());
        }

        /// <summary>
        /// Makes sure the string table is set.
        /// </summary>
        public static void Init() { }

        /// <summary>
        /// The program's layout for the wizard: &lt;media&gt;/wizard/net4 holding the assemblies, with
        /// &lt;media&gt;/wizard/data; returns a new application domain based in net4 (as a program
        /// started from there), the data handed over under the names given.
        /// </summary>
        public static AppDomain NewWizardDomain(string media, params string[] data)
        {
            string net = Path.Combine(media, "wizard", "net4");
            Directory.CreateDirectory(net);
            Directory.CreateDirectory(Path.Combine(media, "wizard", "data"));
            foreach (string dll in Directory.GetFiles(TestsDir, "*.dll"))
            {
                File.Copy(dll, Path.Combine(net, Path.GetFileName(dll)), true);
            }
            AppDomainSetup setup = new AppDomainSetup { ApplicationBase = net + Path.DirectorySeparatorChar };
            AppDomain domain = AppDomain.CreateDomain("wizard-" + Path.GetFileName(media), null, setup);
            domain.SetData("media", media);
            for (int i = 0; i + 1 < data.Length; i += 2)
            {
                domain.SetData(data[i], data[i + 1]);
            }
            return domain;
        }

        /// <summary>
        /// The folder of the project's outputs (out/).
        /// </summary>
        public static string OutDir
        {
            get { return Path.GetFullPath(Path.Combine(TestsDir, "..")); }
        }

        /// <summary>
        /// The scanner driver stand-in (stubs/device).
        /// </summary>
        public static string DeviceStub
        {
            get { return Path.Combine(OutDir, "stubs", "device.dll"); }
        }

        /// <summary>
        /// The folder of the tests' assemblies (the runner's base folder is its own).
        /// </summary>
        public static string TestsDir
        {
            get { return Path.GetDirectoryName(typeof(WizardEnv).Assembly.Location); }
        }
    }
}
