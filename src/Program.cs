/*
 * Runs a rally codriver beside the game. Main keeps a single instance of the program and opens a
 * link to an in-game app window. It copies voice folders into the documents directory, loads
 * grammar and voice, and subscribes to shared-memory readers. It then blocks in Worker until the
 * game process is gone, and saves settings on the way out. Worker is a polling state machine
 * driven by Status, and OnAcEventRaised turns button clicks and countdown events from the in-game
 * app into Status changes and settings edits. The shared-memory handlers keep position, speed,
 * heading, brake and replay state current, and every one of these paths takes the same Lock around
 * the shared static fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using AcConnectLib;
using AssettoCorsaSharedMemory;
using SharpDX.DirectInput;

namespace Codriver
{ 
    /// <summary>
    /// Main program
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Control name
        /// </summary>
        public const string Name = "appWindow";
        /// <summary>
        /// Acs
        /// </summary>
        private static bool _acsIsRunning = true;
        /// <summary>
        /// AcConnect
        /// </summary>
        public static AcConnect AcConnect;
        /// <summary>
        /// lock
        /// </summary>
        internal static readonly object Lock = new object();
        /// <summary>
        /// voice
        /// </summary>
        private static Voice _voice = null;
        /// <summary>
        /// Appwindow
        /// </summary>
        private static App _appWindow;
        /// <summary>
        /// process
        /// </summary>
        private static RaceProcess _raceProcess = null;
        /// <summary>
        /// Current point
        /// </summary>
        private static readonly Point CurrentPoint = new Point(0.0, 0.0, 0.0);
        /// <summary>
        /// Previous point
        /// </summary>
        private static Point _previousPoint = new Point(0.0, 0.0, 0.0);
        /// <summary>
        /// Process
        /// </summary>
        private static Process _currentProcess;
        /// <summary>
        /// AppSettings
        /// </summary>
        public static AppSettings AppSettings;
        /// <summary>
        /// Previous elapsed time
        /// </summary>
        private static string _sPreviousElapsedTime = "";
        /// <summary>
        /// AcStatus
        /// </summary>
        private static AcStatus _acStatus = AcStatus.AcOff;
        /// <summary>
        /// Grammar
        /// </summary>
        private static Grammar _grammar;
        /// <summary>
        /// Do change grammar
        /// </summary>
        private static bool _doChangeGrammar = false;
        /// <summary>
        /// Do change voice
        /// </summary>
        private static bool _doChangeVoice = false;
        /// <summary>
        /// Do rewrite
        /// </summary>
        private static bool _doRewrite = false;
        /// <summary>
        /// Do force fastlane
        /// </summary>
        private static bool _doForceFastlane = false;
        /// <summary>
        /// Recce
        /// </summary>
        private static Recce _recce;
        /// <summary>
        /// Elapsed time
        /// </summary>
        private static TimeSpan _elapsedTime;
        /// <summary>
        /// Elapsed time string
        /// </summary>
        private static string _sElapsedTime;
        /// <summary>
        /// Position X from the game-side app's ping
        /// </summary>
        private static double _posX = 0;
        /// <summary>
        /// Position Y from the game-side app's ping
        /// </summary>
        private static double _posY = 0;
        /// <summary>
        /// Position Z from the game-side app's ping
        /// </summary>
        private static double _posZ = 0;
        /// <summary>
        /// speed
        /// </summary>
        private static double _speed = 0;
        /// <summary>
        /// isLoaded
        /// </summary>
        private static bool _isLoadedPy;
        /// <summary>
        /// First best time
        /// </summary>
        private static bool _onFirstBestTime = true;
        /// <summary>
        /// Best time
        /// </summary>
        private static BestTime _bestTime = new BestTime();
        /// <summary>
        /// Candidate best time
        /// </summary>
        private static bool _isCandidateBestTime;
        /// <summary>
        /// Elapsed
        /// </summary>
        private static DateTime _startTime;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonStart;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonStop;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonRec;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonDsp;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonWww;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonPlus;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonMinus;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcButton _buttonEdit;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelStart;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelStop;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelRec;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelDsp;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelWww;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelPlus;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelMinus;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelEdit;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelElapsed;
        /// <summary>
        /// Buttons and labels
        /// </summary>
        private static AcLabel _labelChrono;
        /// <summary>
        /// Buttons and labels for display
        /// </summary>
        private static AcLabel _labelDisplay;
        /// <summary>
        /// List
        /// </summary>
        private static List<string> _languagesInstalledList;
        /// <summary>
        /// Repeat button
        /// </summary>
        private static readonly BackgroundWorker RepeatButtonWorker = new BackgroundWorker();
        /// <summary>
        /// Do start
        /// </summary>
        private static bool _doStart = false;
        /// <summary>
        /// Status
        /// </summary>
        internal static MainStatus Status = MainStatus.Wait;
        /// <summary>
        /// Status display
        /// </summary>
        private static DisplayStatus _statusDisplay = DisplayStatus.None;
        /// <summary>
        /// track name
        /// </summary>
        private static string _track;
        /// <summary> 
        /// car model
        /// </summary>
        private static string _carModel;
        /// <summary>
        /// driver name
        /// </summary>
        private static string _driver;
        /// <summary>
        /// track speed
        /// </summary>
        private static double _speedKmh;
        /// <summary>
        /// Brake
        /// </summary>
        private static double _brake;
        /// <summary>
        /// Heading
        /// </summary>
        private static int _heading;
        /// <summary>
        /// isAcReplay
        /// </summary>
        private static bool _isAcReplay;
        /// <summary>
        /// track configuration
        /// </summary>
        private static string _trackConfiguration;
        /// <summary>
        /// DataDirectory is a class in /Directory/Directory.cs
        /// It allows to simplify this class
        /// </summary>
        private static readonly DataDirectory Directory = new DataDirectory();
        /// <summary>
        /// server ip address
        /// </summary>
        private static string _serverIpa;

        /// <summary>
        /// Application main entry point
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The current process is kept so the loop below can tell it apart from any other
            // running process with the same name.
            _currentProcess = Process.GetCurrentProcess();
            Process[] processCollection = Process.GetProcessesByName("Codriver");
            // More than one match means at least one other copy is running besides this one.
            if (processCollection.Count() > 1)
            {
                foreach (Process p in processCollection)
                {
                    if (p.Id != _currentProcess.Id)
                    {
                        // Every other copy is killed outright rather than asked to close, so the
                        // newest launch is the one that survives.
                        p.Kill();
                    }
                }
            }

            AcConnect = new AcConnect();
            // The handler is attached before Open, so any event that arrives once the link is up
            // reaches OnAcEventRaised.
            AcConnect.AcEventRaised += OnAcEventRaised;
            AcConnect.Open("localhost", 11367, 11366);
            // The window and every control created later share the control name Name, which is
            // also the control tag put on each AcData message sent to the game-side app.
            _appWindow = new App(AcConnect, Name);

            // The first instance only serves to call Load, whose returned object replaces it;
            // everything after this reads the loaded values.
            AppSettings = new AppSettings();
            AppSettings = AppSettings.Load();
            // The window is sized from fixed units scaled by UiSize, for example UiSize 1.5 gives
            // 555 by 300.
            _appWindow.SetSize(370 * AppSettings.UiSize, 200 * AppSettings.UiSize);
            _appWindow.SetTitle("Codriver");
            // The answer does not come back here: it arrives later as an OnGetTrackConfiguration
            // event, which fills _track and _trackConfiguration under Lock.
            _appWindow.GetTrackConfiguration();
            // Controls must be built after settings are loaded because every position and size
            // uses UiSize, and before _labelDisplay is written below.
            InitializeAcUi();

            //update voice file in documents from installation directory
            _languagesInstalledList = new List<string>();
            // Languages are taken from folder names: a subfolder whose last path segment starts
            // with Voice gives the text after those five letters, so a folder named VoiceEN yields
            // EN.
            foreach (var directory in System.IO.Directory.EnumerateDirectories(Directory.GetDocuments()))
            {
                // Splitting on both separators takes the last path segment whichever separator the
                // path uses.
                var split = directory.Split('\\', '/');
                if (split[split.Length - 1].StartsWith(@"Voice"))
                {
                    var lang = split[split.Length - 1].Remove(0,5);
                    _languagesInstalledList.Add(lang);
                }
            }

            // The same scan over the installation folder gives the languages shipped with the
            // program.
            List<string> voiceInstalled = new List<string>();
            foreach (var dir in System.IO.Directory.EnumerateDirectories(Directory.GetInstall()))
            {
                var split = dir.Split('\\', '/');
                if (split[split.Length - 1].StartsWith(@"Voice"))
                {
                    var lang = split[split.Length - 1].Remove(0, 5);
                    voiceInstalled.Add(lang);
                }
            }

            // Only shipped languages missing from the documents folder are copied, so a voice
            // folder already in documents is left exactly as it is and its files are never
            // overwritten.
            foreach (var language in voiceInstalled)
            {
                try
                {
                    if (!_languagesInstalledList.Contains(language))
                    {
                        // The path is built by plain concatenation, so GetDocuments and GetInstall
                        // need to end with a separator for the folders to land inside them.
                        System.IO.Directory.CreateDirectory(Directory.GetDocuments() + "Voice" + language);
                        // The language is listed before its files are copied, so it stays in the
                        // list even if a copy then fails.
                        _languagesInstalledList.Add(language);

                        // Only top-level files are copied; subfolders inside an installed voice
                        // folder are not walked.
                        foreach (var file in System.IO.Directory.EnumerateFiles(Directory.GetInstall() + "Voice" + language + ""))
                        {
                            var split = file.Split('\\', '/');
                            var filename = split[split.Length - 1];
                            System.IO.File.Copy(file, Directory.GetDocuments() + "Voice" + language + "\\" + filename);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // A failure for one language is shown in the in-game message box and the loop
                    // goes on with the next language.
                    MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, AcConnect, exception.Message);
                }
            }

            //load grammar
            _grammar = new Grammar();
            // A failed load only shows a message; startup continues and terminology is still built
            // from whatever the grammar holds.
            if (!Grammar.Load(_grammar, AppSettings.Language))
            {
                MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, AcConnect, "Error while loading grammar.\nCheck your install and\nlanguage parameter.");
            }
            // Terminology depends on both language and notes mode, which is why changing either
            // setting later flags or triggers a rebuild.
            Grammar.CreateTerminology(_grammar, AppSettings.Language, AppSettings.NotesMode);

            // Connect to Assetto Corsa
            var ac = new AssettoCorsa { StaticInfoInterval = 1000 };
            ac.StaticInfoUpdated += ac_StaticInfoUpdated;
            ac.PhysicsInterval = 10;
            ac.PhysicsUpdated += ac_PhysicsInfoUpdated;
            ac.GraphicsInterval = 10;
            ac.GraphicsUpdated += ac_GraphicsInfoUpdated;
            ac.Start();

            // control repeat button
            RepeatButtonWorker.WorkerReportsProgress = true;
            RepeatButtonWorker.WorkerSupportsCancellation = true;
            RepeatButtonWorker.DoWork += buttonWorker_DoWork;
            RepeatButtonWorker.ProgressChanged += buttonWorker_ProgressChanged;
            // The loading text stays up while the voice is created, which happens before the main
            // loop starts.
            _labelDisplay.SetText("<LOADING>");

            // create voice
            var voicePath = Directory.GetDocuments() + "Voice" + AppSettings.Language;
            // The voice uses the documents copy of the language folder made above, not the
            // installation folder.
            _voice = new Voice(voicePath, AppSettings);
            
                _labelDisplay.SetText("<READY>");
            // None leaves the settings display blank until Next or Previous is pressed.
            _statusDisplay = DisplayStatus.None;

            // control ckeck ipa of server
            _serverIpa = CheckIpa(AppSettings.ServerIpa, AppSettings.ServerIpaDebug);

            // loop until AC closed
            Worker();

            // write setting file
            AppSettings.Rewrite();
            AcConnect.Close();
            // The voice is told to close by message, as is also done before a language switch.
            _voice.SendMessage("close");
            // The best-time store is only open if a race has finished or the BestTime display was
            // shown.
            if (BestTime.IsOpened)
            {
                BestTime.Close();
            }

            // Stops the shared-memory readers that feed the physics, graphics and static-info
            // handlers.
            ac.Stop();
        }
        
        /// <summary>
        /// AC Ui initialization
        /// </summary>
        private static void InitializeAcUi()
        {
            // Controls are laid out from fixed coordinates multiplied by UiSize, so one factor
            // scales the whole layout. Buttons are 40 by 40 units on a grid with columns at x 210,
            // 260 and 310 and rows at y 45, 95 and 145, each with an overlay label offset inside
            // it.
            double x;
            double y;
            var size = AppSettings.UiSize;
            
            // With UiSize 1 the start button spans x 210 to 250 and y 45 to 85, and its label sits
            // at 220, 60.
            x = 210 * size;
            y = 45 * size;
            // The fourth argument is the control id that comes back as e.AcEvent.button on a
            // click, and OnAcEventRaised matches on these ids.
            _buttonStart = new AcButton(AcConnect, Name, "buttonStart", "");
            _buttonStart.SetPosition(x, y);
            _buttonStart.SetSize(40 * size, 40 * size);
            _buttonStart.SetBackgroundTexture(Directory.GetImages() + "Button_Start.bmp");
            _labelStart = new AcLabel(AcConnect, Name, "labelStart", "");
            _labelStart.SetPosition(x + 10 * size, y + 15 * size);
            _labelStart.SetFontColor(1, 0, 0, 0);
            // These overlay labels keep font size 20 whatever UiSize is, unlike the plus and minus
            // labels and the three large labels.
            _labelStart.SetFontSize(20);

            x = 210 * size;
            y = 95 * size;
            _buttonRec = new AcButton(AcConnect, Name, "buttonRec", "");
            _buttonRec.SetPosition(x, y);
            _buttonRec.SetSize(40 * size, 40 * size);
            _buttonRec.SetBackgroundTexture(Directory.GetImages() + "Button_Record.bmp");
            _labelRec = new AcLabel(AcConnect, Name, "labelRec", "");
            _labelRec.SetPosition(x + 20 * size, y + 20 * size);
            _labelRec.SetFontColor(1, 0, 0, 0);
            _labelRec.SetFontSize(20);

            x = 260 * size;
            y = 145 * size;
            // Its id is buttonHelp, which is what the click handler matches to move from Wait into
            // the Help state.
            _buttonWww = new AcButton(AcConnect, Name, "buttonHelp", "");
            _buttonWww.SetPosition(x, y);
            _buttonWww.SetSize(40 * size, 40 * size);
            _buttonWww.SetBackgroundTexture(Directory.GetImages() + "Button_Help.bmp");
            _labelWww = new AcLabel(AcConnect, Name, "labelHelp", "");
            _labelWww.SetPosition(x + 10 * size, y + 15 * size);
            _labelWww.SetFontColor(1, 0, 0, 0);
            _labelWww.SetFontSize(20);

            x = 310 * size;
            y = 95 * size;
            _buttonPlus = new AcButton(AcConnect, Name, "buttonPlus", "");
            _buttonPlus.SetPosition(x, y);
            _buttonPlus.SetSize(40 * size, 40 * size);
            _buttonPlus.SetBackgroundTexture(Directory.GetImages() + "Button_Plus.bmp");
            _labelPlus = new AcLabel(AcConnect, Name, "labelPlus", "");
            _labelPlus.SetPosition(x + 20 * size, y + 0 * size);
            _labelPlus.SetFontColor(1, 0, 0, 0);
            // Plus and minus use a 40-unit font scaled by UiSize, so UiSize 1.25 gives size 50.
            _labelPlus.SetFontSize(Convert.ToInt32(40*size));

            x = 310 * size;
            y = 145 * size;
            _buttonEdit = new AcButton(AcConnect, Name, "buttonEdit", "");
            _buttonEdit.SetPosition(x, y);
            _buttonEdit.SetSize(40 * size, 40 * size);
            _buttonEdit.SetBackgroundTexture(Directory.GetImages() + "Button_Edit.bmp");
            _labelEdit = new AcLabel(AcConnect, Name, "labelEdit", "");
            _labelEdit.SetPosition(x + 10 * size, y + 15 * size);
            _labelEdit.SetFontColor(1, 0, 0, 0);
            _labelEdit.SetFontSize(20);

            x = 210 * size;
            y = 145 * size;
            _buttonStop = new AcButton(AcConnect, Name, "buttonStop", "");
            _buttonStop.SetPosition(x, y);
            _buttonStop.SetSize(40 * size, 40 * size);
            _buttonStop.SetBackgroundTexture(Directory.GetImages() + "Button_Stop.bmp");
            _labelStop = new AcLabel(AcConnect, Name, "labelRec", "");
            _labelStop.SetPosition(x + 10 * size, y + 15 * size);
            _labelStop.SetFontColor(1, 0, 0, 0);
            _labelStop.SetFontSize(20);

            x = 310 * size;
            y = 45 * size;
            // Next and Previous are both stored in _buttonDsp and _labelDsp, so after these two
            // blocks the fields hold the Previous controls; clicks are told apart only by the ids
            // buttonNext and buttonPrevious.
            _buttonDsp = new AcButton(AcConnect, Name, "buttonNext", "");
            _buttonDsp.SetPosition(x, y);
            _buttonDsp.SetSize(40 * size, 40 * size);
            _buttonDsp.SetBackgroundTexture(Directory.GetImages() + "Button_Next.bmp");
            _labelDsp = new AcLabel(AcConnect, Name, "labelDsp", "");
            _labelDsp.SetPosition(x + 10 * size, y + 15 * size);
            _labelDsp.SetFontColor(1, 0, 0, 0);
            _labelDsp.SetFontSize(20);

            x = 260 * size;
            y = 45 * size;
            _buttonDsp = new AcButton(AcConnect, Name, "buttonPrevious", "");
            _buttonDsp.SetPosition(x, y);
            _buttonDsp.SetSize(40 * size, 40 * size);
            _buttonDsp.SetBackgroundTexture(Directory.GetImages() + "Button_Previous.bmp");
            _labelDsp = new AcLabel(AcConnect, Name, "labelDsp", "");
            _labelDsp.SetPosition(x + 10 * size, y + 15 * size);
            _labelDsp.SetFontColor(1, 0, 0, 0);
            _labelDsp.SetFontSize(20);

            x = 260 * size;
            y = 95 * size;
            // The id is buttonMin, and that is the text the click handler compares for the minus
            // button.
            _buttonMinus = new AcButton(AcConnect, Name, "buttonMin", "");
            _buttonMinus.SetPosition(x, y);
            _buttonMinus.SetSize(40 * size, 40 * size);
            _buttonMinus.SetBackgroundTexture(Directory.GetImages() + "Button_Minus.bmp");
            _labelMinus = new AcLabel(AcConnect, Name, "labelPlus", "");
            _labelMinus.SetPosition(x + 15 * size, y + 0 * size);
            _labelMinus.SetFontColor(1, 0, 0, 0);
            _labelMinus.SetFontSize(Convert.ToInt32(40 * size));

            // The three large labels share the left column: chrono at y 42, distance at y 92 and
            // the settings and status text at y 142, all with a 30-unit font scaled by UiSize.
            _labelElapsed = new AcLabel(AcConnect, Name, "labelElapsed", "Km : 00.000");
            _labelElapsed.SetPosition(15 * size, 92 * size);
            _labelElapsed.SetFontColor(1, 1, 0, 0);
            _labelElapsed.SetFontSize(Convert.ToInt32(30 * size));

            _labelChrono = new AcLabel(AcConnect, Name, "labelChrono", "T : 00:00:00.0");
            _labelChrono.SetPosition(15 * size, 42 * size);
            _labelChrono.SetFontColor(1, 1, 0, 0);
            _labelChrono.SetFontSize(Convert.ToInt32(30 * size));

            _labelDisplay = new AcLabel(AcConnect, Name, "labelDisplay", "");
            _labelDisplay.SetPosition(15 * size, 142 * size);
            _labelDisplay.SetFontColor(1, 1, 0, 0);
            _labelDisplay.SetFontSize(Convert.ToInt32(30 * size));
        }

        /// <summary>
        /// Worker
        /// </summary>
        private static void Worker()
        {
            // Counts 10 ms sleeps so the game-process check below runs about once a second.
            int countSeconds = 0;
            // Holds a start request taken from _doStart, so each request set by a click is
            // consumed once.
            bool doStartOnce = false;
            // MaxValue keeps the countdown test false until a start sets a real moment.
            _startTime = DateTime.MaxValue;
            // Last distance text sent; a label is only updated when its text changes, which keeps
            // messages to the game-side app down.
            string sPreviousElapsedDistance = "";

            while (_acsIsRunning)
            {
                // Each step sleeps about 10 ms, matching the physics and graphics read interval.
                Thread.Sleep(10);

                //verify every second if AC is running
                countSeconds++;
                // The check runs on the 101st step, so roughly once a second plus sleep overhead.
                if (countSeconds > 100)
                {
                    countSeconds = 0;
                    // The game is searched under either executable name; when neither runs, the
                    // flag is cleared under Lock and the loop ends, handing control back to Main
                    // for shutdown.
                    Process[] processCollection = Process.GetProcessesByName("acs");
                    if (processCollection.Length == 0) processCollection = Process.GetProcessesByName("acs_x86");
                    if (!processCollection.Any())
                    {
                        Monitor.Enter(Lock);
                        _acsIsRunning = false;
                        Monitor.Exit(Lock);
                        break;
                    }
                }

                // Lock is held for the whole rest of the step, so button events and shared-memory
                // updates wait until a full step is done.
                Monitor.Enter(Lock);
                if (_doStart)
                {
                    doStartOnce = true;
                    _doStart = false;
                }
                // A start builds a new RaceProcess from the current settings, track, heading and
                // configuration, so changes made since the last race apply.
                if (doStartOnce)
                {
                    doStartOnce = false;
                    Status = MainStatus.Countdown;
                    _raceProcess = new RaceProcess(AppSettings, _grammar, AppSettings.Language, AppSettings.NotesMode, _voice, _track, _heading, _trackConfiguration);
                    // A copy is taken because the graphics handler changes CurrentPoint in place.
                    Point startPoint = new Point(CurrentPoint);
                    // With Countdown 5 the start moment is five seconds from now; the countdown
                    // test below switches to Race once that moment passes.
                    _startTime = DateTime.UtcNow.AddSeconds(AppSettings.Countdown);

                    bool startTimeSetOnline;
                    // InitRace failing keeps the program in Wait with a message. On success, the
                    // out flag decides the start: when set, the start moment goes to the game-side
                    // app and Status stays Countdown; otherwise the race starts at once from now.
                    if (!_raceProcess.InitRace(startPoint, _heading, out startTimeSetOnline))
                    {
                        //start denied => no track xml file
                        Status = MainStatus.Wait;
                        MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, AcConnect, "No notes file found for this track");
                    }
                    else
                    {
                        if (startTimeSetOnline)
                        {
                            // Sends the UTC start moment as year through second plus the clock
                            // position; milliseconds are dropped, so the game side gets a
                            // whole-second time.
                            var acData = new AcData {method = (int)AcMethod.StartTime, control = Name};
                            acData.ints = new int[7];
                            acData.ints[0] = _startTime.Year;
                            acData.ints[1] = _startTime.Month;
                            acData.ints[2] = _startTime.Day;
                            acData.ints[3] = _startTime.Hour;
                            acData.ints[4] = _startTime.Minute;
                            acData.ints[5] = _startTime.Second;
                            acData.ints[6] = (int)AppSettings.ClockPosition;
                            AcConnect.Send(acData);
                        }
                        else
                        {
                            _startTime = DateTime.UtcNow;
                            Status = MainStatus.Race;
                            // Every path into Race starts the repeat worker; finish, stop during a
                            // race and the edit button cancel it.
                            RepeatButtonWorker.RunWorkerAsync();
                        }

                        //zeroes on labels
                        string sElapsedDistance = String.Format("Km : {0,4:00.00}", 0);
                        _labelElapsed.SetText(sElapsedDistance);
                        sPreviousElapsedDistance = sElapsedDistance;
                        string sElapsedTime = String.Format("T : {0,2:00}:{1,2:00}:{2,2:00}.{3,1:0}", 0, 0, 0, 0);
                        if (_sPreviousElapsedTime != sElapsedTime)
                        {
                            _labelChrono.SetText(sElapsedTime);
                            _sPreviousElapsedTime = sElapsedTime;
                        }
                    }
                }
                // Countdown ends when UTC now passes the start moment; only a run that comes
                // through this path is a best-time candidate, since immediate and false starts
                // leave the flag false.
                if (Status == MainStatus.Countdown && DateTime.UtcNow > _startTime)
                {
                    Status = MainStatus.Race;
                    RepeatButtonWorker.RunWorkerAsync();
                    _isCandidateBestTime = true;
                }

                switch (Status)
                {
                    case MainStatus.FalseStart:
                        // A false start, set by an event from the game-side app, forces the race
                        // on with the clock restarted from now and removes the run from best-time
                        // consideration.
                        Status = MainStatus.Race;
                        RepeatButtonWorker.RunWorkerAsync();
                        _startTime = DateTime.UtcNow;
                        _isCandidateBestTime = false;
                        break;

                    case MainStatus.Race:
                        //display race elapsed time hh:mm.ss
                        TimeSpan elapsedTime = DateTime.UtcNow - _startTime;
                        // Only whole seconds are shown during a race and the tenth digit is fixed
                        // at 0, so 1 min 5.7 s reads T : 00:01:05.0; tenths appear only at finish.
                        var currentElapsedTime = String.Format("T : {0,2:00}:{1,2:00}:{2,2:00}.{3,1:0}", elapsedTime.Hours, elapsedTime.Minutes, elapsedTime.Seconds, 0);
                        if (_sPreviousElapsedTime != currentElapsedTime)
                        {
                            _labelChrono.SetText(currentElapsedTime);
                            _sPreviousElapsedTime = currentElapsedTime;
                        }

                        //consider laps
                        if (_statusDisplay == DisplayStatus.Laps)
                        {
                            // The lap text is rebuilt each step but sent only when it differs from
                            // Lap.PreviousLabel, which the click handler also writes.
                            var currentLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                            if (currentLabel != Lap.PreviousLabel)
                            {
                                Lap.PreviousLabel = currentLabel;
                                _labelDisplay.SetText(Lap.PreviousLabel);
                            }
                        }

                        // end when end of track xml data
                        if (_acStatus != AcStatus.AcOff)
                        {
                            // Progress only advances while the game status is not AcOff; Racing
                            // gets the live point, speed, heading, brake and replay flag, and a
                            // false result finishes the race.
                            var finished = !_raceProcess.Racing(CurrentPoint, _speedKmh, _heading, _brake, _isAcReplay);
                            if (finished) Status = MainStatus.RaceFinished;
                        }

                        //display race elapsed distance
                        var elapsedDistance = RaceProcess.ElapsedDistance / 1000.0;
                        var sDistance = String.Format("Km : {0,4:00.00}", elapsedDistance);
                        if (sPreviousElapsedDistance != sDistance)
                        {
                            _labelElapsed.SetText(sDistance);
                            sPreviousElapsedDistance = sDistance;
                        }
                        break;

                    case MainStatus.RaceFinished:
                        // Finish stops the repeat worker first, then returns to Wait and computes
                        // the final time from RaceProcess.FinishTime.
                        RepeatButtonWorker.CancelAsync();
                        _labelDisplay.SetText("Ended");
                        Status = MainStatus.Wait;
                        _elapsedTime = _raceProcess.FinishTime - _startTime;
                        // Tenths come from integer division of milliseconds, so 3 min 25.678 s
                        // after the start reads T : 00:03:25.6.
                        _sElapsedTime = String.Format("T : {0,2:00}:{1,2:00}:{2,2:00}.{3,1:0}", _elapsedTime.Hours, _elapsedTime.Minutes, _elapsedTime.Seconds, _elapsedTime.Milliseconds/100);
                        if (_sPreviousElapsedTime != _sElapsedTime)
                        {
                            _labelChrono.SetText(_sElapsedTime);
                            _sPreviousElapsedTime = _sElapsedTime;
                        }

                        //consider best time
                        if (!BestTime.IsOpened)
                        {
                            // The store is opened on the first finish that finds it closed, with a
                            // fresh BestTime object to hold the record that may be uploaded.
                            _bestTime = new BestTime();
                            BestTime.Open(Directory.GetDocuments(), "BestTimes.db");
                        }
                        if (_isCandidateBestTime)
                        {
                            _isCandidateBestTime = false;
                            var trackName = _track;
                            // The track key joins track and configuration with a space, the same
                            // key the BestTime display uses to look the record up.
                            if (_trackConfiguration != "") trackName += " " + _trackConfiguration;
                            // A true result is taken as a new best for this track and car: the
                            // record is kept in _bestTime and a message box asks about uploading,
                            // which the rec or stop button answers.
                            if (BestTime.InsertTime(DateTime.UtcNow, trackName, _carModel, _elapsedTime.Hours, _elapsedTime.Minutes, _elapsedTime.Seconds, _elapsedTime.Milliseconds))
                            {
                                _bestTime.Track = trackName;
                                _bestTime.Car = _carModel;
                                _bestTime.Hh = _elapsedTime.Hours;
                                _bestTime.Mn = _elapsedTime.Minutes;
                                _bestTime.Ss = _elapsedTime.Seconds;
                                _bestTime.Ms = _elapsedTime.Milliseconds;
                                MessageBoxPy.Show(MessageBoxPy.MessageType.BestTime, AcConnect, "Best time for this combo !\nDo you agree to upload\nit to Codriver web site ?");
                            }
                        }

                        //consider laps
                        if (_statusDisplay == DisplayStatus.Laps)
                        {
                            var currentLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                            if (currentLabel != Lap.PreviousLabel)
                            {
                                Lap.PreviousLabel = currentLabel;
                                _labelDisplay.SetText(Lap.PreviousLabel);
                                _statusDisplay = DisplayStatus.Laps;
                            }
                        }
                        break;

                    case MainStatus.RecceInitialisation:
                        // Terminology is rebuilt here when a settings change flagged the grammar,
                        // then a new Recce is made for the current track.
                        if (_doChangeGrammar) Grammar.CreateTerminology(_grammar, AppSettings.Language, AppSettings.NotesMode);
                        _recce = new Recce(_track, _voice, AppSettings, _trackConfiguration);

                        // _doRewrite and _doForceFastlane, set by the rec button while a prompt is
                        // open, are passed in and cleared once DoInitialize succeeds.
                        if (_recce.DoInitialize(CurrentPoint, _heading, _doRewrite, _doForceFastlane))
                        {
                            _doRewrite = false;
                            _doForceFastlane = false;
                            Status = MainStatus.Recce;
                            sPreviousElapsedDistance = "";
                            _labelDisplay.SetText("RECORDING");
                        }
                        else if (Status == MainStatus.MessageBoxAlreadyExists)
                        {
                            // Clearing _doRewrite means each rewrite needs its own confirmation on
                            // the rec button.
                            _doRewrite = false;
                            _labelDisplay.SetText("<REWRITE?>");
                        }
                        else if (Status == MainStatus.MessageBoxOptimization)
                        {
                            sPreviousElapsedDistance = "";
                        }
                        break;

                    case MainStatus.Recce:
                        // A point is only recorded when the position differs from the last
                        // recorded one; the copy is needed because CurrentPoint is changed in
                        // place.
                        if (CurrentPoint != _previousPoint)
                        {
                            _recce.DoRecce(CurrentPoint, _heading, AppSettings.Quiet);
                            _previousPoint = new Point(CurrentPoint);
                        }
                        // Recording distance is shown the same way as race distance, only when its
                        // text changes.
                        var recceDistance = _recce.ElapsedDistance / 1000.0;
                        var sRecceDistance = String.Format("Km : {0,4:00.00}", recceDistance);
                        if (sPreviousElapsedDistance != sRecceDistance)
                        {
                            _labelElapsed.SetText(sRecceDistance);
                            sPreviousElapsedDistance = sRecceDistance;
                        }
                        break;

                    case MainStatus.RecceFinish:
                        // Stop during recording comes here through RecceFinish; since Lock is
                        // held, button events wait until DoFinish returns.
                        Status = MainStatus.Wait;
                        _recce.DoFinish(CurrentPoint, _heading);
                        _labelDisplay.SetText("<READY>");
                        break;

                    case MainStatus.Help:
                        // Application.Run blocks this loop, with Lock still held, until the
                        // browser form closes, so events and shared-memory updates wait too.
                        Thread.Sleep(250);
                        if (_serverIpa != "") Application.Run(new Browser(_serverIpa));
                        Status = MainStatus.Wait;
                        break;
                }
                Monitor.Exit(Lock);
            }
        }

        /// <summary>
        /// Handle server events
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private static void OnAcEventRaised(object sender, AcEventRaisedArgs e)
        {
            // Takes the same Lock as Worker, so a click is handled between loop steps and never in
            // the middle of one.
            Monitor.Enter(Lock);
            // The lock is released in the finally below even when a handler throws, so the main
            // loop and the other callbacks go on.
            try
            {
            // answer for server request
            if (e.AcEvent.eventtype == (int)EventType.On30Seconds)
            {
                // Each countdown event sends a fixed keyword to the voice.
                _voice.SendMessage("30seconds");
            }
            else if (e.AcEvent.eventtype == (int)EventType.OnPosition) // ping_py
            {
                // Coordinates and speed from the game-side app are kept for replay; _isLoadedPy
                // records that a ping arrived, and the graphics handler uses these coordinates
                // only then.
                _posX = e.AcEvent.posX;
                _posY = e.AcEvent.posY;
                _posZ = e.AcEvent.posZ;
                _speed = e.AcEvent.speed;
                _isLoadedPy = true;
            }
            else if (e.AcEvent.eventtype == (int)EventType.On15Seconds)
            {
                _voice.SendMessage("15seconds");
            }
            else if (e.AcEvent.eventtype == (int)EventType.On10Seconds)
            {
                _voice.SendMessage("10seconds");
            }
            else if (e.AcEvent.eventtype == (int)EventType.On5Seconds)
            {
                _voice.SendMessage("5seconds");
            }
            else if (e.AcEvent.eventtype == (int)EventType.OnFalseStart)
            {
                // Only the status changes here; Worker restarts the clock on its next step.
                Status = MainStatus.FalseStart;
            }

            // standard events
            else if (e.AcEvent.eventtype == (int)EventType.OnAppInitialized || e.AcEvent.eventtype == (int)EventType.OnAppActivated) { }
            else if (e.AcEvent.eventtype == (int)EventType.OnGetTrackConfiguration) // new session
            {
                // The text splits on '/', first part the configuration and second the track with a
                // fixed prefix removed, so rally/simtraxx_forest gives configuration rally and
                // track forest.
                var value = e.AcEvent.trackconfiguration.Split('/');
                _trackConfiguration = value[0];
                _track = value[1].Replace("simtraxx_", "");
            }
            else if (e.AcEvent.eventtype == (int)EventType.OnShutdown) { }
            else if (e.AcEvent.eventtype == (int)EventType.OnButtonClick) // object pressed
            {
                // button edit
                if (e.AcEvent.button == "buttonEdit")
                {
                    // no notes file
                    var fname = Directory.GetTracks() + _track + _trackConfiguration + ".xml";
                    if (!System.IO.File.Exists(fname))
                    {
                        MessageBoxPy.Show(MessageBoxPy.MessageType.Ok, AcConnect, "No notes file found for this track.");
                    }
                    else
                    {
                        //in wait mode
                        if (Status == MainStatus.Wait)
                        {
                            // From Wait the editor opens at distance 0; Application.Run blocks
                            // this handler, with Lock held, until the editor closes.
                            Thread.Sleep(500);
                            Application.Run(new Editor(_track, _trackConfiguration, AppSettings, 0));
                        }
                        //in race mode, we stop the race and remember where we stopped
                        else if (Status == MainStatus.Race)
                        {
                            RepeatButtonWorker.CancelAsync();
                            Thread.Sleep(500);
                            // During a race the editor opens at the current elapsed distance, and
                            // once it closes a fresh start is requested with best-time
                            // consideration dropped.
                            Application.Run(new Editor(_track, _trackConfiguration, AppSettings, RaceProcess.ElapsedDistance));
                            _doStart = true;
                            Status = MainStatus.Countdown;
                            _isCandidateBestTime = false;
                        }
                    }
                }

                // button start
                // if it is the first time to start then it is required to initialize
                else if (e.AcEvent.button == "buttonStart")
                {
                    // Start only acts from Wait; grammar or voice changes flagged by the settings
                    // display are applied first so the race uses them.
                    if (Status == MainStatus.Wait)
                    {
                        if (_doChangeGrammar)
                        {
                            _doChangeGrammar = false;

                            // new grammar load
                            _grammar = new Grammar();
                            Grammar.Load(_grammar, AppSettings.Language);
                            Grammar.CreateTerminology(_grammar, AppSettings.Language, AppSettings.NotesMode);
                        }
                        if (_doChangeVoice)
                        {
                            _labelDisplay.SetText("<LOADING>");

                            // create voice
                            var language = Directory.GetDocuments() + "Voice" + AppSettings.Language;
                            _voice = new Voice(language, AppSettings);
                            _doChangeVoice = false;
                            _statusDisplay = DisplayStatus.None;
                        }
                        _labelDisplay.SetText("<RUNNING>");
                        // The lap counter restarts and the real start is left to Worker, which
                        // sees _doStart on its next step.
                        Lap.CurrentLap = 0;
                        _doStart = true;
                        Status = MainStatus.Countdown;
                        _isCandidateBestTime = false;
                    }
                }

                // button stop
                else if (e.AcEvent.button == "buttonStop" || e.AcEvent.button == "buttonStart")
                {
                    //reset current lap label
                    Lap.CurrentLap = 0;
                    // The lap text is refreshed at once only when the lap display is showing.
                    if (_statusDisplay == DisplayStatus.Laps)
                    {
                        Lap.PreviousLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                        _statusDisplay = DisplayStatus.Laps;
                        _labelDisplay.SetText(Lap.PreviousLabel);
                    }
                }

                // button rec
                if (Status == MainStatus.MessageBoxAlreadyExists && e.AcEvent.button == "buttonRec")
                {
                    MessageBoxPy.Hide();
                    _doRewrite = true;
                }
                else if (Status == MainStatus.MessageBoxOptimization && e.AcEvent.button == "buttonRec")
                {
                    MessageBoxPy.Hide();
                    _doForceFastlane = true;
                }
                else if (Status == MainStatus.MessageBoxBestTime && e.AcEvent.button == "buttonRec")
                {
                    MessageBoxPy.Hide();
                    // Underscores in track and car become spaces and the configuration is
                    // appended; the start time uses the sortable s format with the invariant
                    // culture.
                    var track = _track.Replace('_', ' ');
                    if (_trackConfiguration != "") track += " " + _trackConfiguration;
                    // Elapsed time is sent as whole tenths and as chrono text: 205678 ms gives
                    // 2056, and Substring(5, 9) of T : 00:03:25.6 gives 0:03:25.6.
                    var msgBody = String.Format("action=besttime&track={0}&carmodel={1}&driver={2}&drun={3}&elapsedtimetenth={4}&elapsedtimestring={5}",
                        HttpUtility.UrlEncode(track), HttpUtility.UrlEncode(_carModel.Replace('_',' ')), HttpUtility.UrlEncode(_driver), HttpUtility.UrlEncode(_startTime.ToString("s", new CultureInfo(""))), 
                        HttpUtility.UrlEncode(Convert.ToString((int)(_elapsedTime.TotalMilliseconds/100))), HttpUtility.UrlEncode(_sElapsedTime.Substring(5,9)));
                    InputPage(msgBody);
                }
                else if (Status == MainStatus.Wait && e.AcEvent.button == "buttonRec")
                {
                    // Recording only begins from Wait; Worker takes up RecceInitialisation on its
                    // next step.
                    Status = MainStatus.RecceInitialisation;
                }
                else if (Status == MainStatus.Wait && e.AcEvent.button == "buttonHelp")
                {
                    // Help only opens from Wait; Worker runs the browser.
                    Status = MainStatus.Help;
                }
                // button stop
                else if (e.AcEvent.button == "buttonStop")
                {
                    // Stop depends on the state: it closes an open message box back to Wait, moves
                    // recording to its finish step, cancels a race, or clears the labels when
                    // already waiting; during recording setup it does nothing.
                    switch (Status)
                    {
                        case MainStatus.RecceInitialisation:
                            break;
                        case MainStatus.MessageBoxBestTime:
                            MessageBoxPy.Hide(); 
                            Status = MainStatus.Wait;
                            break;
                        case MainStatus.MessageBoxOptimization:
                            MessageBoxPy.Hide();
                            Status = MainStatus.Wait; 
                            break;
                        case MainStatus.MessageBoxAlreadyExists:
                            MessageBoxPy.Hide(); 
                            Status = MainStatus.Wait;
                            _labelDisplay.SetText("");
                            break;
                        case MainStatus.MessageBoxOk:
                            Status = MainStatus.Wait;
                            _labelDisplay.SetText("");
                            MessageBoxPy.Hide();
                            break;
                        case MainStatus.Recce:
                            Status = MainStatus.RecceFinish; // finalize recce
                            _labelDisplay.SetText("OPTIMIZING");
                            break;
                        case MainStatus.Race:
                            RepeatButtonWorker.CancelAsync();
                            Status = MainStatus.Wait;
                            _labelDisplay.SetText("<STOP>");
                            break;
                        case MainStatus.Wait:
                            _labelElapsed.SetText("Km : 00.000");
                            _labelChrono.SetText("T : 00:00:00.0");
                            _labelDisplay.SetText("");
                            break;
                    }
                }
                // This test runs after the switch above, so stops that left Status at Wait, as
                // well as Countdown and FalseStart, send StopTime to the game-side app.
                if ((Status == MainStatus.Countdown || Status == MainStatus.Race || Status == MainStatus.FalseStart || Status == MainStatus.Wait) && e.AcEvent.button == "buttonStop")
                {
                    Status = MainStatus.Wait;
                    var acData = new AcData {method = (int)AcMethod.StopTime, control = Name};
                    AcConnect.Send(acData);
                }

                // buttons plus and minus
                else if (e.AcEvent.button == "buttonPlus")
                {
                    // Plus edits the setting that the display currently shows; Countdown has no
                    // upper limit here.
                    if (_statusDisplay == DisplayStatus.Countdown)
                    {
                        AppSettings.Countdown++;
                        _labelDisplay.SetText(String.Format("Count : {0}", AppSettings.Countdown.ToString()));
                    }
                    if (_statusDisplay == DisplayStatus.AudioVolume)
                    {
                        AppSettings.AudioVolume++;
                        // Volume is capped at 10.
                        if (AppSettings.AudioVolume > 10) 
                            AppSettings.AudioVolume = 10;
                        _labelDisplay.SetText(String.Format("Vol : {0}", AppSettings.AudioVolume.ToString()));
                    }
                    else if (_statusDisplay == DisplayStatus.NotesMode)
                    {
                        // A mode change flags the grammar for rebuild at the next start or
                        // recording; values at or below zero become DESC and values past CST
                        // become CST, so it clamps rather than wraps.
                        _doChangeGrammar = true;
                        AppSettings.NotesMode++;
                        if (AppSettings.NotesMode <= 0) AppSettings.NotesMode = NotesMode.DESC;
                        if (AppSettings.NotesMode >= NotesMode.CST+1) AppSettings.NotesMode = NotesMode.CST;
                        _labelDisplay.SetText(String.Format("Mode : {0}", AppSettings.NotesMode));
                    }
                    else if (_statusDisplay == DisplayStatus.TrackType)
                    {
                        AppSettings.TrackType++;
                        // Moving past Dirt wraps to Tarmac.
                        if (AppSettings.TrackType >= TrackType.Dirt+1)
                            AppSettings.TrackType = TrackType.Tarmac;
                        _labelDisplay.SetText(String.Format("Track: {0}", AppSettings.TrackType));
                    }
                    else if (_statusDisplay == DisplayStatus.Optimization)
                    {
                        if (!AppSettings.Optimization)
                        {
                            AppSettings.Optimization = true;
                            _labelDisplay.SetText(String.Format("Optm : {0}", AppSettings.Optimization));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.Quiet)
                    {
                        if (!AppSettings.Quiet)
                        {
                            AppSettings.Quiet = true;
                            _labelDisplay.SetText(String.Format("Quiet : {0}", AppSettings.Quiet));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.Language)
                    {
                        // Language moves to the next installed language and wraps to the first
                        // after the last; if the current language is not listed, IndexOf gives -1
                        // and the step lands on the first entry. The old voice is closed now and a
                        // new one is built at the next start.
                        _doChangeGrammar = true;
                        _doChangeVoice = true;
                        _voice.SendMessage("close");
                        var index = Program._languagesInstalledList.IndexOf(AppSettings.Language);
                        if (index < Program._languagesInstalledList.Count - 1)
                        {
                            index++;
                            AppSettings.Language = Program._languagesInstalledList[index];
                        }
                        else
                        {
                            AppSettings.Language = Program._languagesInstalledList[0];
                        }
                        _labelDisplay.SetText(String.Format("Lang : {0}", AppSettings.Language));
                        // Grammar and terminology are reloaded at once for the new language.
                        _grammar = new Grammar();
                        Grammar.Load(_grammar, AppSettings.Language);
                        Grammar.CreateTerminology(_grammar, AppSettings.Language, AppSettings.NotesMode);
                    }
                    else if (_statusDisplay == DisplayStatus.CAS1)
                    {
                        // CAS values move by 0.1 with no limits and show three decimals, so 1.2
                        // becomes 1.300.
                        AppSettings.CallAnticipationSpan1 += 0.1;
                        _labelDisplay.SetText(String.Format("CAS1 : {0,2:0.000}", AppSettings.CallAnticipationSpan1));
                    }
                    else if (_statusDisplay == DisplayStatus.CAS2)
                    {
                        AppSettings.CallAnticipationSpan2 += 0.1;
                        _labelDisplay.SetText(String.Format("CAS2 : {0,2:0.000}", AppSettings.CallAnticipationSpan2));
                    }
                    else if (_statusDisplay == DisplayStatus.UiSize)
                    {
                        // UiSize moves in steps of 0.05, but controls are only placed at startup,
                        // so the new size shows on the next launch.
                        AppSettings.UiSize += 0.05;
                        _labelDisplay.SetText(String.Format("Size: {0,2:0.000}", AppSettings.UiSize));
                    }
                    else if (_statusDisplay == DisplayStatus.Sensibility)
                    {
                        AppSettings.Sensibility++;
                        // Sensibility is capped at 10.
                        if (AppSettings.Sensibility > 10) AppSettings.Sensibility = 10;
                        _labelDisplay.SetText(String.Format("Sensibility: {0}", AppSettings.Sensibility));
                    }
                    else if (_statusDisplay == DisplayStatus.RepeatButton)
                    {
                        AppSettings.RepeatButton++;
                        // Repeat button setting is capped at 15.
                        if (AppSettings.RepeatButton > 15) AppSettings.RepeatButton = 15;
                        _labelDisplay.SetText(String.Format("RptButton : {0}", AppSettings.RepeatButton));
                    }
                    else if (_statusDisplay == DisplayStatus.BrakeFactor)
                    {
                        // Which brake factor is edited depends on the current track type; steps
                        // are 0.025.
                        if (AppSettings.TrackType == TrackType.Tarmac)
                        {
                            AppSettings.BrakingInertiaFactorTarmac += 0.025;
                            _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorTarmac));
                        }
                        else
                        {
                            AppSettings.BrakingInertiaFactorDirt += 0.025;
                            _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorDirt));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.Laps)
                    {
                        // The final lap count has no upper limit; minus keeps it at 1 or more.
                        Lap.FinalLap++;
                        Lap.PreviousLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                        _labelDisplay.SetText(Lap.PreviousLabel);
                    }
                    else if (_statusDisplay == DisplayStatus.Clock)
                    {
                        AppSettings.ClockPosition++;
                        // Moving onto End wraps to Right; the value goes out with each start timed
                        // by the game-side app.
                        if (AppSettings.ClockPosition == ClockPosition.End)
                            AppSettings.ClockPosition = ClockPosition.Right;
                        _labelDisplay.SetText(String.Format("Clock: {0}", AppSettings.ClockPosition));
                    }
                }
                else if (e.AcEvent.button == "buttonMin")
                {
                    // Minus keeps countdown, volume, UI size, sensibility and repeat button at
                    // zero or above.
                    if (_statusDisplay == DisplayStatus.Countdown)
                    {
                        AppSettings.Countdown--;
                        if (AppSettings.Countdown < 0)
                            AppSettings.Countdown = 0;
                        _labelDisplay.SetText(String.Format("Count : {0}", AppSettings.Countdown.ToString()));
                    }
                    if (_statusDisplay == DisplayStatus.AudioVolume)
                    {
                        AppSettings.AudioVolume--;
                        if (AppSettings.AudioVolume < 0)
                            AppSettings.AudioVolume = 0;
                        _labelDisplay.SetText(String.Format("Vol : {0}", AppSettings.AudioVolume.ToString()));
                    }
                    else if (_statusDisplay == DisplayStatus.Optimization)
                    {
                        if (AppSettings.Optimization)
                        {
                            AppSettings.Optimization = false;
                            _labelDisplay.SetText(String.Format("Optm : {0}", AppSettings.Optimization));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.Quiet)
                    {
                        if (AppSettings.Quiet)
                        {
                            AppSettings.Quiet = false;
                            _labelDisplay.SetText(String.Format("Quiet : {0}", AppSettings.Quiet));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.CAS1)
                    {
                        AppSettings.CallAnticipationSpan1 -= 0.1;
                        _labelDisplay.SetText(String.Format("CAS1 : {0,2:0.000}", AppSettings.CallAnticipationSpan1));
                    }
                    else if (_statusDisplay == DisplayStatus.CAS2)
                    {
                        AppSettings.CallAnticipationSpan2 -= 0.1;
                        _labelDisplay.SetText(String.Format("CAS2 : {0,2:0.000}", AppSettings.CallAnticipationSpan2));
                    }
                    else if (_statusDisplay == DisplayStatus.UiSize)
                    {
                        AppSettings.UiSize -= 0.05;
                        if (AppSettings.UiSize < 0) AppSettings.UiSize = 0;
                        _labelDisplay.SetText(String.Format("Size: {0,2:0.000}", AppSettings.UiSize));
                    }
                    else if (_statusDisplay == DisplayStatus.Sensibility)
                    {
                        AppSettings.Sensibility--;
                        if (AppSettings.Sensibility < 0) AppSettings.Sensibility = 0;
                        _labelDisplay.SetText(String.Format("Sensibility: {0}", AppSettings.Sensibility));
                    }
                    else if (_statusDisplay == DisplayStatus.RepeatButton)
                    {
                        AppSettings.RepeatButton--;
                        if (AppSettings.RepeatButton < 0) AppSettings.RepeatButton = 0;
                        _labelDisplay.SetText(String.Format("RptButton : {0}", AppSettings.RepeatButton));
                    }
                    else if (_statusDisplay == DisplayStatus.BrakeFactor)
                    {
                        if (AppSettings.TrackType == TrackType.Tarmac)
                        {
                            AppSettings.BrakingInertiaFactorTarmac -= 0.025;
                            _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorTarmac));
                        }
                        else
                        {
                            AppSettings.BrakingInertiaFactorDirt -= 0.025;
                            _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorDirt));
                        }
                    }
                    else if (_statusDisplay == DisplayStatus.NotesMode)
                    {
                        _doChangeGrammar = true;
                        AppSettings.NotesMode--;
                        // Same clamping as plus: at or below zero becomes DESC, past CST becomes
                        // CST.
                        if (AppSettings.NotesMode <= 0) AppSettings.NotesMode = NotesMode.DESC;
                        if (AppSettings.NotesMode >= NotesMode.CST+1) AppSettings.NotesMode = NotesMode.CST;
                        _labelDisplay.SetText(String.Format("Mode : {0}", AppSettings.NotesMode));
                    }
                    else if (_statusDisplay == DisplayStatus.TrackType)
                    {
                        AppSettings.TrackType--;
                        // At or below zero wraps to Dirt.
                        if (AppSettings.TrackType <= 0)
                            AppSettings.TrackType = TrackType.Dirt;
                        _labelDisplay.SetText(String.Format("Track: {0}", AppSettings.TrackType));
                    }
                    else if (_statusDisplay == DisplayStatus.Language)
                    {
                        // Language moves to the previous installed language and wraps to the last;
                        // if the current one is not listed, IndexOf gives -1 and the step lands on
                        // the last entry. Grammar is left to the next start through
                        // _doChangeGrammar.
                        _doChangeGrammar = true;
                        _doChangeVoice = true;
                        _voice.SendMessage("close");
                        var index = Program._languagesInstalledList.IndexOf(AppSettings.Language);
                        if (index > 0)
                        {
                            index--;
                            AppSettings.Language = Program._languagesInstalledList[index];
                        }
                        else
                        {
                            AppSettings.Language = Program._languagesInstalledList[Program._languagesInstalledList.Count - 1];
                        }
                        _labelDisplay.SetText(String.Format("Lang : {0}", AppSettings.Language));
                    }
                    else if (_statusDisplay == DisplayStatus.Laps)
                    {
                        Lap.FinalLap--;
                        // The final lap count never goes below 1.
                        if (Lap.FinalLap < 1) Lap.FinalLap = 1;
                        Lap.PreviousLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                        _labelDisplay.SetText(Lap.PreviousLabel);
                    }
                    else if (_statusDisplay == DisplayStatus.Clock)
                    {
                        AppSettings.ClockPosition--;
                        // Below zero wraps to Bottom.
                        if (AppSettings.ClockPosition < 0)
                            AppSettings.ClockPosition = ClockPosition.Bottom;
                        _labelDisplay.SetText(String.Format("Clock: {0}", AppSettings.ClockPosition));
                    }
                }

                // buttons next or previous
                else if (e.AcEvent.button == "buttonNext" || e.AcEvent.button == "buttonPrevious")
                {
                    // Next and Previous step through DisplayStatus in enum order; Next wraps from
                    // End to None, Previous wraps from below zero to RepeatButton.
                    if (e.AcEvent.button == "buttonNext")
                    {
                        _statusDisplay++;
                        if (_statusDisplay == DisplayStatus.End)
                            _statusDisplay = DisplayStatus.None;
                    }
                    if (e.AcEvent.button == "buttonPrevious")
                    {
                        _statusDisplay--;
                        if (_statusDisplay < 0)
                            _statusDisplay = DisplayStatus.RepeatButton;
                    }

                    // The label is then refreshed with the value of the newly selected setting.
                    switch (_statusDisplay)
                    {
                        case DisplayStatus.None:
                            _labelDisplay.SetText("");
                            break;
                        case DisplayStatus.Countdown:
                            _labelDisplay.SetText(String.Format("Count : {0}", AppSettings.Countdown.ToString()));
                            break;
                        case DisplayStatus.AudioVolume:
                            _labelDisplay.SetText(String.Format("Vol : {0}", AppSettings.AudioVolume.ToString()));
                            break;
                        case DisplayStatus.TrackType:
                            _labelDisplay.SetText(String.Format("Track: {0}", AppSettings.TrackType));
                            break;
                        case DisplayStatus.Language:
                            _labelDisplay.SetText(String.Format("Lang : {0}", AppSettings.Language));
                            break;
                        case DisplayStatus.Optimization:
                            _labelDisplay.SetText(String.Format("Optm : {0}", AppSettings.Optimization));
                            break;
                        case DisplayStatus.Quiet:
                            _labelDisplay.SetText(String.Format("Quiet : {0}", AppSettings.Quiet));
                            break;
                        case DisplayStatus.BestTime:
                            // The store is opened the first time this display is shown.
                            if (_onFirstBestTime)
                            {
                                _onFirstBestTime = false;
                                BestTime.Open(Directory.GetDocuments(), "BestTimes.db");
                            }
                            // A Track of none means no record for this track and car.
                            _bestTime = BestTime.SelectBestTime(_trackConfiguration != "" ? _track + " " + _trackConfiguration : _track, _carModel);
                            if (_bestTime.Track != "none")
                            {
                                // Minutes, seconds and tenths are shown and hours are not, so Mn
                                // 3, Ss 25, Ms 678 reads Best : 03:25.6.
                                _labelDisplay.SetText(string.Format("Best : {0,2:00}:{1,2:00}.{2,1:0}", _bestTime.Mn, _bestTime.Ss, _bestTime.Ms / 100));
                            }
                            else
                            {
                                _labelDisplay.SetText(string.Format("Best : ##:##.#"));
                            }
                            break;
                        case DisplayStatus.CAS1:
                            _labelDisplay.SetText(String.Format("CAS1 : {0}", AppSettings.CallAnticipationSpan1));
                            break;
                        case DisplayStatus.CAS2:
                            _labelDisplay.SetText(String.Format("CAS2 : {0}", AppSettings.CallAnticipationSpan2));
                            break;
                        case DisplayStatus.UiSize:
                            _labelDisplay.SetText(String.Format("Size: {0}", AppSettings.UiSize));
                            break;
                        case DisplayStatus.Sensibility:
                            _labelDisplay.SetText(String.Format("Sensibility: {0}", AppSettings.Sensibility));
                            break;
                        case DisplayStatus.RepeatButton:
                            _labelDisplay.SetText(String.Format("RptButton : {0}", AppSettings.RepeatButton));
                            break;
                        case DisplayStatus.Laps:
                            Lap.PreviousLabel = String.Format("Laps : {0}/{1}", Lap.CurrentLap, Lap.FinalLap);
                            _labelDisplay.SetText(Lap.PreviousLabel);
                            break;
                        case DisplayStatus.BrakeFactor:
                            if (AppSettings.TrackType == TrackType.Tarmac)
                            {
                                _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorTarmac));
                            }
                            else
                            {
                                _labelDisplay.SetText(String.Format("Brake : {0,2:0.000}", AppSettings.BrakingInertiaFactorDirt));
                            }
                            break;
                        case DisplayStatus.NotesMode:
                            _labelDisplay.SetText(String.Format("Mode : {0}", AppSettings.NotesMode));
                            break;
                        case DisplayStatus.Clock:
                            _labelDisplay.SetText(String.Format("Clock: {0}", AppSettings.ClockPosition));
                            break;
                    }
                }
            }
            }
            finally
            {
                Monitor.Exit(Lock);
            }
        }

        /// <summary>
        /// Handle state changed events for static info
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private static void ac_StaticInfoUpdated(object sender, StaticInfoEventArgs e)
        {
            Monitor.Enter(Lock);
            // Car model and driver name feed best-time records and uploads.
            _carModel = e.StaticInfo.CarModel;
            _driver = e.StaticInfo.PlayerName;
            Monitor.Exit(Lock);
        }

        /// <summary>
        /// Handle state changed events for physics info
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private static void ac_PhysicsInfoUpdated(object sender, PhysicsEventArgs e)
        {
            Monitor.Enter(Lock);
            // Speed, heading and brake are refreshed on each physics tick; in replay the speed is
            // then replaced by the last speed pinged by the game-side app.
            _speedKmh = e.Physics.SpeedKmh;
            // Heading arrives in radians and is stored as rounded whole degrees, so 1.5708 gives
            // 90.
            _heading = Convert.ToInt32(e.Physics.Heading * 180 / Math.PI);
            _brake = e.Physics.Brake;
            // export case ac replay
            if (_isAcReplay) _speedKmh = _speed;
            Monitor.Exit(Lock);
        }

        
        /// <summary>
        /// Handle state changed events for graphics info
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">Arguments</param>
        private static void ac_GraphicsInfoUpdated(object sender, GraphicsEventArgs e)
        {
            Monitor.Enter(Lock);
            // Values are written into the single shared CurrentPoint instead of a new object, so
            // every holder of that reference sees each update.
            float[] point = e.Graphics.CarCoordinates;
            _acStatus = e.Graphics.Status;
            CurrentPoint.X = Convert.ToDouble(point[0]);
            CurrentPoint.Y = Convert.ToDouble(point[1]);
            CurrentPoint.Z = Convert.ToDouble(point[2]);
            // case ac replay
            if (_acStatus == AcStatus.AcReplay && !_isAcReplay) // case ac replay on
            {
                // Entering replay sends ReplayOn and clears _isLoadedPy, so shared-memory
                // coordinates stay in use until the next OnPosition event.
                _isAcReplay = true;
                _isLoadedPy = false;
                var acData = new AcData { method = (int)AcMethod.ReplayOn, control = Name };
                AcConnect.Send(acData);
            }
            else if (_acStatus != AcStatus.AcReplay && _isAcReplay) // cas ac replay off
            {
                // Leaving replay sends ReplayOff; _isLoadedPy stays set but is ignored while
                // _isAcReplay is false.
                _isAcReplay = false;
                var acData = new AcData { method = (int)AcMethod.ReplayOff, control = Name };
                AcConnect.Send(acData);
            }

            // In replay, once a ping has arrived, its coordinates override the ones just copied
            // from shared memory.
            if (_isAcReplay && _isLoadedPy)
            {
                CurrentPoint.X = _posX;
                CurrentPoint.Y = _posY;
                CurrentPoint.Z = _posZ;
            }
            Monitor.Exit(Lock);
        }

        /// <summary>
        /// Upload a best time to the web site
        /// </summary>
        /// <param name="msgBody">query string</param>
        private static void InputPage(string msgBody)
        {
            // Sends the best-time query as a GET to the server chosen by CheckIpa and ignores the
            // reply; a network error goes back to the click handler, whose finally releases Lock.
            var wc = new System.Net.WebClient();
            wc.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
            wc.Encoding = System.Text.Encoding.UTF8;
            // msgBody is already URL-encoded field by field by the caller and is appended as the
            // query string.
            var url = String.Format("http://{0}/codriver/inputpage.php?{1}", _serverIpa, msgBody);
            wc.DownloadString(url);
            wc.Dispose();
        }

        /// <summary>
        /// ip address obtention of the reachable server
        /// </summary>
        /// <param name="ipaWeb"> ip address for website</param>
        /// <param name="ipaLocal">ip address for localhost</param>
        /// <returns> ip address</returns>
        public static string CheckIpa(string ipaWeb, string ipaLocal)
        {
            // Probes the web address first and falls back to the local one, returning whichever
            // index page downloads without error first, or an empty string when both fail; each
            // probe blocks until its request ends.
            var wc = new System.Net.WebClient();
            wc.Headers["User-Agent"] = "Mozilla/4.0 (Compatible; Windows NT 5.1; MSIE 6.0) (compatible; MSIE 6.0; Windows NT 5.1; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
            wc.Encoding = System.Text.Encoding.UTF8;
            var url = String.Format("http://{0}/codriver/index.php", ipaWeb);
            try
            {
                wc.DownloadString(url);
                wc.Dispose();
                return ipaWeb;
            }
            catch (Exception)
            {
                url = String.Format("http://{0}/codriver/index.php", ipaLocal);
                try
                {
                    wc.DownloadString(url);
                    wc.Dispose();
                    return ipaLocal;
                }
                catch (Exception)
                {
                    wc.Dispose();
                    return "";
                }
            }
        }

        /// <summary>
        /// Repeat button
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">DoWorkEventArgs</param>
        private static void buttonWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // controller obtention instance
            var directInput = new DirectInput();
            // Each enumerated driving device overwrites the guid, so the device kept is the last
            // one enumerated, and the guid stays empty when there is none.
            var joystickGuid = Guid.Empty;
            // check first driving controller
            if (joystickGuid == Guid.Empty)
            {
                foreach (var deviceInstance in directInput.GetDevices(DeviceType.Driving,
                    DeviceEnumerationFlags.AllDevices))
                    joystickGuid = deviceInstance.InstanceGuid;
            }
            // stop if not found any controllers
            if (joystickGuid == Guid.Empty) return;
            // instanciate first controller
            var joystick = new Joystick(directInput, joystickGuid);
            // query controller availabilities
            joystick.Properties.BufferSize = 128;
            // The 128-entry buffer lets GetBufferedData return the changes since the last poll;
            // with no driving device the worker has already returned and the repeat button does
            // nothing for this race.
            joystick.Acquire();

            // poll events from joystick
            while (true)
            {
                // Polls every 50 ms and checks cancellation first, releasing the device and
                // DirectInput before leaving.
                Thread.Sleep(50);
                if (RepeatButtonWorker.CancellationPending)
                {
                    joystick.Unacquire();
                    joystick.Dispose();
                    directInput.Dispose();
                    return;
                }
                // The button is read from settings on each pass, so a change takes effect during a
                // race; when it is Buttons100, no polling happens.
                var repeatButton = AppSettings.GetRepeat();
                if (repeatButton != JoystickOffset.Buttons100)
                {
                    joystick.Poll();
                    var datas = joystick.GetBufferedData();
                        // A buffered entry for that button with value 128 marks it as down; each
                        // such entry reports progress, which raises buttonWorker_ProgressChanged.
                        foreach (var state in datas)
                            if (state.Offset == repeatButton && state.Value == 128) 
                                RepeatButtonWorker.ReportProgress(100);
                }
            }
        }

        /// <summary>
        /// Repeat the notes still ahead
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">ProgressChangedEventArgs</param>
        private static void buttonWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Rebuilds NotesQueue under Lock: notes still ahead of the car are spoken again and
            // kept, and notes already passed are dropped. At 1500, notes at 1450 and 1600 leave
            // only 1600, which is sent to the voice again.
            var notesToProcessed = new Queue<NotesCalled>();
            Monitor.Enter(Program.Lock);
            while (RaceProcess.NotesQueue.Count > 0)
            {
                var noteCalled = RaceProcess.NotesQueue.Dequeue();
                if (noteCalled.ElapsedDistance > RaceProcess.ElapsedDistance)
                {
                    notesToProcessed.Enqueue(noteCalled);
                    _voice.SendMessage(noteCalled.Notes);
                }
            }
            // The queue is replaced rather than refilled, and the kept notes keep their order.
            RaceProcess.NotesQueue = notesToProcessed;
            Monitor.Exit(Program.Lock);
        }
    }
}
