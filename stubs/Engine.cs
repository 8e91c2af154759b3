// Stand-in for the Bakin engine's game layer (Mellero.Engine, .Properties): scenes, logger, text drawing.
// It runs no game: GameMain only walks its scenes. Each call is traced to standard output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using SharpKmy;
using SharpKmyBase;

namespace Mellero.Engine
{
    public class GameMain : Task
    {
        public enum Scenes { LOGO, TITLE, MAP, END }

        public class HwndGetter
        {
            public IntPtr Handle;
        }

        public HwndGetter hwndGetter = new HwndGetter();
        public List<string> commands = new List<string>();
        Scenes scene;

        public GameMain(bool skipLogo)
        {
            Calls.Trace("GameMain.GameMain", skipLogo);
            scene = skipLogo ? Scenes.TITLE : Scenes.LOGO;
        }

        public Scenes getScenes()
        {
            return scene;
        }

        public void Exit()
        {
            Calls.Trace("GameMain.Exit", scene);
            Entry.exitRequested = true;
        }

        public override void update(float delta)
        {
            switch (scene)
            {
                case Scenes.LOGO:
                    scene = Scenes.TITLE;
                    break;
                case Scenes.TITLE:
                    if (commands.Contains("/SkipTitle"))
                    {
                        scene = Scenes.MAP;
                    }
                    break;
                case Scenes.END:
                    Exit();
                    break;
            }
            if (Entry.closeRequested)
            {
                scene = Scenes.END;
            }
        }
    }

    public static class MapScene
    {
        public static bool IsMapLoading()
        {
            return false;
        }
    }

    public static class Graphics
    {
        static bool disableGfxFileErrorMsgBox;
        internal static readonly System.Drawing.Font font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 14);
        internal static readonly List<(string text, Vector2 pos, Color color)> drawn = new List<(string, Vector2, Color)>();

        public static bool sDisableGfxFileErrorMsgBox
        {
            get { return disableGfxFileErrorMsgBox; }
            set { Calls.Trace("Graphics.sDisableGfxFileErrorMsgBox", value); disableGfxFileErrorMsgBox = value; }
        }

        public static int ScreenHeight
        {
            get { return Entry.window.ClientSize.Height; }
        }

        public static void setMaximumResolution() { Calls.Trace("Graphics.setMaximumResolution"); }
        public static void ClearResourceServer() { Calls.Trace("Graphics.ClearResourceServer"); }
        public static void AddResourceDir(string dir) { Calls.Trace("Graphics.AddResourceDir", dir); }

        public static Vector2 MeasureString(int fontId, string text)
        {
            var size = TextRenderer.MeasureText(text, font);
            return new Vector2(size.Width, size.Height);
        }

        // Painted by Entry.run at the end of the frame.
        public static void DrawString(int fontId, string text, Vector2 pos, Color color, int depth)
        {
            drawn.Add((text, pos, color));
        }
    }

    public static class Logger
    {
        static string path;
        static StreamWriter log;

        // The log file goes in dir, or in the current folder when dir is null.
        public static void Initialize(bool flag, string dir)
        {
            Calls.Trace("Logger.Initialize", flag, dir);
            path = Path.Combine(dir ?? Directory.GetCurrentDirectory(), "log.txt");
            log = new StreamWriter(path) { AutoFlush = true };
        }

        public static void Put(string text)
        {
            Console.WriteLine(text);
            if (log != null)
            {
                log.WriteLine(text);
            }
        }

        public static void openLog()
        {
            Calls.Trace("Logger.openLog");
            Console.WriteLine(path);
        }

        public static void finalize()
        {
            Calls.Trace("Logger.finalize");
            log.Close();
            log = null;
        }
    }

    public static class GameView
    {
        public static void useAsyncCommandExec() { Calls.Trace("GameView.useAsyncCommandExec"); }
        public static void bootProgressMessage(string text) { Calls.Trace("GameView.bootProgressMessage", text); }
    }

    public static class GameDataManager
    {
        static string path;

        public static string dataPath
        {
            get { return path; }
            set { Calls.Trace("GameDataManager.dataPath", value); path = value; }
        }
    }

    public static class BattleSequenceManagerBase
    {
        static int scriptVersion;

        public static int version
        {
            get { return scriptVersion; }
            set { Calls.Trace("BattleSequenceManagerBase.version", value); scriptVersion = value; }
        }
    }

    public static class BattleCharacterPosition
    {
        public static void Reset() { Calls.Trace("BattleCharacterPosition.Reset"); }
        public static void SetFriend(string layouts) { Calls.Trace("BattleCharacterPosition.SetFriend", layouts); }
        public static void SetEnemy(string layouts) { Calls.Trace("BattleCharacterPosition.SetEnemy", layouts); }
    }
}

namespace Mellero.Engine.Properties
{
    public static class Resources
    {
        public static string str_Error { get { return "Error"; } }
        public static string str_WarningBattle { get { return "The battle script could not be built. The built-in battle system is used instead."; } }
    }
}

namespace Microsoft.Xna.Framework
{
    // Stand-in for the two XNA types that the player draws with.
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// Only the four channel fields and White exist here, whereas XNA's Color also has constructors
    /// that take channel values, more named colors and operators, so code built against this stub
    /// sets R, G, B and A directly.
    /// </summary>
    public struct Color
    {
        public byte R, G, B, A;

        public static Color White
        {
            get { return new Color { R = 255, G = 255, B = 255, A = 255 }; }
        }
    }
}
