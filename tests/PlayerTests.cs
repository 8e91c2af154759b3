/*
 * Runs the built player end to end against throwaway game folders and checks its trace, the boxes
 * it shows, and what it writes or sends. Each test builds a folder with Player.Game or
 * GameWithScript and starts the player with arguments and environment. It then answers a box with
 * Key or closes the window with Close, and only after that reads the trace with End, which also
 * requires exit code 0. Player.InOrder only needs each expected line to appear somewhere after the
 * previous one.
 */
using System.IO.Pipes;
using Xunit;

namespace Mellero.Player.Tests;

// One class: the runs share the X display and the benchmark pipe, so they go one at a time.
public class PlayerTests
{
    /// <summary>
    /// Declares version = 3, which the pattern in SharpScriptProvider.GetVersion picks up, and
    /// prints from SetFactory so the trace shows that the compiled class ran; the fallback tests
    /// make broken variants of it by text replacement.
    /// </summary>
    const string BattleScript = "namespace Mellero.Battle { public class BattlePluginDef { public const int version = 3; public static void SetFactory() { System.Console.WriteLine(\"SetFactory called\"); } } }";

    [Fact]
    public void PlaysAGameFromItsFolderUntilItsWindowIsClosed()
    {
        // These lines follow the plain 640x360 ones, and Catalog.read applies lines in order, so
        // the later size wins; the layout strings reach the trace as the arguments of SetFriend
        // and SetEnemy.
        var game = Player.Game("screenWidth=2560", "screenHeight=1440", "battleLayout.useCustomBattleLayout=True",
            "battleLayout.PlayerLayoutsEveryNumber=friends", "battleLayout.EnemyLayoutsEveryNumber=enemies");
        var player = new Player(game);
        // The FormClosing hook cancels the close and only flags the request, so the trace must
        // still show GameMain.Exit, Entry.finalize and Logger.finalize after Entry.run.
        Player.Close("Test Game");
        Player.InOrder(player.End(), "Config.Initialize(", "BattleCharacterPosition.SetFriend(friends)", "BattleCharacterPosition.SetEnemy(enemies)",
            "Entry.setWindowTitle(Test Game)", "Entry.createGameWindow(-1, -1, 1276, 717, True)", "Logger.Initialize(True, )", "Entry.initialize(",
            "Built-in battle plugin loaded", "Entry.run(True)", "GameMain.Exit(END)", "Entry.finalize()", "Logger.finalize()");
        // XDG_CONFIG_HOME points into the game folder, so the config file lands there and holds
        // only the default text written when it was missing.
        Assert.Equal("IsUseVirtualPad=False", File.ReadAllText(Path.Combine(game, "config/SmileBoom/Bakin/config.txt")).Trim());
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not settings")]
    public void RefusesAFolderThatIsNotAGame(string? settings)
    {
        var folder = Player.Game();
        // Without the project file, getFileTypeFromFolder gives UNKNOWN; with no key=value line,
        // Catalog.read leaves the settings null. Either case must end in an Error box before any
        // window opens.
        if (settings == null)
        {
            File.Delete(Path.Combine(folder, "game.rbpj"));
        }
        else
        {
            File.WriteAllText(Path.Combine(folder, "GameSettings.txt"), settings);
        }
        var player = new Player(folder);
        Player.Key("Error", "Return");
        var trace = player.End();
        Assert.Contains("Catalog.getFileTypeFromFolder(", trace);
        Assert.DoesNotContain("Entry.createGameWindow", trace);
    }

    [Fact]
    public void RefusesToRunWithoutTheDotNet45Record()
    {
        // An empty registry folder replaces stubs/registry, so the record the player looks for is
        // absent.
        var player = new Player(Player.Game(), "", ("MONO_REGISTRY_PATH", Directory.CreateTempSubdirectory().FullName));
        Player.Key("Error", "Return");
        Assert.DoesNotContain("Config.Initialize", player.End());
    }

    [Fact]
    public void SettingsLauncherSizeAndLanguageReachTheEngine()
    {
        // The thirteen /Settings values map in order: the first ten go to post-process types 0, 9,
        // 6, 1, 2, 3, 4, 5, 7, 8, where 0 gives False and 1 gives True. The 2 goes to shadow
        // quality, then 1 to texture quality and 1 to full screen. /W gives the launcher size
        // ahead of the game's 640x360, and with /L=JP the last argument is False and /Dic loads no
        // dictionary.
        var player = new Player(Player.Game(), "/Settings=0,1,0,1,0,1,0,1,0,1,2,1,1 /W=800,450 /L=JP /Dic");
        Player.Close("Test Game");
        var trace = player.End();
        Player.InOrder(trace, "Entry.createGameWindow(800, 450, 640, 360, False)", "Entry.setPostProcess(0, False)", "Entry.setPostProcess(9, True)",
            "Entry.setPostProcess(6, False)", "Entry.setPostProcess(1, True)", "Entry.setPostProcess(2, False)", "Entry.setPostProcess(3, True)",
            "Entry.setPostProcess(4, False)", "Entry.setPostProcess(5, True)", "Entry.setPostProcess(7, True)", "Entry.setPostProcess(8, False)",
            "Entry.setShadowQuality(2)", "Entry.setTextureQuality(1)", "Entry.fullScreenMode(True)");
        Assert.DoesNotContain("SetToUseDictionary", trace);
    }

    [Fact]
    public void FSFalseKeepsTheWindowOfAFullscreenGameAndSkipPassesTheOldOpenGL()
    {
        // The settings ask for full screen, but /FS=False must suppress fullScreenMode; with /Skip
        // the 3.3 version raises no box.
        var player = new Player(Player.Game("exportSettings.windows.fullscreen=True"), "/L=EN /Dic /FS=False /Skip", ("KMY_OPENGL_VERSION", "3.3"));
        Player.Close("Test Game");
        var trace = player.End();
        Player.InOrder(trace, "BinaryReaderWrapper.SetToUseDictionary(English, ", "Entry.createGameWindow(-1, -1, 640, 360, True)", "GameMain.GameMain(True)");
        Assert.DoesNotContain("fullScreenMode", trace);
    }

    [Fact]
    public void RunsForTheLauncherInItsTempFolderAndHasItCleaned()
    {
        var temp = Player.Game("meta.templateProject=True");
        var launch = Directory.CreateTempSubdirectory().FullName;
        var launcher = Path.Combine(launch, "launcher.sh");
        File.WriteAllText(launcher, $"#!/bin/sh\necho \"$@\" > {launch}/cleaned\n");
        File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        // The player starts in an empty folder; the four /TMP fields, split by |, are the launch
        // folder, the launcher, the game folder and the data version 7.
        var player = new Player(Directory.CreateTempSubdirectory().FullName, $"/TMP={launch}|{launcher}|{temp}|7");
        Player.Close("Test Game");
        Player.InOrder(player.End(), $"GameDataManager.dataPath({launch}/)", "StdResourceServer.SetDataVersion(7)", "Util.file.skipUnexistedFiles(True)",
            $"FSEx.initializeResourceFileInfo({launch}/data.rbpack)", "Graphics.sDisableGfxFileErrorMsgBox(True)", $"Catalog.getFileTypeFromFolder({temp}, False)",
            "GameSettings.meta.templateProject(False)", $"Entry.initialize(, {launch}/)");
        // The launcher writes its arguments to a file, which is polled for at most 50 times 100
        // ms.
        for (int i = 0; i < 50 && !File.Exists(Path.Combine(launch, "cleaned")); i++)
        {
            Thread.Sleep(100);
        }
        Assert.Equal($"/CLEAN={temp}", File.ReadAllText(Path.Combine(launch, "cleaned")).Trim());
    }

    [Fact]
    public void BuildsAndLoadsTheGamesBattleScript()
    {
        var player = new Player(GameWithScript(BattleScript));
        Player.Close("Test Game");
        var trace = player.End();
        // The traced version is the script's constant 3, and the SetFactory line falls between the
        // build's start and end lines.
        Player.InOrder(trace, "バトルプラグインビルド開始", "BattleSequenceManagerBase.version(3)", "SetFactory called", "バトルプラグインビルド終了", "Entry.run(True)");
        Assert.DoesNotContain("Built-in battle plugin loaded", trace);
    }

    [Fact]
    public void AScriptWithoutThePluginClassFallsBackToTheBuiltInPlugin()
    {
        // In namespace Other the script still compiles, but the expected type is not found.
        var player = new Player(GameWithScript(BattleScript.Replace("Mellero.Battle", "Other")));
        Player.Close("Test Game");
        Player.InOrder(player.End(), "Missing Mellero.Battle.BattlePluginDef", "Built-in battle plugin loaded", "Entry.run(True)");
    }

    [Fact]
    public void AScriptThatDoesNotCompileWarnsAndFallsBackToTheBuiltInPlugin()
    {
        // Dropping the brace that opens the class body makes compilation fail, so compiler errors
        // reach the trace and a Warning box must be answered.
        var player = new Player(GameWithScript(BattleScript.Replace("{ public const", "public const")));
        Player.Key("Warning", "Return");
        Player.Close("Test Game");
        Player.InOrder(player.End(), "error CS", "バトルプラグインビルド終了", "Built-in battle plugin loaded", "Entry.run(True)");
    }

    [Fact]
    public void BenchmarkSendsTheOpenGLVersionAndTheFrameCountToItsPipe()
    {
        var player = new Player(Player.Game(), "/Benchmark");
        // With KMY_OPENGL_VERSION unset, the stub reports 4.6; Receive is called right after start
        // so the pipe is listening when the player connects.
        Assert.Equal("GPUType:4.6", Receive());
        Player.Close("Test Game");
        // The count line must be a minus sign and a number without a leading zero, followed by two
        // more comma-free fields.
        Assert.Matches(@"^CountFPS:-[1-9]\d*,[^,]+,[^,]+$", Receive());
        Player.InOrder(player.End(), "Entry.removeSettingsMenu()", "Entry.enableVSync(False)", "Task.addTask(BenchmarkTask)", "Task.addTask(GameMain)");
    }

    [Fact]
    public void AVRGameRunsInVRWithoutVSync()
    {
        var player = new Player(Player.Game("vrEnabled=True"));
        Player.Close("Test Game");
        Player.InOrder(player.End(), "Func.Init()", "Entry.enableVSync(False)", "Entry.run(True)", "Func.Exit()");
    }

    [Fact]
    public void AbortOnTheOldOpenGLWarningEndsWithoutTheGame()
    {
        var player = new Player(Player.Game(), "", ("KMY_OPENGL_VERSION", "3.3"));
        // Without /Skip a 3.3 version raises a box; answering it with Return ends the player
        // before Entry.initialize.
        Player.Key("Error", "Return");
        Assert.DoesNotContain("Entry.initialize", player.End());
    }

    [Fact]
    public void AnArgumentThatCannotBeParsedIsLoggedAndShownInABox()
    {
        // x cannot be parsed as a width, so the Int32.Parse failure is logged and shown, and no
        // window opens.
        var player = new Player(Player.Game(), "/W=x");
        Player.Key("Error", "Return");
        var trace = player.End();
        Assert.Contains("Int32.Parse", trace);
        Assert.DoesNotContain("Entry.createGameWindow", trace);
    }

    // A game folder whose battle script is this text.
    static string GameWithScript(string script)
    {
        var game = Player.Game();
        Directory.CreateDirectory(Path.Combine(game, "battlescript"));
        File.WriteAllText(Path.Combine(game, "battlescript/BattlePluginDef.cs"), script);
        return game;
    }

    // One line that the player sends to the pipe BAKIN_BENCHMARK.
    static string? Receive()
    {
        // Each call creates a new server instance, so each expected line needs its own connection,
        // and the pipe is disposed after one line.
        using var pipe = new NamedPipeServerStream("BAKIN_BENCHMARK");
        // Wait returns false after 20 s instead of throwing; IsConnected is then false, so a
        // missing sender gives null and fails the assertion rather than hanging.
        pipe.WaitForConnectionAsync().Wait(20000);
        return pipe.IsConnected ? new StreamReader(pipe).ReadLine() : null;
    }
}
