using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of the tests that run the game: a fresh scene as the host builds it, in a temporary
/// GAME_DATA_DIR, driven with the host's own commands.
/// </summary>
public abstract class SceneTest : IDisposable
{
	protected readonly string dataDir;

	static string repositoryRoot([CallerFilePath] string thisFile = null)
	{
		return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(thisFile), "..", ".."));
	}

	protected SceneTest()
	{
		// The engine finds data/ and Resources/ from the working folder, as the host is started.
		Directory.SetCurrentDirectory(repositoryRoot());
		PlayerLoop.Reset();
		dataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataDir);
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
		startScene();
	}

	/// <summary>
	/// The scene as at boot. The screens keep their static visible flags (and the console its debug
	/// switches) from one scene to the next, which a new process would clear, so they are cleared here.
	/// </summary>
	static void startScene()
	{
		// The game seeds its shared generator from the clock; a fixed seed makes each run repeat.
		RandomGenerator.Singleton.setSeed(1);
		foreach (Type t in typeof(TheDeadLinger).Assembly.GetTypes()) {
			FieldInfo f = t.GetField("visible", BindingFlags.Public | BindingFlags.Static);
			if (f != null && f.FieldType == typeof(bool))
				f.SetValue(null, false);
		}
		// The console's debug switches (d_stats, ...) are off at start as well.
		foreach (FieldInfo f in typeof(debug_text_script).GetFields(BindingFlags.Public | BindingFlags.Static))
			if (f.FieldType == typeof(bool))
				f.SetValue(null, false);
		HostScene.build();
	}

	/// <summary>Quits and starts the game again on the same GAME_DATA_DIR.</summary>
	protected void restart()
	{
		PlayerLoop.SendMessageToAll("OnApplicationQuit");
		PlayerPrefs.Save();
		PlayerLoop.Reset();
		startScene();
	}

	/// <summary>Runs host commands, one a line, as a player types them.</summary>
	protected void run(params string[] commands)
	{
		foreach (string c in commands)
			Program.run(c);
	}

	/// <summary>A world object of the entity, once the world has made its avatar.</summary>
	protected WorldObject spawn(string entityName, WorldPosition w, float yaw = 0)
	{
		WorldObject o = WorldObjectFactory.makeWorldObject(WorldObject.getNextUid(), entityName, w, Quaternion.Euler(0, yaw, 0), eWorldObjectGroup.eWorldObjectGroup_NearDynamic);
		for (int i = 0; i < 300 && !o.avatar; i++)
			run("frames 1");
		return o;
	}

	protected GUIControlRecord control(string text)
	{
		return GUIHost.Controls.FirstOrDefault(c => c.text == text);
	}

	protected bool shows(string text)
	{
		return GUIHost.Controls.Any(c => c.text != null && c.text.Contains(text));
	}

	protected int indexOf(string kind, string controlName)
	{
		return GUIHost.Controls.First(c => c.kind == kind && c.controlName == controlName).index;
	}

	/// <summary>From the boot past the login screen to the main menu.</summary>
	protected void login()
	{
		run("frames 3", "click Login", "frames 2");
	}

	/// <summary>From the boot to a world made in Solo Mode, with the player standing in it.</summary>
	protected void enterSoloWorld(string name = "testworld", string seed = "seed1")
	{
		login();
		run("click Solo Mode", "frames 2");
		int nameField = GUIHost.Controls.First(c => c.kind == "TextField").index;
		run("type " + nameField + " " + name, "type " + (nameField + 2) + " " + seed, "click Create");
		for (int i = 0; i < 120 && LoadingScreen.visible == false; i++)
			run("frames 1");
		for (int i = 0; i < 3000 && (LoadingScreen.visible || LocalPlayerManager.p.tdlPlayer == null); i++)
			run("frames 1");
		for (int i = 0; i < 600 && !LocalPlayerManager.p.tdlPlayer.inGameVisible; i++)
			run("frames 1");
	}

	public virtual void Dispose()
	{
		PlayerLoop.Reset();
		try { Directory.Delete(dataDir, true); } catch (IOException) { }
	}
}
