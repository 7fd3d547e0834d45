/*
 * Drives Form1 from tests through the SpeechLib classes, which read phrases from Console.In. Each
 * Onyx builds a fresh temp folder with Grammar.xml, a generated Settings.xml, a recorder script
 * and optionally the echo plug-in, makes it the current directory, and swaps Console input and
 * output for a phrase queue and a StringWriter. Form1 has to be created after these swaps. Open,
 * Say and Ran all pump the UI loop until a condition holds. Parallel runs are off because the
 * directory, console and static thrown are process-wide.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace onyx {
    /// <summary>
    /// ReadLine blocks until a test adds a phrase and never returns null, so the listener thread
    /// waits instead of stopping.
    /// </summary>
    public class Phrases : TextReader {

        public BlockingCollection<String> lines = new BlockingCollection<String>();

        public override String ReadLine() {
            return lines.Take();
        }
    }

    public class Context : SynchronizationContext {

        public SynchronizationContext forms;

        /// <summary>
        /// Runs each recognition callback on the wrapped Windows Forms context, storing any
        /// exception in Onyx.thrown so Pump fails the test with it.
        /// </summary>
        public override void Post(SendOrPostCallback d, Object state) {
            forms.Post(s => {
                try {
                    d(s);
                } catch (Exception e) {
                    Onyx.thrown = e;
                }
            }, state);
        }
    }

    public class Onyx : IDisposable {

        public Form1 form;
        public Phrases phrases = new Phrases();
        public StringWriter spoken = new StringWriter();
        public String folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        public static Exception thrown;

        public Onyx(String modes = ".{656}", bool browser = false, String plugins = "", bool plugin = false, String path = "plugins") {
            String recorder = Path.Combine(folder, "recorder.sh");
            Directory.CreateDirectory(Path.Combine(folder, "plugins"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Grammar.xml"), Path.Combine(folder, "Grammar.xml"));
            // The script writes its arguments to ran.txt in the current directory for Ran; with no
            // arguments it still writes a newline.
            File.WriteAllText(recorder, "#!/bin/sh\necho \"$@\" > ran.txt\n");
            Process.Start("chmod", "+x " + recorder).WaitForExit();
            File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<onyx splash=\"0\" modes=\"" + modes + "\"><grammar file=\"Grammar.xml\" /><browser path=\"" + (browser ? recorder : "null") + "\" /><chat path=\"" + recorder + "\" /><time format=\"12\" /><date format=\"%Y% %M% %D%\" /><plugins path=\"" + path + "\">" + plugins + "</plugins></onyx>");
            if (plugin) {
                Plug();
            }
            Environment.CurrentDirectory = folder;
            Console.SetIn(phrases);
            Console.SetOut(spoken);
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            form = new Form1();
            form.objReco.context = new Context { forms = form.objReco.context };
            thrown = null;
            form.Show();
        }

        public void Plug() {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins", "echo.dll"), Path.Combine(folder, "plugins", "echo.dll"));
        }

        public Onyx Open() {
            Pump(() => form.cpanel != null && form.cpanel.Visible);
            return this;
        }

        public String Say(String phrase) {
            form.cpanel.label2.Text = "";
            spoken.GetStringBuilder().Clear();
            phrases.lines.Add(phrase);
            // Waits for any label, so a phrase that leaves the label empty ends in the timeout
            // assertion.
            Pump(() => form.cpanel.label2.Text != "");
            return form.cpanel.label2.Text;
        }

        /// <summary>
        /// A run without arguments leaves only a newline, so the file counts as written and Trim
        /// gives an empty string.
        /// </summary>
        public String Ran() {
            Pump(() => File.Exists("ran.txt") && File.ReadAllText("ran.txt") != "");
            String args = File.ReadAllText("ran.txt").Trim();
            File.Delete("ran.txt");
            return args;
        }

        /// <summary>
        /// The timer ticks every 50 ms on the UI thread, even inside a modal dialog's loop, so
        /// calling this before Say lets it click a button shown while Say pumps.
        /// </summary>
        public void Answer(String button) {
            System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
            answer.Interval = 50;
            answer.Tick += (sender, e) => {
                foreach (Button b in Application.OpenForms.Cast<Form>().SelectMany(f => f.Controls.OfType<Button>()).Where(b => b.Text == button).ToList()) {
                    answer.Stop();
                    b.PerformClick();
                }
            };
            answer.Start();
        }

        public String Setting(String path) {
            XmlDocument settings = new XmlDocument();
            settings.Load("Settings.xml");
            return settings.SelectSingleNode(path).InnerText;
        }

        public void Pump(Func<bool> done) {
            DateTime end = DateTime.Now.AddSeconds(20);
            while (thrown == null && !done()) {
                Assert.True(DateTime.Now < end, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
            Assert.Null(thrown);
        }

        public void Dispose() {
            if (form.cpanel != null) {
                form.cpanel.Dispose();
            }
            form.Dispose();
        }
    }
}
