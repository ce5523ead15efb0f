/*
 * Drives the Neko form from outside by reflection. Private fields and methods are reached by name,
 * and timers advance only when a test calls their OnTick, so no test waits on real intervals.
 * Dispose closes the form and writes the config file back as it was, because starting the form and
 * SetTheme both change that file. Message boxes are caught by a polling timer, and the settings
 * program is found through /proc and then killed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ApplicationConfiguration;
using NekoWM;
using Xunit;

public class NekoTests : IDisposable {
    static readonly string folder = Path.GetDirectoryName(typeof(Neko).Assembly.Location);
    static readonly string configFile = Path.Combine(folder, "NekoWM.exe.config");
    static readonly string settingsExe = Path.Combine(folder, "NekoWMSettings.exe");
    /// <summary>
    /// This is read before each test runs, so a theme or process id written by one test cannot leak
    /// into the next.
    /// </summary>
    readonly string savedConfig = File.ReadAllText(configFile);
    readonly List<string> messages = new List<string>();
    readonly System.Windows.Forms.Timer messageCloser = new System.Windows.Forms.Timer { Interval = 200 };
    Neko neko;

    public void Dispose() {
        messageCloser.Dispose();
        if (neko != null) neko.Dispose();
        File.WriteAllText(configFile, savedConfig);
    }

    static object Field(object o, string name) {
        return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static object Call(object o, string name, params object[] args) {
        return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
    }

    /// <summary>
    /// Invoking the protected OnTick raises the timer's Tick handlers at once on this thread, so
    /// the test decides exactly when each tick happens.
    /// </summary>
    void Tick(string timer) {
        Call(Field(neko, timer), "OnTick", EventArgs.Empty);
    }

    bool Enabled(string timer) {
        return ((System.Windows.Forms.Timer)Field(neko, timer)).Enabled;
    }

    Dictionary<string, Bitmap[]> Sequences() {
        return (Dictionary<string, Bitmap[]>)Field(neko, "sequences");
    }

    void Start() {
        neko = new Neko();
        neko.Show();
    }

    /// <summary>
    /// Centres the cursor horizontally under the cat, distance pixels below its bottom edge; a
    /// distance of 0 puts it right at that edge.
    /// </summary>
    void MoveCursorBelowCat(int distance) {
        Cursor.Position = new Point(neko.Left + neko.Width / 2, neko.Bottom + distance);
    }

    static void SetTheme(string theme) {
        Configuration config = new Configuration(configFile);
        config.AppSettings["Theme"] = theme;
        config.Update();
    }

    // Mono's message box is a form: note its text and close it, as a user would.
    void CloseMessageBoxes() {
        // Every open form other than Neko is taken as a message box; ToList copies the list first,
        // because closing a form changes Application.OpenForms.
        messageCloser.Tick += (s, e) => {
            foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => !(f is Neko)).ToList()) {
                box.Close();
                messages.Add((string)Field(box, "msgbox_text"));
            }
        };
        messageCloser.Start();
    }

    static bool NamesSettings(Process p) {
        try {
            // This works only on Linux: cmdline holds the process's arguments, so a process
            // started with the settings path matches, and an IOException counts as no match.
            return File.ReadAllText("/proc/" + p.Id + "/cmdline").Contains(settingsExe);
        } catch (IOException) {
            return false;
        }
    }

    static void EndSettingsProgram() {
        Process[] started = new Process[0];
        // Polls for up to 100 rounds of 100 ms, about ten seconds, then kills every match and
        // fails if none appeared.
        for (int i = 0; i < 100 && started.Length == 0; i++) {
            Thread.Sleep(100);
            started = Process.GetProcesses().Where(NamesSettings).ToArray();
        }
        foreach (Process p in started) p.Kill();
        Assert.NotEmpty(started);
    }

    // Application.Exit leaves a quit message behind that would end a later message box at once:
    // the tests that quit or show message boxes run on threads of their own, as a new NekoWM would.
    static void OnOwnThread(Action test) {
        // An exception on the worker thread would not reach xUnit, so it is kept here and
        // rethrown, wrapped, on the test's thread after Join.
        Exception failure = null;
        Thread thread = new Thread(() => {
            try {
                test();
            } catch (Exception e) {
                failure = e;
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        if (failure != null) throw new TargetInvocationException(failure);
    }

    [Fact]
    public void LoadRecordsTheProcessAndSizesTheCatFromTheConfig() {
        Start();
        Dictionary<string, string> onDisk = new Configuration(configFile).AppSettings;
        // The WindowHandle setting holds the process id, not a window handle.
        Assert.Equal(Process.GetCurrentProcess().Id.ToString(), onDisk["WindowHandle"]);
        Assert.Equal(new Size(int.Parse(onDisk["Width"]), int.Parse(onDisk["Height"])), neko.Size);
        Assert.Equal(17, Sequences().Count);
    }

    [Fact]
    public void TheCatRunsTowardsTheCursorAndStopsWhenItIsReached() {
        Start();
        int top = neko.Top;
        MoveCursorBelowCat(200);
        Tick("cursortimer");
        Tick("animationtimer"); // the first step is under a pixel
        Tick("animationtimer");
        Assert.Same(Sequences()["Srun"], Field(neko, "ico"));
        Assert.True(neko.Top > top);

        MoveCursorBelowCat(0);
        Tick("cursortimer");
        Tick("animationtimer");
        // Once the cursor sits at the bottom edge, the run ends: the idle frame shows, the
        // animation stops and idle counting starts.
        Assert.Same(Field(neko, "ico_idle"), Field(neko, "thisIcon"));
        Assert.False(Enabled("animationtimer"));
        Assert.True(Enabled("idletimer"));
    }

    [Fact]
    public void AfterIdlingTheCatTakesUpABehaviourOtherThanRunning() {
        Start();
        MoveCursorBelowCat(0);
        Tick("cursortimer");
        Tick("animationtimer");
        int maxIdle = (int)typeof(Neko).GetField("MAX_IDLE_SECONDS", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        // This ticks maxIdle - 1 times, one short of the limit; with a limit of 5, that is four
        // ticks, and the next tick starts an animation.
        for (int i = 1; i < maxIdle; i++) Tick("idletimer");
        Assert.False(Enabled("animationtimer"));

        Tick("idletimer");
        Assert.True(Enabled("animationtimer"));
        Tick("animationtimer");
        Bitmap[] ico = (Bitmap[])Field(neko, "ico");
        // The chosen frames are matched by reference among the sequences, and any sequence name
        // ending in run fails the test.
        Assert.False(Sequences().Single(s => s.Value == ico).Key.EndsWith("run"));
    }

    [Fact]
    public void DoubleClickClosesNeko() {
        OnOwnThread(() => {
            Start();
            Call(neko, "OnDoubleClick", EventArgs.Empty);
            Assert.True(neko.IsDisposed);
        });
    }

    [Fact]
    public void EachCompassPointGivesItsDirection() {
        neko = new Neko();
        // Each entry is an expected direction with x and y offsets from the origin; y grows
        // downwards, so positive y is south, and (100, -1) checks that a point barely above due
        // east still counts as E.
        var points = new[] {
            Tuple.Create("E", 100, 0), Tuple.Create("SE", 100, 100), Tuple.Create("S", 0, 100), Tuple.Create("SW", -100, 100),
            Tuple.Create("W", -100, 0), Tuple.Create("NW", -100, -100), Tuple.Create("N", 0, -100), Tuple.Create("NE", 100, -100),
            Tuple.Create("E", 100, -1)
        };
        foreach (var p in points) {
            double angle = (double)Call(neko, "Angle", 0.0, 0.0, (double)p.Item2, (double)p.Item3);
            Assert.Equal(p.Item1, Call(neko, "GetDirection", angle));
        }
    }

    [Fact]
    public void ClickOpensTheSettingsProgram() {
        neko = new Neko();
        Call(neko, "OnClick", EventArgs.Empty);
        EndSettingsProgram();
    }

    [Fact]
    public void AMissingThemeFallsBackToTheDefaultTheme() {
        SetTheme("NoSuchTheme");
        OnOwnThread(() => {
            CloseMessageBoxes();
            Start();
        });
        // Exactly one message box must appear, naming the missing theme, and the config must then
        // hold Default.
        Assert.Equal(new[] { "There's a problem loading the theme NoSuchTheme. Neko will use the Default theme" }, messages);
        Assert.Equal("Default", new Configuration(configFile).AppSettings["Theme"]);
        Assert.Equal(17, Sequences().Count);
    }

    [Fact]
    public void WithoutTheDefaultThemeNekoOpensTheSettingsProgram() {
        SetTheme("NoSuchTheme");
        // Renaming nekoimages makes the default theme fail too; the finally block restores the
        // folder before any assertion runs.
        string themes = Path.Combine(folder, "nekoimages");
        Directory.Move(themes, themes + ".hidden");
        try {
            OnOwnThread(() => {
                CloseMessageBoxes();
                Start();
            });
        } finally {
            Directory.Move(themes + ".hidden", themes);
        }
        // The first box is the fallback notice and the second reports the failed default theme;
        // the settings program must also have started.
        Assert.Equal(2, messages.Count);
        Assert.Equal("There's a problem loading the Default theme.", messages[1]);
        EndSettingsProgram();
    }
}
