// Stand-in for the Bakin engine's native core (SharpKmy, SharpKmyBase, SharpKmyGfx, SharpKmyIO, SharpKmyVr):
// a plain WinForms window and frame loop, no 3D, no sound, no headset. Each call is traced to standard output.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace SharpKmy
{
    internal static class Calls
    {
        // One line a call: Type.member(arg, arg)
        internal static void Trace(string member, params object[] args)
        {
            Console.WriteLine(member + "(" + string.Join(", ", args) + ")");
        }
    }

    public static class Entry
    {
        static string title = "";
        static bool vsync = true;
        static int windowIcon;
        internal static Form window;
        internal static bool closeRequested;
        internal static bool exitRequested;

        public static void platformInitialize() { Calls.Trace("Entry.platformInitialize"); }
        public static void setHookMenuEvent() { Calls.Trace("Entry.setHookMenuEvent"); }
        public static void setWindowAspect(float aspect) { Calls.Trace("Entry.setWindowAspect", aspect); }
        public static void removeSettingsMenu() { Calls.Trace("Entry.removeSettingsMenu"); }
        public static void removeDebugMenu() { Calls.Trace("Entry.removeDebugMenu"); }
        public static void setPostProcess(int type, bool enabled) { Calls.Trace("Entry.setPostProcess", type, enabled); }
        public static void setShadowQuality(int quality) { Calls.Trace("Entry.setShadowQuality", quality); }
        public static void setTextureQuality(int quality) { Calls.Trace("Entry.setTextureQuality", quality); }
        public static void setEnableVirtualPad(bool enabled) { Calls.Trace("Entry.setEnableVirtualPad", enabled); }
        public static void setUseVirtualPad(bool use) { Calls.Trace("Entry.setUseVirtualPad", use); }
        public static void setAudioSamplingRate(int rate) { Calls.Trace("Entry.setAudioSamplingRate", rate); }
        public static void sharedResourceLeakCheck() { Calls.Trace("Entry.sharedResourceLeakCheck"); }

        public static void setWindowTitle(string text)
        {
            Calls.Trace("Entry.setWindowTitle", text);
            title = text;
        }

        public static IntPtr createGameWindow(int launcherWidth, int launcherHeight, int width, int height, bool english)
        {
            Calls.Trace("Entry.createGameWindow", launcherWidth, launcherHeight, width, height, english);
            window = new Form { Text = title };
            window.ClientSize = launcherWidth > 0 ? new Size(launcherWidth, launcherHeight) : new Size(width, height);
            window.Show();
            return window.Handle;
        }

        public static char[] getOpenGLVersion()
        {
            string version = Environment.GetEnvironmentVariable("KMY_OPENGL_VERSION") ?? "4.6";
            Calls.Trace("Entry.getOpenGLVersion", version);
            return version.ToCharArray();
        }

        public static void fullScreenMode(bool fullscreen)
        {
            Calls.Trace("Entry.fullScreenMode", fullscreen);
            if (fullscreen)
            {
                window.FormBorderStyle = FormBorderStyle.None;
                window.Bounds = Screen.PrimaryScreen.Bounds;
            }
        }

        // Closing the window asks the running GameMain to end.
        public static void setHookCloseEvent()
        {
            Calls.Trace("Entry.setHookCloseEvent");
            window.FormClosing += (sender, e) =>
            {
                e.Cancel = true;
                closeRequested = true;
            };
        }

        public static void setWindowIcon(int icon)
        {
            Calls.Trace("Entry.setWindowIcon", icon);
            windowIcon = icon;
        }

        public static bool initialize(string contentsPath, string launchPath)
        {
            Calls.Trace("Entry.initialize", contentsPath, launchPath);
            return true;
        }

        public static void enableVSync(bool enabled)
        {
            Calls.Trace("Entry.enableVSync", enabled);
            vsync = enabled;
        }

        public static uint popLastError()
        {
            Calls.Trace("Entry.popLastError");
            return 0;
        }

        public static void run(bool flag)
        {
            Calls.Trace("Entry.run", flag);
            // The native loop has no synchronization context: an await in a task goes on off the loop.
            SynchronizationContext.SetSynchronizationContext(null);
            var clock = Stopwatch.StartNew();
            double last = 0;
            while (!exitRequested)
            {
                Application.DoEvents();
                double now = clock.Elapsed.TotalSeconds;
                float delta = (float)(now - last);
                last = now;
                foreach (var task in SharpKmyBase.Task.tasks.ToArray())
                {
                    task.update(delta);
                }
                if (Mellero.Engine.Graphics.drawn.Count > 0)
                {
                    using (var graphics = window.CreateGraphics())
                    {
                        graphics.Clear(Color.Black);
                        foreach (var text in Mellero.Engine.Graphics.drawn)
                        {
                            using (var brush = new SolidBrush(Color.FromArgb(text.color.A, text.color.R, text.color.G, text.color.B)))
                            {
                                graphics.DrawString(text.text, Mellero.Engine.Graphics.font, brush, text.pos.X, text.pos.Y);
                            }
                        }
                    }
                    Mellero.Engine.Graphics.drawn.Clear();
                }
                int wait = (int)((last + 1.0 / 60 - clock.Elapsed.TotalSeconds) * 1000);
                if (vsync && wait > 0)
                {
                    Thread.Sleep(wait);
                }
            }
        }

        public static void finalize()
        {
            Calls.Trace("Entry.finalize");
            window.Dispose();
        }
    }
}

namespace SharpKmyBase
{
    public abstract class Task
    {
        internal static readonly List<Task> tasks = new List<Task>();

        public static void addTask(Task task)
        {
            SharpKmy.Calls.Trace("Task.addTask", task.GetType().Name);
            tasks.Add(task);
        }

        public abstract void update(float delta);

        public void Release()
        {
            SharpKmy.Calls.Trace(GetType().Name + ".Release");
            tasks.Remove(this);
        }
    }
}

namespace SharpKmyGfx
{
    public static class KmyUtil
    {
        public static void CheckGpuAndFallbackDriver() { SharpKmy.Calls.Trace("KmyUtil.CheckGpuAndFallbackDriver"); }
    }
}

namespace SharpKmyIO
{
    public static class FSEx
    {
        public static void initializeResourceFileInfo(string path) { SharpKmy.Calls.Trace("FSEx.initializeResourceFileInfo", path); }
    }
}

namespace SharpKmyVr
{
    public static class Func
    {
        static bool ready;

        public static void Init()
        {
            SharpKmy.Calls.Trace("Func.Init");
            ready = true;
        }

        public static bool IsReady()
        {
            SharpKmy.Calls.Trace("Func.IsReady");
            return ready;
        }

        public static void Exit()
        {
            SharpKmy.Calls.Trace("Func.Exit");
            ready = false;
        }
    }
}
