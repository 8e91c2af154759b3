using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

namespace Mellero.Player.Tests;

// Starts the built bakinplayer.exe under Mono in a folder, as its users start it, and collects its trace.
// Windows and boxes are found with xdotool on the X display that the tests run under.
sealed class Player
{
    static readonly string Root = FindRoot(AppContext.BaseDirectory);
    readonly Process process;
    readonly StringBuilder output = new();

    public Player(string folder, string arguments = "", params (string name, string value)[] environment)
    {
        var start = new ProcessStartInfo("mono", Path.Combine(Root, "src/bin/Debug/net48/bakinplayer.exe") + " " + arguments)
        {
            WorkingDirectory = folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Lets Mono map Windows-style paths, with backslashes and any letter case, onto the file
        // system.
        start.Environment["MONO_IOMAP"] = "all";
        // The registry that Mono reads. One test points it at an empty folder to take away the
        // .NET record.
        start.Environment["MONO_REGISTRY_PATH"] = Path.Combine(Root, "stubs/registry");
        // Keeps the config file that the player writes inside the game folder, where a test reads
        // it back.
        start.Environment["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
        start.Environment["LANG"] = "C.UTF-8";
        // These come last, so they override the values set above.
        foreach (var (name, value) in environment)
        {
            start.Environment[name] = value;
        }
        process = Process.Start(start)!;
        // The two handlers run on other threads, possibly at the same time. The lock keeps their
        // lines whole.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    string Trace
    {
        get { lock (output) return output.ToString(); }
    }

    // A game folder: a project file and the game's settings, these lines after the plain ones.
    public static string Game(params string[] settings)
    {
        var folder = Directory.CreateTempSubdirectory("game").FullName;
        File.WriteAllText(Path.Combine(folder, "game.rbpj"), "");
        File.WriteAllLines(Path.Combine(folder, "GameSettings.txt"), new[] { "name=Test Game", "screenWidth=640", "screenHeight=360" }.Concat(settings));
        return folder;
    }

    // Waits for the player to end with exit code 0, and gives its whole trace.
    public string End()
    {
        // Gives up after 30 seconds and shows the trace so far as the message.
        Assert.True(process.WaitForExit(30000), Trace);
        // Without a timeout, this also waits until the redirected output has been read to its end,
        // so the trace is complete.
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
        return Trace;
    }

    // Each line is found in the trace after the one before it.
    public static void InOrder(string trace, params string[] lines)
    {
        int at = 0;
        foreach (var line in lines)
        {
            // Ordinal search from just past the last match. A line expected twice must appear
            // twice.
            int found = trace.IndexOf(line, at, StringComparison.Ordinal);
            Assert.True(found >= 0, $"'{line}' missing after position {at} in:\n{trace}");
            at = found + line.Length;
        }
    }

    // The X window titled so, once it is open.
    public static string Window(string title)
    {
        // The timeout bounds the wait of --sync. The anchors make the title match whole, not as a
        // substring.
        var search = Process.Start(new ProcessStartInfo("timeout") { ArgumentList = { "20", "xdotool", "search", "--sync", "--name", "^" + title + "$" }, RedirectStandardOutput = true })!;
        string? id = search.StandardOutput.ReadLine();
        // No window in time means xdotool printed nothing, and ReadLine gives null.
        Assert.NotNull(id);
        return id;
    }

    // Answers a box with a key.
    public static void Key(string title, string key)
    {
        Process.Start("xdotool", ["key", "--window", Window(title), key]).WaitForExit();
    }

    // Closes a window as a window manager does: the client message WM_DELETE_WINDOW.
    public static void Close(string title)
    {
        // xdotool prints the window id in decimal.
        var window = (IntPtr)long.Parse(Window(title));
        var display = XOpenDisplay(null);
        var message = new ClientMessage
        {
            type = 33,
            window = window,
            messageType = XInternAtom(display, "WM_PROTOCOLS", false),
            format = 32,
            protocol = XInternAtom(display, "WM_DELETE_WINDOW", false),
        };
        // With no event mask, X delivers the event to the client that created the window, which is
        // the player.
        XSendEvent(display, window, false, IntPtr.Zero, ref message);
        XCloseDisplay(display);
    }

    static string FindRoot(string folder)
    {
        return File.Exists(Path.Combine(folder, "bakinplayer.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder)!);
    }

    /// <summary>
    /// XSendEvent copies a whole XEvent: 24 longs, or 192 bytes on 64-bit. The struct must be at
    /// least that size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 192)]
    struct ClientMessage
    {
        public int type;
        public IntPtr serial;
        public int sendEvent;
        public IntPtr display;
        public IntPtr window;
        public IntPtr messageType;
        public int format;
        public IntPtr protocol;
    }

    [DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string? name);
    [DllImport("libX11.so.6")] static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
    [DllImport("libX11.so.6")] static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage message);
    [DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);
}
