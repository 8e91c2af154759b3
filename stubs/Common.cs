// Stand-in for the Bakin engine's common library (Mellero.Common, .Plugin, .Resource, .Rom): the game folder,
// its plain key=value settings file, the config file, and the battle script compiled for real with CodeDom.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.CSharp;
using Mellero.Common.Rom;
using SharpKmy;

namespace Mellero.Common
{
    public static class WindowsShellAPI
    {
        public static void InitializeDedicatedGraphics() { Calls.Trace("WindowsShellAPI.InitializeDedicatedGraphics"); }
    }

    public static class Util
    {
        // Plain file access, relative to the current folder.
        public class FileSystem
        {
            bool skip;

            public bool skipUnexistedFiles
            {
                get { return skip; }
                set { Calls.Trace("Util.file.skipUnexistedFiles", value); skip = value; }
            }

            public bool exists(string path)
            {
                Calls.Trace("Util.file.exists", path);
                return File.Exists(path);
            }

            public Stream getFileStream(string path)
            {
                Calls.Trace("Util.file.getFileStream", path);
                return File.OpenRead(path);
            }
        }

        public static FileSystem file = new FileSystem();

        public static Stream getFileStream(string path)
        {
            Calls.Trace("Util.getFileStream", path);
            return File.OpenRead(path);
        }
    }

    public class Config
    {
        public static Config Instance;
        public bool IsUseVirtualPad;

        // Writes defaultText to the file when it is missing, then reads its key=value lines.
        public static void Initialize(string path, string defaultText)
        {
            Calls.Trace("Config.Initialize", path);
            if (!File.Exists(path))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, defaultText);
            }
            Instance = new Config();
            foreach (var pair in File.ReadAllLines(path).Select(line => line.Split('=')).Where(pair => pair.Length == 2))
            {
                if (pair[0].Trim() == "IsUseVirtualPad")
                {
                    Instance.IsUseVirtualPad = bool.Parse(pair[1].Trim());
                }
            }
        }
    }

    public class Catalog
    {
        public enum FileType { UNKNOWN, PROJECT, PACKAGE }
        public enum OVERWRITE_RULES { NONE }

        public static bool sEngineMode;
        public static string sDlcDir;
        public static string sSystemResourceDir;
        public static Catalog sInstance;

        GameSettings gameSettings;

        public Catalog(bool flag)
        {
            Calls.Trace("Catalog.Catalog", flag);
            sInstance = this;
        }

        // PROJECT for a folder holding a project file (*.rbpj).
        public static FileType getFileTypeFromFolder(string dir, bool flag)
        {
            Calls.Trace("Catalog.getFileTypeFromFolder", dir, flag);
            return Directory.GetFiles(dir, "*.rbpj").Length > 0 ? FileType.PROJECT : FileType.UNKNOWN;
        }

        public static string getRomFileName(FileType type, Type romType)
        {
            Calls.Trace("Catalog.getRomFileName", type, romType.Name);
            return romFileName(romType);
        }

        static string romFileName(Type romType)
        {
            return romType.Name + ".txt";
        }

        public static void createDlcList(bool flag) { Calls.Trace("Catalog.createDlcList", sDlcDir, flag); }

        public static List<string> createDlcList(string dir, bool flag)
        {
            Calls.Trace("Catalog.createDlcList", dir, flag);
            return new List<string>();
        }

        public void AddSystemLayout(List<string> dlcList, bool english) { Calls.Trace("Catalog.AddSystemLayout", dlcList.Count, english); }
        public void cleanup() { Calls.Trace("Catalog.cleanup"); }

        public void load(Stream stream, OVERWRITE_RULES rules, bool flag)
        {
            Calls.Trace("Catalog.load", rules, flag);
            read(stream);
        }

        // Reads the game's settings from the current folder.
        public void load()
        {
            Calls.Trace("Catalog.load");
            using (var stream = File.OpenRead(romFileName(typeof(GameSettings))))
            {
                read(stream);
            }
        }

        public GameSettings getGameSettings()
        {
            Calls.Trace("Catalog.getGameSettings");
            return gameSettings;
        }

        void read(Stream stream)
        {
            var settings = new GameSettings();
            bool any = false;
            var reader = new StreamReader(stream);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                int equals = line.IndexOf('=');
                if (equals > 0)
                {
                    any |= settings.set(line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
                }
            }
            gameSettings = any ? settings : null;
        }
    }
}

namespace Mellero.Common.Rom
{
    public class GameSettings
    {
        public class BattleLayout
        {
            public bool useCustomBattleLayout;
            public string PlayerLayoutsEveryNumber = "";
            public string EnemyLayoutsEveryNumber = "";
        }

        public class Meta
        {
            bool template;

            public bool templateProject
            {
                get { return template; }
                set { Calls.Trace("GameSettings.meta.templateProject", value); template = value; }
            }
        }

        public class ExportSettings
        {
            public class Windows
            {
                public bool fullscreen;
            }

            public Windows windows = new Windows();
        }

        public string name = "";
        public int screenWidth = 960;
        public int screenHeight = 540;
        public bool visibleVirtualPad;
        public bool vrEnabled;
        public BattleLayout battleLayout = new BattleLayout();
        public Meta meta = new Meta();
        public ExportSettings exportSettings = new ExportSettings();

        // Sets the field (or property) that a dotted key such as exportSettings.windows.fullscreen names.
        internal bool set(string key, string value)
        {
            object target = this;
            string[] names = key.Split('.');
            for (int i = 0; i < names.Length - 1 && target != null; i++)
            {
                var member = target.GetType().GetField(names[i]);
                target = member == null ? null : member.GetValue(target);
            }
            var field = target == null ? null : target.GetType().GetField(names.Last());
            var property = target == null ? null : target.GetType().GetProperty(names.Last());
            if (field != null)
            {
                field.SetValue(target, Convert.ChangeType(value, field.FieldType, CultureInfo.InvariantCulture));
            }
            else if (property != null)
            {
                property.SetValue(target, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return field != null || property != null;
        }
    }
}

namespace Mellero.Common.Resource
{
    public static class Shader
    {
        public static void addSystemShaders(string dir) { Calls.Trace("Shader.addSystemShaders", dir); }
        public static void addBuiltinShaders(string dir) { Calls.Trace("Shader.addBuiltinShaders", dir); }
        public static void releaseBuiltin() { Calls.Trace("Shader.releaseBuiltin"); }
    }

    public static class StdResourceServer
    {
        public static void SetDataVersion(UInt16 version) { Calls.Trace("StdResourceServer.SetDataVersion", version); }
        public static void CheckData(byte[] data, bool flag) { Calls.Trace("StdResourceServer.CheckData", data.Length, flag); }
    }

    public static class BinaryReaderWrapper
    {
        public enum DictionaryType { English }

        public static void SetToUseDictionary(DictionaryType type, string dir) { Calls.Trace("BinaryReaderWrapper.SetToUseDictionary", type, dir); }
    }
}

namespace Mellero.Common.Plugin
{
    public class SharpScriptProvider
    {
        public Assembly asm;

        // Compiles the C# file with the framework's compiler, referencing this assembly.
        public static SharpScriptProvider Compile(string path)
        {
            Calls.Trace("SharpScriptProvider.Compile", path);
            var options = new CompilerParameters(new[] { typeof(SharpScriptProvider).Assembly.Location }) { GenerateInMemory = true };
            var results = new CSharpCodeProvider().CompileAssemblyFromSource(options, File.ReadAllText(path));
            if (results.Errors.HasErrors)
            {
                throw new InvalidOperationException(string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
            }
            return new SharpScriptProvider { asm = results.CompiledAssembly };
        }

        // The version that the script declares ("version = N"), 0 when it declares none.
        public static int GetVersion(string path)
        {
            Calls.Trace("SharpScriptProvider.GetVersion", path);
            var match = Regex.Match(File.ReadAllText(path), @"\bversion\s*=\s*(\d+)");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }
    }

    public static class EnginePluginManager
    {
        // Stands for the engine's built-in battle system.
        public static string LoadBattlePlugin()
        {
            Calls.Trace("EnginePluginManager.LoadBattlePlugin");
            return "Built-in battle plugin loaded";
        }
    }
}
