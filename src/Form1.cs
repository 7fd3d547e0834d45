/*
 * Turns recognized speech into desktop actions: it reads Settings.xml and a grammar file, loads
 * voice-command plugins from DLLs, and maps each recognition result to a compact command string
 * such as "{03-04}". On startup the form is a splash screen, and its timer later swaps it for a
 * CPanel that shows status text. The recognition handler checks that string against built-in
 * commands (enable, exit, hide, configure, browser, chat, time, date, modes, plugin reload) and
 * passes any other string to a plugin whose selector matches its prefix. Settings changes go
 * through setDefaultSetting, which writes the XML and refreshes the cached fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SpeechLib;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using System.IO;

namespace onyx {
    /// <summary>
    /// The settings file is read by position. The root's attribute 0 holds the splash tick count
    /// and attribute 1 holds the mode marker string. Child nodes 0 to 4 hold the grammar file,
    /// browser, chat client, time format and date format, each in the first attribute. The plugins
    /// element must be the last child.
    /// </summary>
    public class Form1 : Form {

        public SpVoice objSpeech;
        public SpSharedRecoContext objReco;
        public ISpeechRecoGrammar grammar;
        public ISpeechGrammarRule progRule;
        /// <summary>
        /// cmds is not used here; plugins holds the "file:selector" entries split from the plugins
        /// element.
        /// </summary>
        public String[] cmds, plugins;
        /// <summary>
        /// defaultBrowser and defaultChat hold either an executable path or the literal text
        /// "null", which the recognition handler treats as not configured.
        /// </summary>
        public String cmdQueue, cmdsString, defaultBrowser, timeFormat, dateFormat, dictateModeStr, debugModeStr, grammarFile;
        public String mode;
        public Plugin[] onyxPlugs;
        public XmlDocument settings, grm;
        public XmlNode mainNode, gMain;
        public String plugsPath;
        /// <summary>
        /// Splash ticks counted so far by timer1_Tick.
        /// </summary>
        public int counter = 0;
        /// <summary>
        /// cpanelHide is the fade direction for timer2_Tick; cpanelDisable makes the recognition
        /// handler ignore everything except the enable command.
        /// </summary>
        public bool cpanelHide, dictateMode, debugMode, cpanelDisable;
        public String defaultChat;
        public System.Windows.Forms.Timer timer2;
        /// <summary>
        /// Stays null until the splash ends, and the recognition handler ignores results until
        /// then.
        /// </summary>
        public CPanel cpanel;

        private IContainer components;
        private ProgressBar progressBar1;
        private System.Windows.Forms.Timer timer1;
        private Label label1;

        public Form1() {
            InitializeComponent();

            settings = new XmlDocument();
            // Settings must load first, because the grammar path and every cached field below are
            // read from it.
            settings.Load("Settings.xml");
            mainNode = settings.DocumentElement;

            grammarFile = mainNode.ChildNodes.Item(0).Attributes.Item(0).Value;
            defaultBrowser = mainNode.ChildNodes.Item(1).Attributes.Item(0).Value;
            defaultChat = mainNode.ChildNodes.Item(2).Attributes.Item(0).Value;
            timeFormat = mainNode.ChildNodes.Item(3).Attributes.Item(0).Value;
            dateFormat = mainNode.ChildNodes.Item(4).Attributes.Item(0).Value;

            // Both modes are flags stored as marker substrings inside one root attribute, so
            // either can be on independently.
            dictateMode = mainNode.Attributes.Item(1).Value.Contains(".{656}");
            dictateModeStr = dictateMode ? "on" : "off";
            debugMode = mainNode.Attributes.Item(1).Value.Contains(".{101}");
            debugModeStr = debugMode ? "on" : "off";

            // An empty browser entry marks a first run, so the first-time prompts run and fill in
            // browser, chat, time and date values.
            if (defaultBrowser == "") {
                setDefaultSetting("01", true);
                setDefaultSetting("02", true);
                setDefaultSetting("04", true);
                setDefaultSetting("date", true);
            }

            grm = new XmlDocument();
            grm.Load(grammarFile);

            objSpeech = new SpVoice();
            objReco = new SpSharedRecoContext();
            // The handler is attached before the grammar is loaded, but it does nothing until
            // timer1 has created the panel.
            objReco.Recognition += new _ISpeechRecoContextEvents_RecognitionEventHandler(objReco_Recognition);
            grammar = objReco.CreateGrammar(0);

            // LoadPlugs needs the grammar object created above, because it loads the grammar file
            // into it and activates the rules.
            LoadPlugs();

            // timer2 only drives the panel fade and is started by the hide and show commands.
            timer2 = new System.Windows.Forms.Timer();
            timer2.Interval = 20;
            timer2.Tick += new EventHandler(this.timer2_Tick);

            // Starts the splash countdown that eventually creates the CPanel.
            timer1.Start();
        }

        /// <summary>
        /// Registers every DLL in the plugins folder that defines onyx.onyxPlugin as a
        /// "filename:selector" entry in the plugins element. It then builds onyxPlugs from that
        /// list, dropping entries whose DLL no longer exists, and finally saves and reloads the
        /// grammar. Array slots stay aligned with the list entries, so a slot whose DLL is missing
        /// stays null and dispatch skips it. The voice reload command calls this again.
        /// </summary>
        void LoadPlugs() {

            plugsPath = mainNode["plugins"].Attributes.Item(0).Value + Path.DirectorySeparatorChar;

            String[] pFiles = Directory.GetFiles(plugsPath);

            // Arguments for each plugin's Init: the settings document, its file name, the plugin
            // folder and the grammar document, so plugins can edit the grammar before it is saved
            // and reloaded below.
            object[] obparams = { settings, "Settings.xml", plugsPath, grm};

            for (int it1 = 0; it1 < pFiles.Length; it1++) {

                if (Path.GetExtension(pFiles[it1]) == ".dll") {

                    Assembly a = Assembly.LoadFrom(pFiles[it1]);

                    // DLLs that do not define this type are skipped entirely and never added to
                    // the list.
                    Type t = a.GetType("onyx.onyxPlugin");
                    if (t == null) {
                        continue;
                    }
                    Object objP = Activator.CreateInstance(t);

                    if (mainNode["plugins"].InnerText != "") {
                        // Each entry is wrapped as ";name:" so one plugin name cannot falsely
                        // match the tail of another. For example, "mail" is not found inside
                        // "gmail:12".
                        if (!(";" + mainNode["plugins"].InnerText).Contains(";" + Path.GetFileNameWithoutExtension(pFiles[it1]) + ":")) {
                            // A new plugin is appended together with the selector read from its
                            // public "selector" field; a plugin that is already listed keeps its
                            // stored selector.
                            mainNode["plugins"].InnerText = mainNode["plugins"].InnerText + ";" + Path.GetFileNameWithoutExtension(pFiles[it1]) + ":" + t.GetField("selector").GetValue(objP).ToString();
                        }
                    } else {
                        mainNode["plugins"].InnerText = mainNode["plugins"].InnerText + Path.GetFileNameWithoutExtension(pFiles[it1]) + ":" + t.GetField("selector").GetValue(objP).ToString();
                    }

                    settings.Save("Settings.xml");

                    StreamReader cmdFile = new StreamReader(grammarFile);
                    cmdFile.ReadToEnd();
                    cmdFile.Close();
                }
            }

            // The list is read from the root's last child, not from the element named "plugins"
            // above, so the two are the same only while the plugins element is the last child.
            plugins = mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText.Split(';');

            onyxPlugs = new Plugin[plugins.Length];

            // When the list text is empty, Split still returns one empty entry, so onyxPlugs has
            // one null slot and no plugin is initialized.
            if (mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText != "") {
                for (int it2 = 0; it2 < plugins.Length; it2++) {

                    if (File.Exists(plugsPath + plugins[it2].Split(':')[0] + ".dll")) {

                        String[] obps = plugins[it2].Split(':');

                        onyxPlugs[it2] = new Plugin();
                        onyxPlugs[it2].plugsPath = plugsPath;
                        onyxPlugs[it2].path = plugsPath + obps[0] + ".dll";
                        onyxPlugs[it2].selector = obps[1];
                        onyxPlugs[it2].settings = settings;
                        onyxPlugs[it2].mainNode = mainNode;

                        // Loads the DLL again inside Plugin and runs its Init with the shared
                        // arguments.
                        onyxPlugs[it2].Initialize(obparams);

                    } else {

                        if (plugins.Length > 1) {

                            // Wrapping the list in semicolons lets one entry be removed wherever
                            // it sits. For example, ";a:1;b:2;c:3;" with "b:2" removed becomes
                            // ";a:1;c:3;" and then "a:1;c:3".
                            mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText = (";" + mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText + ";").Replace(";" + plugins[it2] + ";", ";").Trim(';');

                        } else {
                            // With one entry there are no separators, so removing its text leaves
                            // the list empty.
                            mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText = mainNode.ChildNodes.Item(mainNode.ChildNodes.Count - 1).InnerText.Replace(plugins[it2], "");
                        }

                        settings.Save("Settings.xml");
                    }
                }
            }

            // The grammar is saved after plugins have had the chance to change it, then reloaded
            // dynamically, and rule 0 is activated.
            grm.Save(grammarFile);
            grammar.CmdLoadFromFile(grammarFile, SpeechLoadOption.SLODynamic);
            grammar.CmdSetRuleIdState(0, SpeechRuleState.SGDSActive);
        }

        /// <summary>
        /// Changes one setting, chosen by code p, writes Settings.xml and refreshes the cached
        /// field. On a first run (firstTime) a declined browser or chat prompt stores the literal
        /// "null". Later, a declined prompt keeps the current value. Codes "04" and "date" save
        /// whatever timeFormat or dateFormat the caller has already placed in the field. The mode
        /// codes add or remove the marker substring and set the flag and its "on"/"off" text.
        /// </summary>
        void setDefaultSetting(String p, bool firstTime) {

            DialogResult res;

            if (!firstTime) {
                // Code "00" only opens the settings file from the caller, so nothing is stored
                // here.
                if (p == "00") {

                } else if (p == "01") {

                    res = MessageBox.Show("would you like to set your default browser?", "settings", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes) {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Title = "select default browser";
                        fileDialog.InitialDirectory = "c:\\";
                        fileDialog.Filter = "executables (*.exe)|*.exe|all files (*.*)|*.*";
                        fileDialog.FilterIndex = 1;
                        fileDialog.RestoreDirectory = true;

                        if (fileDialog.ShowDialog() == DialogResult.OK) {
                            mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = fileDialog.FileName;
                        } else {
                            mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = defaultBrowser;
                        }

                        settings.Save("Settings.xml");

                    } else {
                        mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = defaultBrowser;
                        settings.Save("Settings.xml");
                    }

                    defaultBrowser = mainNode.ChildNodes.Item(1).Attributes.Item(0).Value;

                } else if (p == "02") {

                    res = MessageBox.Show("would you like to set your default chat client?", "settings", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes) {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Title = "select default chat client";
                        fileDialog.InitialDirectory = "c:\\";
                        fileDialog.Filter = "executables (*.exe)|*.exe|all files (*.*)|*.*";
                        fileDialog.FilterIndex = 1;
                        fileDialog.RestoreDirectory = true;

                        if (fileDialog.ShowDialog() == DialogResult.OK) {
                            mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = fileDialog.FileName;
                        } else {
                            mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = defaultChat;
                        }

                        settings.Save("Settings.xml");

                    } else {
                        mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = defaultChat;
                        settings.Save("Settings.xml");
                    }

                    defaultChat = mainNode.ChildNodes.Item(2).Attributes.Item(0).Value;

                } else if (p == "04") {
                    // The recognition handler has already copied the spoken format into
                    // timeFormat, so this only saves it.
                    mainNode.ChildNodes.Item(3).Attributes.Item(0).Value = timeFormat;
                    settings.Save("Settings.xml");
                    timeFormat = mainNode.ChildNodes.Item(3).Attributes.Item(0).Value;
                } else if (p == "656-01") {
                    mainNode.Attributes.Item(1).Value = mainNode.Attributes.Item(1).Value.Replace(".{656}", "");
                    settings.Save("Settings.xml");
                    dictateMode = false;
                    dictateModeStr = "off";
                } else if (p == "656-02") {
                    // The check keeps the marker from being added twice when dictation is switched
                    // on repeatedly.
                    if (!mainNode.Attributes.Item(1).Value.Contains(".{656}")) {
                        mainNode.Attributes.Item(1).Value = mainNode.Attributes.Item(1).Value + ".{656}";
                    }
                    settings.Save("Settings.xml");
                    dictateMode = true;
                    dictateModeStr = "on";
                } else if (p == "101-01") {
                    mainNode.Attributes.Item(1).Value = mainNode.Attributes.Item(1).Value.Replace(".{101}", "");
                    settings.Save("Settings.xml");
                    debugMode = false;
                    debugModeStr = "off";
                } else if (p == "101-02") {
                    mainNode.Attributes.Item(1).Value = mainNode.Attributes.Item(1).Value + ".{101}";
                    settings.Save("Settings.xml");
                    debugMode = true;
                    debugModeStr = "on";
                } else if (p == "date") {

                    // The caller has already put the new format into dateFormat. If the user
                    // answers No, the node keeps its old value, and the line after this block
                    // reads it back, which undoes the change in memory.
                    res = MessageBox.Show("set the date format to " + dateFormat + "?", "settings", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes) {
                        mainNode.ChildNodes.Item(4).Attributes.Item(0).Value = dateFormat;
                        settings.Save("Settings.xml");
                    } else {
                        settings.Save("Settings.xml");
                    }

                    dateFormat = mainNode.ChildNodes.Item(4).Attributes.Item(0).Value;
                }
            } else {
                if (p == "01") {

                    res = MessageBox.Show("would you like to set your default browser?", "settings", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes) {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Title = "select default browser";
                        fileDialog.InitialDirectory = "c:\\";
                        fileDialog.Filter = "executables (*.exe)|*.exe|all files (*.*)|*.*";
                        fileDialog.FilterIndex = 1;
                        fileDialog.RestoreDirectory = true;

                        if (fileDialog.ShowDialog() == DialogResult.OK) {
                            mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = fileDialog.FileName;
                        } else {
                            mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = "null";
                        }

                        settings.Save("Settings.xml");

                    } else {
                        mainNode.ChildNodes.Item(1).Attributes.Item(0).Value = "null";
                        settings.Save("Settings.xml");
                    }

                    defaultBrowser = mainNode.ChildNodes.Item(1).Attributes.Item(0).Value;
                } else if (p == "02") {

                    res = MessageBox.Show("would you like to set your default chat client?", "settings", MessageBoxButtons.YesNo);

                    if (res == DialogResult.Yes) {
                        OpenFileDialog fileDialog = new OpenFileDialog();
                        fileDialog.Title = "select default chat client";
                        fileDialog.InitialDirectory = "c:\\";
                        fileDialog.Filter = "executables (*.exe)|*.exe|all files (*.*)|*.*";
                        fileDialog.FilterIndex = 1;
                        fileDialog.RestoreDirectory = true;

                        if (fileDialog.ShowDialog() == DialogResult.OK) {
                            mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = fileDialog.FileName;
                        } else {
                            mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = "null";
                        }

                        settings.Save("Settings.xml");

                    } else {
                        mainNode.ChildNodes.Item(2).Attributes.Item(0).Value = "null";
                        settings.Save("Settings.xml");
                    }

                    defaultChat = mainNode.ChildNodes.Item(2).Attributes.Item(0).Value;

                } else if (p == "04") {
                    mainNode.ChildNodes.Item(3).Attributes.Item(0).Value = timeFormat;
                    settings.Save("Settings.xml");
                    timeFormat = mainNode.ChildNodes.Item(3).Attributes.Item(0).Value;
                } else if (p == "date") {
                    mainNode.ChildNodes.Item(4).Attributes.Item(0).Value = dateFormat;
                    settings.Save("Settings.xml");
                    dateFormat = mainNode.ChildNodes.Item(4).Attributes.Item(0).Value;
                }
            }
        }

        /// <summary>
        /// Eases the panel's opacity by a fifth of the remaining distance on each 20 ms tick.
        /// Hiding aims at -0.1, so opacity crosses zero after a limited number of ticks instead of
        /// only approaching it. Showing goes 0, 0.2, 0.36, 0.488 and so on, and stops once it
        /// reaches 0.9. The timer stops itself once neither condition holds.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e) {
            if (cpanel.Opacity > 0 && cpanelHide == true) {
                cpanel.Opacity += (-0.1 - cpanel.Opacity) / 5;
            } else if (cpanel.Opacity < 0.9 && cpanelHide == false) {
                cpanel.Opacity += (1 - cpanel.Opacity) / 5;
            } else {
                timer2.Stop();
            }
        }
        /// <summary>
        /// The "24" format zero-pads hours and minutes, for example 9:05 becomes "09:05". Any other
        /// format gives 12-hour time with am/pm and no hour padding: 13:05 becomes "1:05 pm", and
        /// 12:30 becomes "12:30 pm" because hour 12 counts as pm.
        /// </summary>
        public String GetTime() {

            String time = "";
            int hour, hour2, minute;
            DateTime dt = DateTime.Now;
            hour = dt.Hour;
            minute = DateTime.Now.Minute;
            String am_pm = "";

            if (timeFormat == "24") {
                time = hour < 10 ? "0" + hour.ToString() : hour.ToString();
                time = time + ":" + (minute < 10 ? "0" + minute.ToString() : minute.ToString());

            } else {
                hour2 = hour - 12;

                time = hour > 12 ? hour2.ToString() : hour.ToString();
                time = time + ":" + (minute < 10 ? "0" + minute.ToString() : minute.ToString());

                if (hour > 12 || hour == 12) {
                    am_pm = "pm";
                } else {
                    am_pm = "am";
                }

                time = time + " " + am_pm;
            }
            return time;
        }
        /// <summary>
        /// Replaces the %D%, %M% and %Y% tokens in dateFormat. With "%D% %M% %Y%" on day 5 of month
        /// 3, the result is "5 march " followed by the year. The day is not zero-padded and the
        /// month name is lower case.
        /// </summary>
        public String GetDate() {

            String date = "";
            String[] inttomonth = { "january", "february", "march", "april", "may", "june", "july", "august", "september", "october", "november", "december" };
            String day, month, year;

            day = DateTime.Now.Day.ToString();
            month = inttomonth[DateTime.Now.Month - 1];
            year = DateTime.Now.Year.ToString();

            date = dateFormat.Replace("%D%", day);
            date = date.Replace("%M%", month);
            date = date.Replace("%Y%", year);

            return date;
        }

        /// <summary>
        /// Dispatches one recognition result. Once the result is turned into a command string, the
        /// first matching branch runs. The {04 and {05 branches each come in two parts, depending
        /// on whether the browser or chat path is the literal "null". Any unmatched string goes to
        /// every plugin whose selector is a prefix of it. In debug mode the recognized text is
        /// shown after handling.
        /// </summary>
        private void objReco_Recognition(int StreamNumber, object StreamPosition, SpeechRecognitionType RecognitionType, ISpeechRecoResult Result) {

            if (cpanel == null) {
                return;
            }

            ISpeechPhraseInfo res = Result.PhraseInfo;
            String commandString = GetCommandString(res, debugMode);

            // While disabled, every result except the enable command only updates the label.
            if (cpanelDisable) {
                cpanel.label2.Text = "<\"disable\"> onyx disabled";

                if (commandString == "{01-02}") {
                    cpanelDisable = false;
                    cpanel.label2.Text = "<\"enable\"> onyx enabled";
                    Speak("Onyx Enabled");
                }
            } else {
                if (commandString == "{01-01}") {

                    cpanelDisable = true;
                    cpanel.label2.Text = "<\"disable\"> onyx disabled";
                    Speak("onyx Disabled");

                } else if (commandString == "{00-00}") {

                    cpanel.label2.Text = "<\"exit\"> onyx shutting down..";
                    Speak("onyx Shutting Down");

                    Application.Exit();

                } else if (commandString == "{02-01}") {

                    cpanel.label2.Text = "<\"hide\">";

                    cpanelHide = true;
                    timer2.Start();

                } else if (commandString == "{02-02}") {

                    cpanel.label2.Text = "<\"show\">";

                    cpanelHide = false;
                    timer2.Start();

                } else if (commandString.StartsWith("{03")) {

                    // Turns "{03-04-24}" into ["03", "04", "24"], where args[1] picks the setting
                    // and args[2] carries the value.
                    String[] args = GetArgs(commandString);
                    String cmdString = args[1];

                    if (cmdString == "00") {

                        cpanel.label2.Text = "<\"configure\"> onyx settings file";
                        Speak("Configuring onyx Settings");

                        Process.Start("C:\\WINDOWS\\notepad.exe", "Settings.xml");

                    } else if (cmdString == "01") {

                        cpanel.label2.Text = "<\"configure\"> internet settings";
                        Speak("Configuring Internet Settings");

                    } else if (cmdString == "02") {

                        cpanel.label2.Text = "<\"configure\"> chat settings";
                        Speak("Configuring Instant Messenger Settings");

                    } else if (cmdString == "03") {

                        cpanel.label2.Text = "<\"configure\"> media settings";
                        Speak("Configuring Media Settings");

                    } else if (cmdString == "04") {

                        timeFormat = args[2];

                        cpanel.label2.Text = "<\"configure\"> setting time format to " + timeFormat + "-hour format";
                        Speak("setting time format to " + timeFormat + "-hour format");
                    }

                    // Runs for every configure command: "01" and "02" show the browser and chat
                    // prompts, "04" saves the time format set just above, and "00" matches no
                    // branch there, so nothing is saved.
                    setDefaultSetting(cmdString, false);

                } else if (commandString.StartsWith("{04") && defaultBrowser != "null") {

                    String[] args = GetArgs(commandString);

                    if (args[1] == "01") {

                        cpanel.label2.Text = "<\"internet\"> web browser starting";

                        Process.Start(defaultBrowser);
                        Speak("web browser starting");

                    } else if (args[1] == "02") {

                        // Uses the spoken text rather than the semantic properties, removes
                        // spaces, then strips filler words in a fixed order. For example, "go to
                        // news please" becomes "gotonewsplease", then "newsplease", then "news". A
                        // leading "please" must come off first, or the "goto"/"browseto" prefix
                        // would not be found.
                        String temp = res.GetText(0, -1, true);

                        temp = temp.Replace(" ", "");

                        if (temp.StartsWith("please")) {
                            temp = temp.Remove(0, 6);
                        }

                        if (temp.StartsWith("browseto")) {
                            temp = temp.Remove(0, 8);
                        }

                        if (temp.StartsWith("goto")) {
                            temp = temp.Remove(0, 4);
                        }

                        if (temp.EndsWith("please")) {
                            temp = temp.Remove(temp.Length - 6, 6);
                        }

                        cpanel.label2.Text = "<\"internet\"> web browser directing to \"http://" + temp;

                        Process.Start(defaultBrowser, temp);
                        Speak("web browser directing to " + temp);
                    }

                } else if (commandString.StartsWith("{04") && defaultBrowser == "null") {
                    cpanel.label2.Text = "<\"internet\"> web browser undefined";
                    Speak("cannot start web browser");

                } else if (commandString.StartsWith("{05") && defaultChat != "null") {

                    cpanel.label2.Text = "<\"chat\"> chat client starting";

                    Process.Start(defaultChat);
                    Speak("chat client starting");

                } else if (commandString.StartsWith("{05") && defaultChat == "null") {
                    cpanel.label2.Text = "<\"chat\"> chat client undefined";
                    Speak("cannot start chat client");

                } else if (commandString.StartsWith("{07")) {

                    if (commandString.EndsWith("01}")) {
                        String time = GetTime();

                        cpanel.label2.Text = "<\"time\"> the current time is " + time;
                        Speak("the current time is " + time);
                    } else {
                        cpanel.label2.Text = "<\"time\"> time format set to " + timeFormat + "-hour format";
                        Speak("time format set to " + timeFormat + "-hour format");
                    }

                } else if (commandString.StartsWith("{08")) {
                    if (commandString.EndsWith("01}")) {

                        String date = GetDate();

                        cpanel.label2.Text = "<\"date\"> the current date is " + date;
                        Speak("the current date is " + date);

                    } else {
                        // Only day-month-year can be chosen by voice; setDefaultSetting then asks
                        // for confirmation and may restore the previous format.
                        dateFormat = "%D% %M% %Y%";
                        setDefaultSetting("date", false);
                        cpanel.label2.Text = "<\"date\"> date format set to DAY MONTH YEAR";
                        Speak("date format set to DAY MONTH YEAR");
                    }

                } else if (commandString.StartsWith("{656")) {

                    // Strips the braces so that "{656-02}" becomes the code "656-02" that
                    // setDefaultSetting expects; the flag text it updates is then announced.
                    setDefaultSetting(commandString.Replace("{", "").Replace("}", ""), false);
                    cpanel.label2.Text = "<\"dictate\"> dictation mode " + dictateModeStr;
                    Speak("dictation mode " + dictateModeStr);

                } else if (commandString.StartsWith("{101")) {

                    setDefaultSetting(commandString.Replace("{", "").Replace("}", ""), false);
                    cpanel.label2.Text = "<\"debug\"> debugging mode " + debugModeStr;
                    Speak("debugging mode " + debugModeStr);

                } else if (commandString == "{100-00}") {

                    LoadPlugs();
                    cpanel.label2.Text = "<\"plugs\"> reloading onyx plugs";
                    Speak("reloading onyx plugs");

                } else {

                    // Selectors are at least two characters long, so "{" plus the selector matches
                    // the start of the command. Several plugins can match, and each one that does
                    // runs.
                    for (int i = 0; i < onyxPlugs.Length; i++) {

                        if (onyxPlugs[i] != null && commandString.StartsWith("{" + onyxPlugs[i].selector)) {

                            cpanel.label2.Text = "<plug \"" + onyxPlugs[i].name + "\" v." + onyxPlugs[i].version + " by " + onyxPlugs[i].author + ">";
                            onyxPlugs[i].cmdString = commandString;
                            onyxPlugs[i].param[0] = commandString;
                            // The selector prefix is removed and the rest is split, so with
                            // selector "12" the command "{12-03-01}" gives ["03", "01"]. The three
                            // writes assume the plugin's Exec takes at least three parameters.
                            onyxPlugs[i].param[1] = onyxPlugs[i].cmdString.Replace("{" + onyxPlugs[i].selector + "-", "").Replace("}", "").Split('-');
                            onyxPlugs[i].param[2] = Result.PhraseInfo.GetText(0, -1, true);
                            String text = onyxPlugs[i].CallPlugin();

                            Speak(text);

                        }

                    }
                }
                if (debugMode) {
                    MessageBox.Show(res.GetText(0, -1, true));
                }
            }
        }

        /// <summary>
        /// Speaks only when dictation mode is on. The text is lower-cased first so that every
        /// spelling of the product name is replaced by its phonetic spelling before it is spoken.
        /// </summary>
        void Speak(String p) {
            if (dictateMode == true) {
                objSpeech.Speak(p.ToLower().Replace("onyx", "awnicks"), SpeechVoiceSpeakFlags.SVSFDefault);
            }
        }

        String[] GetArgs(String cmdString) {

            String temp = cmdString.Replace("{", "");
            temp = temp.Replace("}", "");

            return temp.Split('-');
        }

        /// <summary>
        /// Builds "{id-arg-arg...}" from the matched rule ID and each semantic property value,
        /// padding single characters with a leading zero. Rule 3 with property value 4 gives
        /// "{03-04}"; with no properties the result is "{03-00}". Values longer than one character
        /// are appended unchanged, and the string is shown in debug mode.
        /// </summary>
        String GetCommandString(ISpeechPhraseInfo result, bool debugMode) {

            String cmdString = "{";

            //ID
            int tmp = result.Rule.Id;

            cmdString += tmp < 10 ? '0' + tmp.ToString() : tmp.ToString();

            //GET ARGS
            if (result.Properties != null) {

                for (int i = 0; i < result.Properties.Count; i++) {

                    cmdString += "-";

                    if (result.Properties.Item(i).Value.ToString().Length > 1) {

                        cmdString += result.Properties.Item(i).Value.ToString();

                    } else {

                        cmdString = cmdString + '0' + result.Properties.Item(i).Value.ToString();

                    }

                }

            } else {

                cmdString += "-00";

            }

            cmdString += "}";

            if (debugMode) {
                MessageBox.Show(cmdString);
            }

            return cmdString;
        }

        /// <summary>
        /// Counts 100 ms ticks until the count, as text, equals the root's first attribute. For
        /// example, "20" gives about two seconds. At that point it creates and shows the panel at
        /// the top-left corner, hides the splash and stops.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            if (counter.ToString() == mainNode.Attributes.Item(0).Value) {
                cpanel = new CPanel();
                cpanel.Location = new Point(0, 0);
                cpanel.Show();
                this.Hide();
                timer1.Stop();
                progressBar1.Visible = false;
                label1.Visible = false;
            } else {
                counter++;
            }
        }

        /// <summary>
        /// Releases the designer components such as timer1; timer2 is not in that container.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the splash screen: a borderless, centred 400x200 form with a background image, a
        /// marquee progress bar, an "initializing.." label, and timer1 set to 100 ms.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.progressBar1 = new ProgressBar();
            this.label1 = new Label();
            this.SuspendLayout();

            this.progressBar1.ForeColor = Color.Orange;
            this.progressBar1.Location = new Point(100, 150);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(200, 10);
            this.progressBar1.Style = ProgressBarStyle.Marquee;
            this.progressBar1.TabIndex = 0;

            this.label1.AutoSize = true;
            this.label1.Font = new Font("Verdana", 6F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(100, 167);
            this.label1.Name = "label1";
            this.label1.Size = new Size(50, 10);
            this.label1.TabIndex = 1;
            this.label1.Text = "initializing..";

            this.timer1.Interval = 100;
            this.timer1.Tick += new EventHandler(this.timer1_Tick);

            this.AutoScaleDimensions = new SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.BackgroundImage = ((Image)(resources.GetObject("$this.BackgroundImage")));
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(400, 200);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.DoubleBuffered = true;
            this.Font = new Font("Verdana", 8F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.ForeColor = Color.Orange;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "Form1";
            this.Opacity = 0.9D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "onyx voice shell";
            this.TransparencyKey = Color.Transparent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
