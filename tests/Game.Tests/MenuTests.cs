/*
 * Clicks, types and presses keys through SceneTest's run, then checks the drawn controls, static
 * menu flags or Unity settings, often across a restart to show that a choice was stored. The first
 * helper returns the earliest drawn control of a kind, which serves on screens with a single
 * slider or text field. The console helper types a command into the debug console's entry field
 * and clicks Enter, so the console has to be opened with BackQuote beforehand. Tests that enter a
 * world or host a server poll frame by frame with bounded loops before asserting.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The login screen, the front-end and in-game menus, the debug console and the key bindings.</summary>
public class MenuTests : SceneTest
{
	/// <summary>
	/// Gives null when no control of that kind is drawn.
	/// </summary>
	GUIControlRecord first(string kind)
	{
		return GUIHost.Controls.FirstOrDefault(c => c.kind == kind);
	}

	void console(string command)
	{
		// Needs the console already open so its entry field is drawn.
		run("type " + indexOf("TextField", "DebugConsoleEntryField") + " " + command, "click Enter");
	}

	[Fact]
	public void loginTakesARememberedNameThatShowsAgainAfterARestart()
	{
		run("frames 3");
		Assert.True(shows("Melterix Legion Login"));
		// Remember Me is clicked before Login so the name is stored for the next scene.
		run("type " + indexOf("TextField", "username") + " Alice", "click Remember Me", "click Login", "frames 2");
		Assert.NotNull(control("Solo Mode"));

		restart();
		run("frames 3");
		// After restart the name field must already be filled from the stored name, and the toggle
		// must read "true".
		Assert.Equal("Alice", GUIHost.Controls[indexOf("TextField", "username")].text);
		Assert.Equal("true", control("Remember Me").value);

		// Return on the name goes to the password; a second Return there logs in.
		run("type " + indexOf("PasswordField", "password") + " pw", "type " + indexOf("TextField", "username") + " Alice", "key Return", "key Return", "frames 2");
		Assert.NotNull(control("Solo Mode"));
	}

	[Fact]
	public void loginGivesThePlayerViewBackWhenItsScreenHasSlidOut()
	{
		// A GameObject tagged Player is made before login; login must leave it active and put it
		// at a height of 300.
		GameObject view = new GameObject("view");
		view.tag = "Player";
		login();
		Assert.True(view.activeSelf);
		Assert.Equal(300, view.transform.position.y);
	}

	[Fact]
	public void everyMainMenuScreenIsReachedByClick()
	{
		login();
		// Each screen is left with Done or Back before the next one is opened, so the return paths
		// are clicked too.
		run("click Settings", "click Graphics", "frames 1");
		Assert.True(shows("Graphic Options"));
		run("click Advanced", "frames 1");
		Assert.True(shows("Advanced Graphics Options"));
		run("click Done", "click Done", "click Audio", "frames 1");
		Assert.True(shows("Audio Options"));
		run("click Done", "click Key Bindings", "frames 1");
		Assert.NotNull(control("Move Forward"));
		run("click Done", "click Back", "click Multiplayer", "frames 1");
		Assert.NotNull(control("Direct Connect"));
		run("click Back", "click Delete World", "frames 1");
		Assert.True(shows("Delete Worlds"));
		run("click Back", "click Solo Mode", "frames 1");
		Assert.True(shows("Create New World"));
	}

	[Fact]
	public void backquoteOpensTheConsoleWhereHelpListsCommandsAndFovResetGives85()
	{
		login();
		run("key BackQuote");
		// "/?" lists the commands, and resetprefs must be among them.
		console("/?");
		Assert.True(shows("resetprefs"));
		console("fov 100");
		// fov is first set to 100 so the reset has something to undo; the reset must report 85
		// along with the iron and scope values.
		console("fov reset");
		Assert.True(shows("fov 85  iron=60  scope=40"));
	}

	[Fact]
	public void fparmsHidesTheFirstPersonArmsAndShowsThemAgain()
	{
		login();
		run("key BackQuote");
		console("fparms");
		Assert.True(shows("FP arms False"));
		// The arms camera is checked only after a frame has run.
		run("frames 1");
		Assert.False(FPArmsManager.Instance.ArmsCamera.enabled);
		console("fparms");
		run("frames 1");
		Assert.True(FPArmsManager.Instance.ArmsCamera.enabled);
	}

	[Fact]
	public void twoScreenshotsInOneMinuteKeepTheirOwnFiles()
	{
		login();
		run("key Print");
		Thread.Sleep(1100); // the name holds the clock's time
		run("key Print");
		// Two files must exist, so the second name differs from the first although both fall in
		// the same minute.
		Assert.Equal(2, Directory.GetFiles(Path.Combine(dataDir, "ScreenShots")).Length);
	}

	[Fact]
	public void directConnectFieldRefusesTheCharactersItWasToldTo()
	{
		login();
		run("click Multiplayer", "click Direct Connect", "frames 1");
		// A backquote is typed among the digits, and the field must drop it.
		run("type " + first("TextField").index + " 10.0.0`.1");
		Assert.Equal("10.0.0.1", first("TextField").text);
		// An Ok message after the text dialog shows no text box of its own.
		run("click Cancel", "click Server List", "click Join", "frames 1");
		Assert.True(shows("You must select a server."));
		Assert.False(shows("IP or Domain Name"));
	}

	[Fact]
	public void rebindingAKeyClicksAndStaysBoundInANewScene()
	{
		login();
		// The wait lets the Key Bindings button's own click sound end.
		run("click Settings", "click Key Bindings", "wait 2");
		run("click " + (control("Move Forward").index + 1));
		Assert.True(AudioController.IsPlaying("menu_click"));
		run("key F7");
		Assert.Equal("F7", GUIHost.Controls[control("Move Forward").index + 1].text);

		restart();
		login();
		run("click Settings", "click Key Bindings", "frames 1");
		// Checked in a fresh scene, so F7 must have been stored and not only held in memory.
		Assert.Equal("F7", GUIHost.Controls[control("Move Forward").index + 1].text);
	}

	[Fact]
	public void chosenQualityAndVolumeAreInForceAfterARestartAndResetGivesFast()
	{
		login();
		run("click Settings", "click Graphics", "click Good", "click Done", "click Audio", "frames 1");
		// The slider is set to 0.65; after restart the audio controller's private static
		// globalVolume is read by reflection.
		run("slide " + first("Slider").index + " 0.65", "click Done");
		restart();
		run("frames 3");
		Assert.Equal("Good", QualitySettings.names[QualitySettings.GetQualityLevel()]);
		Assert.Equal(0.65f, (float)typeof(AudioController).GetField("globalVolume", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));
		login();
		run("click Settings", "click Graphics", "frames 1");
		Assert.True(shows("Quality: Good"));
		run("click Reset");
		// Reset must return the quality level to Fast.
		Assert.Equal("Fast", QualitySettings.names[QualitySettings.GetQualityLevel()]);
	}

	[Fact]
	public void theFadeAfterLoadingTakesItsFiveSeconds()
	{
		login();
		// As the loading screen hands over to the game.
		CameraFade.thisInstance.SetScreenOverlayColor(Color.white);
		// The fade runs from opaque white to clear over 5 s, so the overlay must still show at 4 s
		// and be gone by 6 s.
		CameraFade.thisInstance.StartFade(new Color(1, 1, 1, 0), 5);
		run("wait 4");
		Assert.True(CameraFade.visible);
		run("wait 2");
		Assert.False(CameraFade.visible);
	}

	[Fact]
	public void advancedGraphicsInGameFreesTheCursor()
	{
		enterSoloWorld();
		run("key Escape", "click Settings", "click Graphics", "click Advanced", "frames 1");
		Assert.True(shows("Advanced Graphics Options"));
		// Opening these options from inside a world must unlock the cursor.
		Assert.False(Screen.lockCursor);
	}

	[Fact]
	public void movingFarFromTheOriginShowsLoadingBeforeTheShift()
	{
		enterSoloWorld();
		TDLPlayer player = LocalPlayerManager.p.tdlPlayer;
		// The player is moved 1500 units along x, and its avatar's client position is moved as
		// well.
		WorldPosition far = player.wp + new Vector3(1500, 0, 0);
		player.setPlayerPosition(far);
		player.avatar.transform.position = far.toClient();
		run("frames 1");
		// Loading must show on the first frame and be gone on the next.
		Assert.True(shows("Loading..."));
		run("frames 1");
		Assert.False(shows("Loading..."));
	}

	[Fact]
	public void nearScanLetsGoOfPartsFourBlocksWest()
	{
		enterSoloWorld();
		ScenarioBlock own = LocalPlayerManager.p.tdlPlayer.ownerBlock;
		WorldObject left = new WorldObject();
		left.avatar = new GameObject("left behind");
		// A bare WorldObject with an avatar is put among the near small parts of the block four to
		// the west; after 2 s its avatar must have been cleared.
		Scenario.Singleton.findOrCreateScenarioBlock(own.m_x - 4, own.m_z).nearSmallParts[0, 0].Add(left);
		run("wait 2");
		Assert.Null(left.avatar);
	}

	[Fact]
	public void disconnectInSoloLeavesTheWorldForTheMainMenu()
	{
		enterSoloWorld();
		WorldObject old = WorldObject.all.Values.First(o => !o.isPlayer);
		run("key Escape", "click Disconnect", "frames 1");
		Assert.NotNull(control("Solo Mode"));
		Assert.False(TheDeadLinger.tdl.isInGame);
		// The non-player object picked before Disconnect must no longer be found by its uid.
		Assert.Null(WorldObject.findWorldObjectByUid(old.uid));

		// In a second world, the player left behind is collected without dropping the new one.
		enterSoloWorld("second", "seed2");
		// Forcing a collection and running finalizers checks that cleanup of the player left
		// behind does not remove the new player from the players table.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		TDLPlayer player = LocalPlayerManager.p.tdlPlayer;
		Assert.Same(player, TheDeadLinger.tdl.players[player.uid]);
	}

	[Fact]
	public void disconnectStopsTheServerInsteadOfQuitting()
	{
		login();
		run("click Multiplayer", "click Host Game", "frames 1");
		int nameField = first("TextField").index;
		// The seed field is taken to be two controls after the name field.
		run("type " + nameField + " hosted", "type " + (nameField + 2) + " seed1", "click Create");
		// Allows up to 6000 frames for the hosted world to show the local player.
		for (int i = 0; i < 6000 && (LocalPlayerManager.p.tdlPlayer == null || !LocalPlayerManager.p.tdlPlayer.inGameVisible); i++)
			run("frames 1");
		Assert.Equal(NetworkPeerType.Server, Network.peerType);
		run("key Escape", "click Disconnect", "frames 1");
		// Disconnect as the server must end in the disconnected state without asking the
		// application to quit.
		Assert.False(Application.quitRequested);
		Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
	}
}
