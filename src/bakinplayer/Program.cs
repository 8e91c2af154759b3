/*
 * Starts the game player: it reads command-line switches, checks the runtime, the OpenGL version
 * and the project folder, then creates the window and sets rendering options. It builds or loads
 * the battle plugin and runs the main loop until the game ends. doApplication carries control
 * through these steps in order and releases resources after the loop returns. A /TMP= switch
 * redirects the data path and working directory into a temporary folder, and at the end the
 * launcher is run again with /CLEAN= to remove it. An optional benchmark task runs beside the
 * game, counts map frames and sends its results over a named pipe.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Reflection;

using System.Windows.Forms;
using SharpKmyBase;
using SharpKmy;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using SharpKmyGfx;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Mellero.Common;
using Mellero.Common.Plugin;
using Mellero.Common.Resource;
using Mellero.Common.Rom;
using Mellero.Engine;
using Mellero.Player.Properties;
using SharpKmyIO;
using SharpKmyVr;


namespace Mellero.Player
{
    public static class Program
    {
        /// <summary>
        /// Filled only by the /TMP= switch; otherwise every field keeps its default (false, null,
        /// zero), so isLaunchedByLauncher gates each use of the others.
        /// </summary>
        struct LaunchInfo
        {
            public bool isLaunchedByLauncher;

            /// <summary>
            /// Folder with the game data; used as the data path with a trailing separator and as
            /// the folder holding the data pack.
            /// </summary>
            public string launchDir;
            /// <summary>
            /// Started at shutdown with /CLEAN= so it removes tempDir.
            /// </summary>
            public string launchExe;
            /// <summary>
            /// Becomes the working directory and the base path for shaders, DLC lists and system
            /// resources.
            /// </summary>
            public string tempDir;
            /// <summary>
            /// Handed to StdResourceServer.SetDataVersion before any data is read.
            /// </summary>
            public UInt16 dataVersion;
        }


        /// <summary>
        /// The integer value of each member is the index passed to setPostProcess, so reordering
        /// members changes which effect each setting controls; the order differs from the value
        /// order in the /Settings= switch.
        /// </summary>
        enum PostProcessType
        {
            Bloom,
            Vignette,
            ChromaticAberration,
            AutoExposure,
            LUTColorGrading,
            Fog,
            SSAO,
            FXAA,
            SSSSS,
            DOF,
        }

        /// <summary>
        /// Created only when a /Settings= switch is present; every post effect defaults to on, so
        /// values missing from the end of the switch leave those effects enabled.
        /// </summary>
        class SettingsInfo
        {
            public bool ppBloom = true;
            public bool ppVignette = true;
            public bool ppChromaticAberration = true;
            public bool ppAutoExposure = true;
            public bool ppLUT = true;
            public bool ppFog = true;
            public bool ppSSAO = true;
            public bool ppFXAA = true;
            public bool ppSSSSS = true;
            public bool ppDOF = true;

            /// <summary>
            /// Parsed with int.Parse, so a non-numeric value throws and ends start-up in the outer
            /// catch.
            /// </summary>
            public int shadowQuality = 1;
            public int textureQuality = 0;
            /// <summary>
            /// Can only turn full screen on; it is ORed with the game's export setting and ignored
            /// when /FS=False is given.
            /// </summary>
            public bool fullscreen = false;
        }

        const string SETTINGS_FILENAME = "settings.dat";
        /// <summary>
        /// Joined to launchDir to initialize the resource file info in launcher mode.
        /// </summary>
        const string DATAPACK_FILENAME = "data.rbpack";

        static System.Drawing.Icon myIcon = null;

        /// <summary>
        /// Set to true during start-up when the OpenGL version is above 4.0, e.g. 4.1 or 5.0, but
        /// not 4.0.
        /// </summary>
        public static bool enableGlFinish = false;

        /// <summary>
        /// Returns true only when the folder is a project or package, holds the game settings file,
        /// and that file loads into a catalog with non-null game settings.
        /// </summary>
        internal static bool isSgbProject(string dir)
        {
            Catalog.FileType type = Catalog.getFileTypeFromFolder(dir, false);
            if (type != Catalog.FileType.PROJECT &&
                    type != Catalog.FileType.PACKAGE)
            {
                return false;
            }

            // The settings file name depends on the folder type, so project and package folders
            // resolve to different names.
            string gameSettingsFileName = Path.Combine(dir, Catalog.getRomFileName(type, typeof(GameSettings)));

            if (!Mellero.Common.Util.file.exists(gameSettingsFileName))
            {
                return false;
            }

            Stream gameSettingsStream = Mellero.Common.Util.getFileStream(gameSettingsFileName);

            Catalog catalog = new Catalog(false);            
            // The static flag is set before loading and left set afterward.
            Catalog.sEngineMode = true;
            // Loads with no overwrite rules; the stream is closed right after the load.
            catalog.load(gameSettingsStream, Catalog.OVERWRITE_RULES.NONE, false);
            gameSettingsStream.Close();

            if (catalog.getGameSettings() == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks in the 32-bit registry view under the local machine hive; a Release value under
        /// the v4 Full key exists only for .NET Framework 4.5 and later.
        /// </summary>
        private static bool isDotNet45Over()
        {
            using (var ndpKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry32).OpenSubKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\v4\\Full\\"))
            {
                // OpenSubKey returns null when the key is missing, so either a missing key or a
                // missing value gives false.
                if (ndpKey != null && ndpKey.GetValue("Release") != null)
                {
                    return true;
                } else
                {
                    return false;
                }
            }
        }


        /// <summary>
        /// アプリケーションのメイン エントリ ポイントです。
        /// </summary>
        [STAThread]
        [HandleProcessCorruptedStateExceptions]
        static void Main()
        {
            WindowsShellAPI.InitializeDedicatedGraphics();
            // doApplication calls this again before the window is created.
            GameView.useAsyncCommandExec();
            try
            {
                doApplication();
            }
            catch (Exception ex)
            {
                // HandleProcessCorruptedStateExceptions lets this catch receive corrupted-state
                // exceptions such as access violations, which the handlers in doApplication,
                // lacking the attribute, do not receive on .NET Framework 4; the error is shown,
                // then rethrown so the process still ends.
                string str = ex.Message + "\n" + ex.StackTrace;
                MessageBox.Show(str, Resources.str_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                throw;
            }
        }

        /// <summary>
        /// Any ordinary exception is logged, shown in a message box and swallowed here, so Main
        /// only sees what these handlers do not catch.
        /// </summary>
        private static void doApplication()
        {
            try
            {
                // Any culture not starting with "ja" becomes "en"; e.g. fr-FR becomes en while
                // ja-JP stays ja-JP unless a switch sets a language.
                string language = Thread.CurrentThread.CurrentUICulture.Name;

                if (!language.StartsWith("ja"))
                {
                    language = "en";
                }


                // The first element is the executable path and normally matches no switch;
                // switches are matched by prefix, and a later switch overwrites an earlier one.
                string[] args = System.Environment.GetCommandLineArgs();

                // -1 means no size was given; these values go unchanged to createGameWindow.
                int launcherWidth = -1;
                int launcherHeight = -1;

                bool skipLogo = false;

                bool useDictionary = false;

                LaunchInfo launchInfo = new LaunchInfo();
                SettingsInfo engineSettings = null;
                bool isBenchmark = false;
                bool break_fs = false;

                foreach (string arg in args)
                {
                    // Prefix matching means anything starting with /L=EN selects English.
                    if (arg.StartsWith("/L=EN"))
                    {
                        language = "en";
                    }
                    else if (arg.StartsWith("/Dic"))
                    {
                        useDictionary = true;
                    }
                    else if (arg.StartsWith("/L=JP") || arg.StartsWith("/L=JA"))
                    {
                        language = "ja";
                    }
                    else if (arg.StartsWith("/W="))
                    {
                        // E.g. /W=1280,720 splits into "/W", "1280", "720"; a missing or
                        // non-numeric part throws and reaches the outer catch.
                        string[] texts = arg.Split('=', ',');
                        launcherWidth = int.Parse(texts[1]);
                        launcherHeight = int.Parse(texts[2]);
                    }
                    else if (arg.StartsWith("/TMP="))
                    {
                        // Format /TMP=dir|exe|temp|version: e.g. /TMP=a|b|c|3 gives launchDir a,
                        // launchExe b, tempDir c and dataVersion 3; a path containing = or | would
                        // shift the fields.
                        string[] texts = arg.Split('=', '|');
                        launchInfo.isLaunchedByLauncher = true;
                        launchInfo.launchDir = texts[1];
                        launchInfo.launchExe = texts[2];
                        launchInfo.tempDir = texts[3];
                        launchInfo.dataVersion = UInt16.Parse(texts[4]);
                    }
                    else if (arg.StartsWith("/Skip"))
                    {
                        skipLogo = true;
                    }
                    else if (arg.StartsWith("/Settings="))
                    {
                        // Values are comma-separated in field order, bloom first; any value other
                        // than "0" turns its option on, and the list may stop early, e.g.
                        // /Settings=0,1 turns bloom off and vignette on and leaves the rest at
                        // their defaults.
                        engineSettings = new SettingsInfo();

                        string[] texts = arg.Split('=', ',');
                        // Index 0 holds "/Settings", so reading starts at 1, and i advances only
                        // when a value is consumed.
                        int i = 1;
                        if (i < texts.Length)
                        {
                            engineSettings.ppBloom = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppVignette = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppChromaticAberration = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppAutoExposure = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppLUT = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppFog = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppSSAO = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppFXAA = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppSSSSS = texts[i++] != "0";
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.ppDOF = texts[i++] != "0";
                        }
                        // Quality levels are integers, so these two use int.Parse and throw on
                        // non-numeric text instead of using the "0" test.
                        if (i < texts.Length)
                        {
                            engineSettings.shadowQuality = int.Parse(texts[i++]);
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.textureQuality = int.Parse(texts[i++]);
                        }
                        if (i < texts.Length)
                        {
                            engineSettings.fullscreen = texts[i++] != "0";
                        }
                    }
                    else if (arg.StartsWith("/Benchmark"))
                    {
                        isBenchmark = true;
                    }
                    else if (arg.StartsWith("/FS=False"))
                    {
                        // Only the prefix /FS=False blocks full screen; any other /FS value is
                        // ignored.
                        break_fs = true;
                    }
                }

                // Set after parsing so the resource strings in the messages below use the chosen
                // language.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language, false);

                if (!isDotNet45Over())
                {
                    MessageBox.Show(Resources.str_Error_DotNetError, Resources.str_Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Skips the whole engine block but still reaches the temp cleanup at END.
                    goto END;
                }

                // The default resource root is the parent of the executable's folder; launcher
                // mode replaces it with the temp folder.
                string current = Application.StartupPath + Path.DirectorySeparatorChar + "..";
                string tmpDir = null;

                // configファイル初期化
                Config.Initialize(Path.Combine(Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Resources.str_CompanyFolderName), Resources.str_ConfigFolderName)
                    , Resources.str_ConfigFileName), Resources.Config);

                SharpKmy.Entry.platformInitialize();

                Mellero.Engine.Graphics.setMaximumResolution();

                if (launchInfo.isLaunchedByLauncher)
                {
                    // The data path keeps a trailing separator, and tmpDir receives the same value
                    // for Logger.Initialize later.
                    GameDataManager.dataPath = tmpDir = launchInfo.launchDir + Path.DirectorySeparatorChar;
                    StdResourceServer.SetDataVersion(launchInfo.dataVersion);
                    // In launcher mode missing files are skipped, and graphics file error boxes
                    // are turned off.
                    Mellero.Common.Util.file.skipUnexistedFiles = true;
                    // The working directory moves to the temp folder before the project check, so
                    // gameRootDir below becomes that folder.
                    Directory.SetCurrentDirectory(launchInfo.tempDir);
                    FSEx.initializeResourceFileInfo(Path.Combine(launchInfo.launchDir, DATAPACK_FILENAME));
                    current = launchInfo.tempDir;
                    Mellero.Engine.Graphics.sDisableGfxFileErrorMsgBox = true;
                }

                // Captured before later SetCurrentDirectory calls; the working directory is
                // switched to the resource root for templates and back to this folder just before
                // the run.
                string gameRootDir = Directory.GetCurrentDirectory();

                if (!isSgbProject(gameRootDir))
                {
                    MessageBox.Show(Resources.str_Error_IsNotSgbProject, Resources.str_Error,
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Shaders are loaded from the resource root, not from the game folder.
                Mellero.Common.Resource.Shader.addSystemShaders(current);
                Mellero.Common.Resource.Shader.addBuiltinShaders(current);

                // contentsディレクトリからDLC定型イベント/定型キャラリストを生成する
                Catalog.sDlcDir = current + @"\contents\dlc";
                // Builds the DLC list from sDlcDir, which is assigned on the line before.
                Catalog.createDlcList(false);

                // Points at lib\sysresource under the resource root and is assigned before the
                // project catalog is loaded.
                Catalog.sSystemResourceDir = current + @"\lib\sysresource\";

                // プロジェクトのカタログ情報をロード
                Catalog catalog = new Catalog(false);

                // The English dictionary is turned on only when English is chosen and /Dic is
                // given, and it is set before catalog.load reads the project.
                if (language == "en" && useDictionary)
                {
                    BinaryReaderWrapper.SetToUseDictionary(BinaryReaderWrapper.DictionaryType.English, gameRootDir);
                }

                // Loads while the working directory is still the game root.
                catalog.load();

                // ゲームのカスタム戦闘レイアウト情報を覚えておく
                GameSettings gameSettings = catalog.getGameSettings();
                // Reset clears earlier positions; custom friend and enemy layouts are registered
                // only when the game enables them.
                BattleCharacterPosition.Reset();
                if (gameSettings.battleLayout.useCustomBattleLayout)
                {
                    BattleCharacterPosition.SetFriend(gameSettings.battleLayout.PlayerLayoutsEveryNumber);
                    BattleCharacterPosition.SetEnemy(gameSettings.battleLayout.EnemyLayoutsEveryNumber);
                }

                // From here until just before the run call, the working directory is the resource
                // root.
                Directory.SetCurrentDirectory(current);

                var templateDlcList = Catalog.createDlcList(current + @"\contents\templates", false);

                // Template layouts are added in English when the language is en.
                catalog.AddSystemLayout(templateDlcList, language == "en");

                if (gameSettings != null)
                {
                    if (launchInfo.isLaunchedByLauncher)
                    {
                        // In launcher mode the game is marked as not a template project.
                        gameSettings.meta.templateProject = false;
                    }

                    SharpKmy.Entry.setWindowTitle(gameSettings.name);
                }

                SharpKmy.Entry.setHookMenuEvent();

                GameView.useAsyncCommandExec();

                // The window size starts at the game's screen size and is clamped to the primary
                // screen with the aspect kept: width to screen width minus 4, then height to
                // screen height minus 80; e.g. 1920x1080 on a 1366x768 screen gives width 1362 and
                // height 766, then height 688 and width 1223.
                int width = catalog.getGameSettings().screenWidth;
                int height = catalog.getGameSettings().screenHeight;
                // Computed before clamping, so the aspect given to the window stays the game's,
                // even after integer truncation.
                float aspect = (float)width / height;

                if (width > Screen.PrimaryScreen.Bounds.Width - 4)
                {
                    width = Screen.PrimaryScreen.Bounds.Width - 4;
                    height = (int)(width / aspect);
                }

                if (height > Screen.PrimaryScreen.Bounds.Height - 80)
                {
                    height = Screen.PrimaryScreen.Bounds.Height - 80;
                    width = (int)(height * aspect);
                }

                var mainWindowHandle = SharpKmy.Entry.createGameWindow(launcherWidth, launcherHeight, width, height, language == "en");
                SharpKmy.Entry.setWindowAspect(aspect);

                KmyUtil.CheckGpuAndFallbackDriver();

                // Kept in a static field so the benchmark task can send it.
                openGLVersion = new string(SharpKmy.Entry.getOpenGLVersion());
                var glVersions = openGLVersion.Split(new char[] { '.', ' ' });

                bool forceExit = false;

                // TryParse writes 0 on failure, so 99 survives only when a part is missing: a
                // version string "4" keeps minor 99, while "abc" gives major 0.
                int major = 99;
                int minor = 99;

                if (glVersions != null)
                {
                    if (glVersions.Length > 0)
                    {
                        int.TryParse(glVersions[0], out major);
                    }

                    if (glVersions.Length > 1)
                    {
                        int.TryParse(glVersions[1], out minor);
                    }
                }

                // E.g. "4.6.0 ..." splits into 4 and 6 and turns glFinish on; "4.0" does not.
                if (major > 4 || (major == 4 && minor > 0))
                {
                    enableGlFinish = true;
                }

                // Versions below 4.4 show an abort/retry/ignore box unless /Skip was given; Retry
                // shows the box again because the version is not read again, Abort skips the
                // engine block, and Ignore continues.
                while (!skipLogo && (major < 4 || (major == 4 && minor < 4)))
                {
                    // OpenGLが古い場合に出すメッセージ
                    var res = MessageBox.Show(Resources.str_Error_OpenGLError, Resources.str_Error,
                        MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

                    if (res == DialogResult.Abort)
                    {
                        forceExit = true;
                        break;
                    }

                    if (res == DialogResult.Ignore)
                    {
                        break;
                    }
                }

                if (!forceExit)
                { 
                    // In benchmark mode the settings menu is removed.
                    if (isBenchmark)
                    {
                        SharpKmy.Entry.removeSettingsMenu();
                    }

                    if (engineSettings != null)
                    {
                        // Applied only when /Settings= was given; each enum member is cast to its
                        // index, so the order of these calls does not matter.
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.Bloom, engineSettings.ppBloom);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.DOF, engineSettings.ppDOF);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.SSAO, engineSettings.ppSSAO);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.Vignette, engineSettings.ppVignette);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.ChromaticAberration, engineSettings.ppChromaticAberration);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.AutoExposure, engineSettings.ppAutoExposure);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.LUTColorGrading, engineSettings.ppLUT);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.Fog, engineSettings.ppFog);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.FXAA, engineSettings.ppFXAA);
                        SharpKmy.Entry.setPostProcess((int)PostProcessType.SSSSS, engineSettings.ppSSSSS);

                        SharpKmy.Entry.setShadowQuality(engineSettings.shadowQuality);
                        SharpKmy.Entry.setTextureQuality(engineSettings.textureQuality);
                    }

                    if (!break_fs)
                    {
                        // Full screen is turned on when the game's export setting or the switch
                        // asks for it; nothing here turns it off.
                        if (catalog.getGameSettings().exportSettings.windows.fullscreen ||
                            (engineSettings != null && engineSettings.fullscreen))
                        {
                            SharpKmy.Entry.fullScreenMode(true);
                        }
                    }

                    GameSettings ngs = catalog.getGameSettings();
                    var config = Config.Instance;
                    // Whether the pad is shown follows the game, and whether it is used follows
                    // the user config; a game that shows the pad has its flag replaced by the
                    // config value, so a false config hides it.
                    SharpKmy.Entry.setEnableVirtualPad(ngs.visibleVirtualPad);
                    SharpKmy.Entry.setUseVirtualPad(config.IsUseVirtualPad);
                    if (ngs.visibleVirtualPad)
                    {
                        ngs.visibleVirtualPad = config.IsUseVirtualPad;
                    }

                    if (ngs != null && ngs.vrEnabled)
                    {
                        // Func.Init runs only for games with vrEnabled; Func.IsReady later chooses
                        // vsync and decides whether Func.Exit runs after the loop.
                        Func.Init();
                    }

                    SharpKmy.Entry.setHookCloseEvent();

                    try
                    {
                        // icon.png is read relative to the working directory, the resource root
                        // here; an image that fails with ArgumentException is ignored and the
                        // window icon is left unchanged.
                        if (Mellero.Common.Util.file.exists("icon.png"))
                        {
                            System.Drawing.Bitmap rawImage = new System.Drawing.Bitmap(Mellero.Common.Util.file.getFileStream("icon.png"));

                            IntPtr iconPtr = rawImage.GetHicon();
                            // The HICON handle is cast to int before being passed.
                            SharpKmy.Entry.setWindowIcon((int)iconPtr);
                        }
                    }
                    catch (System.ArgumentException)
                    {
                    }

                    // Receives tmpDir, which is null unless the player was started with /TMP=.
                    Mellero.Engine.Logger.Initialize(true, tmpDir);

                    // The sampling rate is fixed at 44100 Hz before the engine is initialized.
                    SharpKmy.Entry.setAudioSamplingRate(44100);
                    string contentsPath = "";
                    string launchPath = (launchInfo.isLaunchedByLauncher ? launchInfo.launchDir + Path.DirectorySeparatorChar : null);
                    // The contents path is empty, and launchPath is null outside launcher mode; on
                    // failure the user may open the log, then the engine block is left through
                    // END.
                    if (!SharpKmy.Entry.initialize(contentsPath, launchPath))
                    {
                        DialogResult res = MessageBox.Show(Resources.str_Error_InitializeError, Resources.str_Error,
                            MessageBoxButtons.YesNo, MessageBoxIcon.Error);

                        if (res == DialogResult.Yes)
                        {
                            Mellero.Engine.Logger.openLog();
                        }

                        goto END;
                    }

                    GameView.bootProgressMessage("Battle Plugins build");
                    // プラグイン読み込み
                    string pluginPath = gameRootDir + "\\battlescript\\BattlePluginDef.cs";

                    // A battle script in the game folder is compiled and its SetFactory method
                    // invoked; buildResult stays false when the file is missing, the type is
                    // absent or compiling throws InvalidOperationException, and then the stock
                    // plugin is loaded below.
                    bool buildResult = false;
                    if (System.IO.File.Exists(pluginPath))
                    {
                        Console.WriteLine("バトルプラグインビルド開始");
                        try
                        {
                            // The script version is stored before compiling.
                            BattleSequenceManagerBase.version = SharpScriptProvider.GetVersion(pluginPath);

                            Type pluginType = SharpScriptProvider.Compile(pluginPath).asm.GetType("Mellero.Battle.BattlePluginDef");
                            if (pluginType == null)
                            {
                                Logger.Put("Missing Mellero.Battle.BattlePluginDef");
                            }
                            else
                            {
                                buildResult = true;
                                // SetFactory is expected to be public, static and parameterless,
                                // since Invoke gets a null target and null arguments.
                                pluginType.GetMethod("SetFactory", BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
                            }
                        }
                        catch (InvalidOperationException ex)
                        {
                            MessageBox.Show(Mellero.Engine.Properties.Resources.str_WarningBattle, Resources.str_Warning,
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);

                            Logger.Put(ex.Message);
                        }

                        Console.WriteLine("バトルプラグインビルド終了");
                    }

                    if (!buildResult)
                    {
                        // Runs when no script build succeeded; the returned text goes to the log.
                        Logger.Put(EnginePluginManager.LoadBattlePlugin());
                    }

                    // Vsync is off when Func is ready or when benchmarking, so the frame rate is
                    // not tied to the display.
                    if (Func.IsReady() || isBenchmark)
                    {
                        SharpKmy.Entry.enableVSync(false);
                    }                    
                    else
                    {
                        SharpKmy.Entry.enableVSync(true);
                    }

                    // GameMain receives skipLogo and the window handle created earlier.
                    var gmain = new GameMain(skipLogo);
                    gmain.hwndGetter.Handle = mainWindowHandle;

                    uint error;
                    // Drains the engine's error queue until it returns 0; only code 0xF0000001
                    // shows the sound-device message, and other codes are dropped.
                    while ((error = SharpKmy.Entry.popLastError()) != 0)
                    {
                        if (error == 0xF0000001)
                        {
                            MessageBox.Show(Resources.str_Error_SoundDeviceNotFound, Resources.str_Error,
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }

                    SharpKmy.Entry.removeDebugMenu();

                    BenchmarkTask benchTask = null;

                    // Benchmark mode turns off graphics error boxes, passes /SkipTitle to the
                    // game, and adds its task before the game task.
                    if (isBenchmark)
                    {
                        Mellero.Engine.Graphics.sDisableGfxFileErrorMsgBox = true;
                        gmain.commands = new List<string>
                        {
                            "/SkipTitle"
                        };

                        benchTask = new BenchmarkTask(gmain);
                        Task.addTask(benchTask);
                    }

                    Task.addTask(gmain);

                    // Back to the game root; the resource server is then reset to search only "./"
                    // before the blocking run call.
                    Directory.SetCurrentDirectory(gameRootDir);

                    Mellero.Engine.Graphics.ClearResourceServer();
                    Mellero.Engine.Graphics.AddResourceDir("./");
                    // Blocks until the game loop ends; everything after it is shutdown.
                    SharpKmy.Entry.run(true);

                    if (Func.IsReady())
                    {
                        // vr終了
                        Func.Exit();
                    }
                    // Shutdown order: the game and benchmark tasks, then the catalog, the leak
                    // check, engine finalize, built-in shaders, and the logger last.
                    gmain.Release();

                    if(benchTask != null)
                    {
                        benchTask.Release();
                    }

                    Catalog.sInstance.cleanup();
                    SharpKmy.Entry.sharedResourceLeakCheck();
                    SharpKmy.Entry.finalize();
                    Mellero.Common.Resource.Shader.releaseBuiltin();
                    Mellero.Engine.Logger.finalize();
                }

            // 起動ボタンから起動した場合は、プレイヤーが持っているフォルダは一時ファイルなので削除する。
            END:
                if (launchInfo.isLaunchedByLauncher)
                {
                    // Reached after a normal exit and both goto END paths, but not when an
                    // exception jumps to the catch blocks below.
                    deleteTemp(launchInfo.launchExe, launchInfo.tempDir);
                }

            }
            catch (SEHException ex)
            {
                // SEHException is caught before Exception because it derives from it; both
                // handlers log the message and stack, show the message and do not rethrow.
                Logger.Put(ex.Message);
                Logger.Put(ex.StackTrace);

                MessageBox.Show(ex.Message, Mellero.Engine.Properties.Resources.str_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Logger.Put(ex.Message);
                Logger.Put(ex.StackTrace);

                MessageBox.Show(ex.Message, Mellero.Engine.Properties.Resources.str_Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

        }

        /// <summary>
        /// Empty until set after the window is created; the benchmark sends it as its GPUType data.
        /// </summary>
        static string openGLVersion = "";

        /// <summary>
        /// リソースファイルを読み込み、暗号化解除チェックを行う
        /// </summary>
        /// <param name="inFilePath">パス</param>
        static void CheckData(string inFilePath)
        {
            // Reads the whole file, passes the bytes to StdResourceServer.CheckData with false,
            // and writes the same array back over the file, so any change made to the array is
            // saved.
            byte[] bytes;
            using (System.IO.FileStream stream = System.IO.File.OpenRead(inFilePath))
            {
                bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);
                StdResourceServer.CheckData(bytes, false);
            }
            System.IO.File.WriteAllBytes(inFilePath, bytes);
        }

        /// <summary>
        /// Runs as a Task beside GameMain: on the title it measures the font once and sends the GL
        /// version, on the map it counts frames and time, and on the end scene it sends the counts
        /// and exits the game; each update also draws the count and the current FPS.
        /// </summary>
        public class BenchmarkTask : Task
        {
            enum DataType
            {
                CountFPS,
                GPUType,
            }
            Mellero.Engine.GameMain main;
            /// <summary>
            /// -1 marks the font as not yet measured; drawing begins only after the first
            /// title-scene update.
            /// </summary>
            float charWidth = -1;
            float charHeight = -1;
            int fontId = 1;

            /// <summary>
            /// Counts map updates made while no map is loading.
            /// </summary>
            long updateCount = 0;
            bool paused = false;

            /// <summary>
            /// loadTime adds title time and map-loading time; totalTime adds only map time outside
            /// loading.
            /// </summary>
            float loadTime = 0;
            float totalTime = 0;

            public BenchmarkTask(Mellero.Engine.GameMain _main)
            {
                main = _main;
            }

            public override void update(float delta)
            {
                switch(main.getScenes())
                {
                    case GameMain.Scenes.TITLE:
                        if (charWidth == -1)
                        {
                            var chars = Mellero.Engine.Graphics.MeasureString(fontId, "0");
                            charWidth = chars.X;
                            charHeight = chars.Y;

                            Send(DataType.GPUType);
                        }
                        loadTime += delta;
                        break;
                    case GameMain.Scenes.END:
                        updateCount = updateCount * -1;
                        // Send awaits the pipe connection before reading updateCount, totalTime
                        // and loadTime, so it reports their values at that moment, not at this
                        // call.
                        Send(DataType.CountFPS);
                        main.Exit();
                        break;
                    case GameMain.Scenes.MAP:
                        if(MapScene.IsMapLoading())
                        {
                            loadTime += delta;
                        } else
                        {
                            updateCount += 1;
                            totalTime += delta;
                        }
                        break;
                }

                // The count is right-aligned in a six-character field two characters from the left
                // edge and two lines above the bottom; e.g. with 10-pixel characters and "123" 30
                // wide, x = 20 + (60 - 30) = 50.
                if (charWidth != -1)
                {
                    int charCount = 6;
                    string s = updateCount.ToString();

                    var txtSize = Mellero.Engine.Graphics.MeasureString(fontId, s);

                    var marginX = charWidth * 2;
                    Vector2 pos = new Vector2(marginX + (charWidth * charCount - txtSize.X), Mellero.Engine.Graphics.ScreenHeight - charHeight * 2);
                    Mellero.Engine.Graphics.DrawString(fontId, s, pos, Color.White, 0);

                    s = " (";
                    pos.X += txtSize.X;
                    Mellero.Engine.Graphics.DrawString(fontId, s, pos, Color.White, 0);

                    pos.X += Mellero.Engine.Graphics.MeasureString(fontId, s).X;

                    // FPS comes from this frame's delta alone, e.g. 0.016 gives 62.5; values under
                    // 100 and under 10 get one or two character widths of padding so the number
                    // stays aligned.
                    float fps = (1.0f / delta);
                    int fpsInt = (int)fps;

                    if (fpsInt < 100)
                    {
                        pos.X += charWidth;
                    }
                    if (fpsInt < 10)
                    {
                        pos.X += charWidth;
                    }
                    // One decimal place and a closing bracket, e.g. "62.5)".
                    s = fps.ToString("F1") + ")";
                    Mellero.Engine.Graphics.DrawString(fontId, s, pos, Color.White, 0);
                }
            }

            /// <summary>
            /// ベンチマークのためにデータを送りつける。
            /// </summary>
            private async void Send(DataType dataType)
            {
                // Connects to a local named pipe server and writes one line, the data type name, a
                // colon and the data; any failure, including the 5000 ms connect timeout, is
                // swallowed, and as an async void method nothing waits for it.
                try
                {
                    using (var pipe =
                            new System.IO.Pipes.NamedPipeClientStream("BAKIN_BENCHMARK"))
                    {
                        // 待ち受け中のサーバーに接続する。
                        // ベンチマークモードの場合はこのクライアントの前に待ち受けが始まっていないといけないので、ここで送りつける。
                        await pipe.ConnectAsync(5000);

                        using (StreamWriter writer = new StreamWriter(pipe))
                        {
                            string data = null;

                            switch (dataType)
                            {
                                case DataType.CountFPS:
                                    // Count, total time and load time, joined by commas.
                                    data = updateCount.ToString() + "," + totalTime.ToString() + "," + loadTime.ToString();
                                    break;
                                case DataType.GPUType:
                                    // An empty string is sent when no version was stored.
                                    data = (openGLVersion != null) ? openGLVersion : "";
                                    break;
                                default:
                                    break;
                            }

                            if (data != null)
                            {
                                // The prefix lets the server tell the two message kinds apart.
                                data = dataType.ToString() + ":" + data;
                                // サーバーに送る
                                await writer.WriteLineAsync(data);

                                Console.WriteLine("Send: " + data);
                            }
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// ランチャーで立ち上げた場合、一時ディレクトリ等を削除する。
        /// </summary>
        static void deleteTemp(string launchExe, string tempDir)
        {
            // Does nothing when either value is null or empty; otherwise starts launchExe with the
            // temp path in quotes so a path with spaces stays one argument, and does not wait for
            // it.
            if (!String.IsNullOrEmpty(launchExe) && !String.IsNullOrEmpty(tempDir))
            {
                Process.Start(launchExe, "/CLEAN=\"" + tempDir + "\"");
            }
        }
    }
}
