using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// Runs set_up_wizard.exe as its README command lays it out (apps/set_up_wizard/run.sh with
    /// NORUN=1: the media with wizard/net4, data, helper and stand-ins), in an application domain
    /// based in wizard/net4 as the program started from there, and works its window as a user would:
    /// buttons, rows of the lists, the text box and the message boxes.
    /// </summary>
    public sealed class SetupWizardRun : IDisposable
    {
        public readonly string Media;
        public readonly string Root;
        private readonly string _rootBefore;
        private readonly AppDomain _domain;
        private readonly SetupWizardDriver _driver;

        /// <summary>
        /// Lays out the media (TYPE sets the data's install type) with the PC's folders in a root of
        /// its own; prepare may change the media before the program starts.
        /// </summary>
        public SetupWizardRun(string type = null, Action<SetupWizardRun> prepare = null, string name = "wizard")
        {
            Media = Env.NewDir(name + "-media");
            Root = Env.NewDir(name + "-pc");
            _rootBefore = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
            Environment.SetEnvironmentVariable("LORSATIX_ROOT", Root);
            string repo = Path.GetFullPath(Path.Combine(TestsDir, "..", ".."));
            var start = new ProcessStartInfo("bash", Path.Combine(repo, "apps", "set_up_wizard", "run.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["MEDIA"] = Media;
            start.EnvironmentVariables["NORUN"] = "1";
            start.EnvironmentVariables["LORSATIX_ROOT"] = Root;
            if (type != null) start.EnvironmentVariables["TYPE"] = type;
            using (var layout = Process.Start(start))
            {
                if (!layout.WaitForExit(60000) || layout.ExitCode != 0) throw new InvalidOperationException("run.sh failed");
            }
            // the address opener on PATH, as run.sh puts it
            string path = Environment.GetEnvironmentVariable("PATH");
            string opener = Path.Combine(repo, "out", "stubs", "urlopen");
            if (!path.Contains(opener)) Environment.SetEnvironmentVariable("PATH", opener + Path.PathSeparator + path);
            if (prepare != null) prepare(this);
            string net = Directory.GetDirectories(Media, "net4", SearchOption.AllDirectories).First(d => File.Exists(Path.Combine(d, "set_up_wizard.exe")));
            foreach (string dll in Directory.GetFiles(TestsDir, "*.dll"))
            {
                if (!File.Exists(Path.Combine(net, Path.GetFileName(dll)))) File.Copy(dll, Path.Combine(net, Path.GetFileName(dll)));
            }
            _domain = AppDomain.CreateDomain("set_up_wizard-" + Path.GetFileName(Media), null,
                new AppDomainSetup { ApplicationBase = net + Path.DirectorySeparatorChar });
            _driver = (SetupWizardDriver)_domain.CreateInstanceAndUnwrap(typeof(SetupWizardDriver).Assembly.FullName, typeof(SetupWizardDriver).FullName);
        }

        public static string TestsDir { get { return Path.GetDirectoryName(typeof(SetupWizardRun).Assembly.Location); } }

        public string DataXml { get { return Path.Combine(Media, "wizard", "data", "setupwizard.xml"); } }

        public string Log { get { return Path.Combine(Root, "CommonApplicationData", "velneto", "common", "log", "setupwizard.log"); } }

        public SetupWizardDriver Driver { get { return _driver; } }

        /// <summary>
        /// Starts the program with these arguments (its Main, on a thread of its own).
        /// </summary>
        public void Start(params string[] args) { _driver.Start(args); }

        /// <summary>
        /// Runs the program to its end and returns its exit code.
        /// </summary>
        public int Run(int timeoutMs, params string[] args)
        {
            Start(args);
            return Exit(timeoutMs);
        }

        /// <summary>
        /// Waits for the program's end and returns its exit code.
        /// </summary>
        public int Exit(int timeoutMs)
        {
            if (!_driver.Join(timeoutMs)) throw new TimeoutException("the program did not end; state " + _driver.State());
            return _driver.ExitCode;
        }

        /// <summary>
        /// Waits until the window shows the section, no work runs and the state passes the test.
        /// </summary>
        public string WaitFor(string section, Func<string, bool> test = null, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            string state = "";
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                state = _driver.State();
                if (state.StartsWith(section + "|idle|") && (test == null || test(state))) return state;
                Thread.Sleep(100);
            }
            throw new TimeoutException("waiting for " + section + ", have " + state);
        }

        /// <summary>
        /// Waits for a message box and returns its text.
        /// </summary>
        public string WaitForDialog(int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < timeoutMs)
            {
                string text = _driver.Dialog();
                if (text != null) return text;
                Thread.Sleep(100);
            }
            throw new TimeoutException("no message box; state " + _driver.State());
        }

        /// <summary>
        /// Runs a copy of the program that lies elsewhere (e.g. one it installed) with these
        /// arguments, in a domain of its own, and returns its exit code.
        /// </summary>
        public int RunAt(string net, int timeoutMs, params string[] args)
        {
            foreach (string dll in Directory.GetFiles(TestsDir, "*.dll"))
            {
                if (!File.Exists(Path.Combine(net, Path.GetFileName(dll)))) File.Copy(dll, Path.Combine(net, Path.GetFileName(dll)));
            }
            AppDomain domain = AppDomain.CreateDomain("set_up_wizard-at-" + Path.GetFileName(net), null,
                new AppDomainSetup { ApplicationBase = net + Path.DirectorySeparatorChar });
            try
            {
                var driver = (SetupWizardDriver)domain.CreateInstanceAndUnwrap(typeof(SetupWizardDriver).Assembly.FullName, typeof(SetupWizardDriver).FullName);
                driver.Start(args);
                if (!driver.Join(timeoutMs)) throw new TimeoutException("the program did not end");
                return driver.ExitCode;
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        public void Dispose()
        {
            try
            {
                if (!_driver.Join(0))
                {
                    _driver.Quit();
                    _driver.Join(10000);
                }
            }
            catch (Exception) { }
            try { AppDomain.Unload(_domain); } catch (Exception) { }
            Environment.SetEnvironmentVariable("LORSATIX_ROOT", _rootBefore);
        }
    }

    /// <summary>
    /// Lives in the program's application domain: starts its Main and works its forms on their
    /// own thread.
    /// </summary>
    public sealed class SetupWizardDriver : MarshalByRefObject
    {
        private Thread _thread;
        private int _exitCode = -999;
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public override object InitializeLifetimeService() { return null; }

        public void Start(string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "set_up_wizard.exe");
            _thread = new Thread(() =>
            {
                try { _exitCode = AppDomain.CurrentDomain.ExecuteAssembly(exe, args); }
                catch (Exception e) { Console.WriteLine("set_up_wizard ended with " + e); _exitCode = -998; }
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
        }

        public bool Join(int timeoutMs) { return _thread == null || _thread.Join(timeoutMs); }

        public int ExitCode { get { return _exitCode; } }

        private static Form Main { get { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MainForm"); } }

        private static Form Box { get { return Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm" && f.Visible); } }

        private static object Field(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Any);
                if (f != null) return f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        private static T OnUi<T>(Control control, Func<T> func)
        {
            return (T)control.Invoke(func);
        }

        /// <summary>
        /// "section|idle or busy|Next: text enabled visible|Previous: enabled visible|prompt|choice rows"
        /// </summary>
        public string State()
        {
            Form form = Main;
            if (form == null || !form.IsHandleCreated) return "none|busy|";
            try
            {
                return OnUi(form, () =>
                {
                    var worker = Field(form, "_backgroundWorker") as System.ComponentModel.BackgroundWorker;
                    bool busy = (worker != null && worker.IsBusy) || Box != null;
                    var next = (Button)Field(form, "wizardButtonNext");
                    var prev = (Button)Field(form, "wizardButtonPrev");
                    var list = (Control)Field(form, "wizardListSelection");
                    string rows = list.Visible ? RowsOf(list) : "";
                    return Field(form, "_installSection") + "|" + (busy ? "busy" : "idle") + "|Next:" + next.Text.Replace("&", "") + " " + next.Enabled + " " + next.Visible
                        + "|Previous:" + prev.Enabled + " " + prev.Visible + "|" + ((Control)Field(form, "labelPrompt")).Text + "|" + rows;
                });
            }
            catch (ObjectDisposedException) { return "none|busy|"; }
            catch (InvalidOperationException) { return "none|busy|"; }
        }

        /// <summary>
        /// The row controls of a list panel (in their holders), "name" or "name*" when checked.
        /// </summary>
        private static string RowsOf(Control list)
        {
            return string.Join(",", list.Controls.Cast<Control>().Where(c => c.Visible).Select(c => Row(c, c.Name)).Where(c => c != null)
                .Select(c => c.Name + (IsChecked(c) ? "*" : "")));
        }

        private static Control Row(Control parent, string name)
        {
            foreach (Control c in parent.Controls)
            {
                if (c.Name == name && c.GetType().Name.StartsWith("WizardListPanel")) return c;
                Control inner = Row(c, name);
                if (inner != null) return inner;
            }
            return null;
        }

        private static bool IsChecked(Control row)
        {
            PropertyInfo p = row.GetType().GetProperty("Checked");
            return p != null && (bool)p.GetValue(row);
        }

        /// <summary>
        /// The text of a control of the window (a field of the form).
        /// </summary>
        public string Text(string field)
        {
            Form form = Main;
            return OnUi(form, () => field == "" ? form.Text : ((Control)Field(form, field)).Text);
        }

        /// <summary>
        /// The size of the picture a panel of the window shows ("" when none).
        /// </summary>
        public string Picture(string field)
        {
            Form form = Main;
            return OnUi(form, () =>
            {
                var image = ((Control)Field(form, field)).BackgroundImage;
                return image == null ? "" : image.Width + "x" + image.Height;
            });
        }

        /// <summary>
        /// Presses a button of the window (Next, Previous, ...) as the user would.
        /// </summary>
        public void Click(string button)
        {
            Form form = Main;
            form.BeginInvoke(new Action(() => ((Button)Field(form, button)).PerformClick()));
        }

        /// <summary>
        /// Runs one of the window's handlers (e.g. a button's Click where the button is hidden).
        /// </summary>
        public void Handler(string method)
        {
            Form form = Main;
            form.BeginInvoke(new Action(() => form.GetType().GetMethod(method, Any).Invoke(form, new object[] { form, EventArgs.Empty })));
        }

        /// <summary>
        /// The rows of a list panel (wizardListSelection, ...): name, * when checked.
        /// </summary>
        public string Rows(string list)
        {
            Form form = Main;
            return OnUi(form, () => RowsOf((Control)Field(form, list)));
        }

        /// <summary>
        /// Clicks the row of a list panel (wizardListSelection, ...) named after its item.
        /// </summary>
        public void ClickRow(string list, string row)
        {
            Form form = Main;
            form.Invoke(new Action(() =>
            {
                Control c = Row((Control)Field(form, list), row);
                typeof(Control).GetMethod("OnClick", Any).Invoke(c, new object[] { EventArgs.Empty });
            }));
        }

        public void Type(string field, string text)
        {
            Form form = Main;
            form.Invoke(new Action(() => ((Control)Field(form, field)).Text = text));
        }

        /// <summary>
        /// The Escape key on the window.
        /// </summary>
        public void Escape()
        {
            Form form = Main;
            form.BeginInvoke(new Action(() => form.GetType().GetMethod("MainForm_KeyDown", Any).Invoke(form, new object[] { form, new KeyEventArgs(Keys.Escape) })));
        }

        /// <summary>
        /// The window's X (a close asked by the user).
        /// </summary>
        public void CloseWindow()
        {
            Form form = Main;
            form.BeginInvoke(new Action(() => form.Close()));
        }

        /// <summary>
        /// The text of the message box that is showing, else null.
        /// </summary>
        public string Dialog()
        {
            Form box = Box;
            if (box == null) return null;
            try
            {
                return OnUi(box, () => string.Join("\n", box.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>()))
                    .Where(c => !(c is Button) && !string.IsNullOrEmpty(c.Text)).Select(c => c.Text)) + "|buttons:"
                    + string.Join(",", box.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Button>().Where(b => b.Visible).Select(b => b.DialogResult.ToString())));
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// Answers the message box with the button of that result.
        /// </summary>
        public void Answer(DialogResult result)
        {
            Form box = Box;
            box.BeginInvoke(new Action(() => box.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<Button>()
                .First(b => b.Visible && b.DialogResult == result).PerformClick()));
            // the handler that showed the box goes on once the box is gone: give it a moment, as a user would
            for (int i = 0; i < 100 && Box != null; i++) Thread.Sleep(50);
            Thread.Sleep(300);
        }

        /// <summary>
        /// Ends a program left running (a failed test).
        /// </summary>
        public void Quit()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                try { form.BeginInvoke(new Action(() => { form.Dispose(); })); } catch (Exception) { }
            }
            try { Main?.BeginInvoke(new Action(Application.ExitThread)); } catch (Exception) { }
        }
    }
}
