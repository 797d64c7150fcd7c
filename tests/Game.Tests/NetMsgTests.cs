using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The network messages: each is prepped as the sender does, and the first idx bytes of xmitData go
/// to NetMsg.routeTakePacket as the receiver gets them, with a NetworkMessageInfo naming the sender.
/// The last two tests join worlds hosted by a second game process.
/// </summary>
public class NetMsgTests : SceneTest
{
	static readonly NetworkPlayer bob = new NetworkPlayer(3, "4242", "127.0.0.1", 40000);

	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }

	static NetworkMessageInfo from(NetworkPlayer sender)
	{
		NetworkMessageInfo info = new NetworkMessageInfo();
		info.m_Sender = sender;
		info.m_TimeStamp = Network.time;
		return info;
	}

	// What TheDeadLinger.sendRPC ships and TheDeadLinger.r hands on.
	static void deliver(NetMsg m, NetworkPlayer sender)
	{
		m.prepPacket();
		byte[] packet = new byte[m.idx];
		Array.Copy(NetMsg.xmitData, packet, m.idx);
		NetMsg.routeTakePacket(packet, from(sender));
	}

	void enterWorld(string seed = "seed1")
	{
		enterSoloWorld("networld", seed);
		Assert.NotNull(player);
	}

	// The player stands by the nearest building until the building has its avatar.
	Building nearBuilding()
	{
		Building b = WorldObject.all.Values.OfType<Building>().OrderBy(o => o.wp.distTo(player.wp)).First();
		WorldPosition w = new WorldPosition(b.wp.x + 15, b.wp.y, b.wp.z);
		player.setPlayerPosition(w);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
		player.avatar.transform.position = w.toClient();
		for (int i = 0; i < 600 && !b.avatar; i++)
			run("frames 1");
		run("frames 2");
		Assert.True(b.avatar);
		return b;
	}

	// Corn in the backpack at (3, 2).
	static PlayerInventory cornInventory()
	{
		PlayerInventory inv = new PlayerInventory();
		PlayerInventoryItem item = new PlayerInventoryItem();
		item.entityName = "item_food_corn";
		item.entity = Entity.GetEntityByName(item.entityName);
		item.lootEntry = LootTable.loots[item.entityName];
		item.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
		item.backpackXIdx = 3;
		item.backpackYIdx = 2;
		inv.AddItemRaw(item);
		return inv;
	}

	static bool holdsCorn(PlayerInventory inv)
	{
		foreach (PlayerInventoryItem i in inv) {
			if (i.entityName == "item_food_corn" && i.backpackXIdx == 3 && i.backpackYIdx == 2)
				return true;
		}
		return false;
	}

	Moveable spawnBoard()
	{
		return (Moveable)spawn("item_wood_board_1", player.wp + new Vector3(2, 1, 2));
	}

	[Fact]
	public void loginMakesThePlayerOfTheSenderAndItsInventoryIsKeptOnTheServer()
	{
		enterWorld();
		Network.InitializeServer(4, 0, false);
		run("frames 1");

		deliver(new LoginNetMsg(77, "bob"), bob);
		TDLPlayer p = TheDeadLinger.tdl.playersByNetworkGuid[bob.guid];
		Assert.Equal("bob", p.gamerTag);
		Assert.Equal(77UL, p.SteamGamerUid);
		Assert.True(p.netPlayer == bob);
		Assert.Same(p, WorldObject.findWorldObjectByUid(p.uid));
		Assert.Same(p, TheDeadLinger.tdl.players[p.uid]);
		Assert.NotNull(p.ownerBlock);

		// The client sends its inventory; the server keeps it in that Steam user's file.
		deliver(new InventoryNetMsg(cornInventory()), bob);
		Assert.True(holdsCorn(new PlayerInventory(77UL)));
	}

	[Fact]
	public void theClientAdoptsTheSentInventoryAndMakesItsPlayerFromTheLoginAck()
	{
		login();
		NetworkPlayer server = new NetworkPlayer(0, "99", "127.0.0.1", TDLNetScript.SERVER_PORT);

		deliver(new InventoryNetMsg(cornInventory()), server);
		Assert.True(holdsCorn(LocalPlayerManager.p.inventory));

		WorldPosition spawn = new WorldPosition(310, 90, 320);
		deliver(new LoginAckNetMsg(555, spawn), server);
		Assert.Equal(555, player.uid);
		Assert.True(player.isLocalPlayer);
		Assert.Equal(spawn.x, player.wp.x, 3);
		Assert.Equal(spawn.z, player.wp.z, 3);
		Assert.True(holdsCorn(LocalPlayerManager.p.inventory));
	}

	[Fact]
	public void aRemotePlayerAppearsFromItsUpdatesMovesAndIsRemovedWhenItLeaves()
	{
		enterWorld();
		// What the sender knows of its player, at two places.
		WorldPosition a = player.wp + new Vector3(20, 0, 0);
		WorldPosition b = player.wp + new Vector3(20, 0, 40);
		TDLPlayer sent = new TDLPlayer("player", 4711, a, Quaternion.identity, "bob");
		sent.setState(TDLPlayer.ePlayerState.ePlayerState_Controlled);
		PlayerUpdateNetMsg first = new PlayerUpdateNetMsg(sent);
		sent.wp = b;
		PlayerUpdateNetMsg second = new PlayerUpdateNetMsg(sent);
		WorldObject.removeFromWorld(sent);
		Assert.Null(WorldObject.findWorldObjectByUid(4711));

		int received = PlayerUpdateNetMsg.PlayerUpdateNetMsgReceiveCount;
		deliver(first, bob);
		TDLPlayer p = WorldObject.findWorldObjectByUid(4711) as TDLPlayer;
		Assert.NotNull(p);
		Assert.False(p.isLocalPlayer);
		Assert.True(p.netPlayer == bob);
		Assert.Equal(a.x, p.wp.x, 3);
		Assert.True(p.attackable);	// its state came too, so zombies here may attack it

		deliver(second, bob);
		for (int i = 0; i < 60 && p.wp.distTo(b) > 1; i++)
			run("frames 1");
		Assert.InRange(p.wp.distTo(b), 0, 1);
		Assert.Equal(received + 2, PlayerUpdateNetMsg.PlayerUpdateNetMsgReceiveCount);

		deliver(new LeaveNetMsg(p), bob);
		Assert.Null(WorldObject.findWorldObjectByUid(4711));
		Assert.False(TheDeadLinger.tdl.players.ContainsKey(4711));
	}

	[Fact]
	public void aChatLineShowsWithTheSendersName()
	{
		enterWorld();
		run("frames 2");
		deliver(new ChatNetMsg(eChatChannel.eChatChannel_Global, "bob", "anyone near the silo?"), bob);
		run("frames 1");
		Assert.True(shows("bob: anyone near the silo?"));
	}

	[Fact]
	public void damageFromTheNetworkIsTakenByTheVictim()
	{
		enterWorld();
		Zombie z = WorldObject.all.Values.OfType<Zombie>().First();
		float before = player.hitPoints;
		deliver(new TakeDamageNetMsg(z.uid, player.uid, 10, 0, eDamageType.eDamageType_Blunt), bob);
		Assert.Equal(before - 10, player.hitPoints, 3);
	}

	[Fact]
	public void ownershipAndNailingApplyToTheObject()
	{
		enterWorld();
		Moveable m = spawnBoard();

		deliver(new OwnershipNetMsg(m.uid, 4711), bob);
		Assert.Equal(4711, m.ownerPlayer);

		// The sender nailed it a little further on.
		Vector3 home = m.avatar.transform.position;
		m.avatar.transform.position = home + new Vector3(1, 0, 0);
		m.isNailed = true;
		NailInPlaceNetMsg nailed = new NailInPlaceNetMsg(m);
		m.avatar.transform.position = home;
		m.isNailed = false;
		deliver(nailed, bob);
		Assert.True(m.isNailed);
		Assert.True(m.avatar.rigidbody.isKinematic);
		Assert.Equal(home.x + 1, m.avatar.transform.position.x, 3);
		Assert.Equal(home.x + 1, (float)(m.wp.toClient().x), 3);
	}

	[Fact]
	public void aChunkSendsThePlayerControllerAsARemotePlayer()
	{
		enterWorld();
		ScenarioBlock b = player.ownerBlock;
		new WorldNearContentChunkNetMsg(b.m_x, b.m_z, player.entity.entityName, true, 0, 1).prepPacket();
		// The entity's word follows the message id and the block's two shorts.
		Assert.Equal(Vocabulary.findWord("player"), (NetMsg.xmitData[5] << 8) | NetMsg.xmitData[6]);
	}

	[Fact]
	public void aDeletedObjectLeavesTheWorld()
	{
		enterWorld();
		Moveable m = spawnBoard();
		deliver(new DeleteWorldObjectNetMsg(m.uid), bob);
		Assert.Null(WorldObject.findWorldObjectByUid(m.uid));
	}

	[Fact]
	public void aChoppedTreeIsCutDownOnTheReceiver()
	{
		enterWorld("forest1");
		ScenarioBlock sb = null;
		TreeRec rec = null;
		foreach (ScenarioBlock s in Scenario.Singleton.blocks.Values) {
			if (s.treeList == null)
				continue;
			rec = s.treeList.Cast<List<TreeRec>>().Where(l => l != null).SelectMany(l => l).FirstOrDefault();
			if (rec != null) {
				sb = s;
				break;
			}
		}
		Assert.NotNull(rec);
		sb.treesNeedFlush = false;
		deliver(new TreeChopNetMsg(rec.truid), bob);
		Assert.DoesNotContain(rec, sb.treeList.Cast<List<TreeRec>>().Where(l => l != null).SelectMany(l => l));
		Assert.True(sb.treesNeedFlush);
	}

	[Fact]
	public void aDoorSwingsAndAWindowAndABlindBreakOnTheReceiver()
	{
		enterWorld();
		Building b = nearBuilding();

		DoorCollisionHandler door = b.avatar.GetComponentInChildren<DoorCollisionHandler>();
		deliver(new DoorUpdateNetMsg(b.uid, 0, 75, false), bob);
		Assert.Equal(75, door.hingeAngle, 3);
		Assert.False(door.doorLatched);
		// A packet during a local swing takes over from it.
		door.setTargetHingeAngle(door.closeAngle);
		run("frames 2");
		deliver(new DoorUpdateNetMsg(b.uid, 0, 40, false), bob);
		run("wait 1");
		Assert.Equal(40, door.hingeAngle, 3);

		ReplaceableCollisionHandler window = b.avatar.transform.Find("window").GetComponent<ReplaceableCollisionHandler>();
		ReplaceableCollisionHandler blinds = b.avatar.transform.Find("blinds").GetComponent<ReplaceableCollisionHandler>();
		deliver(new WindowBreakNetMsg(WorldPosition.clientToWorld(window.transform.position), eWindowBreakType.eWindowBreakType_Window), bob);
		Assert.Equal(0, window.hitPoints);
		Assert.False(window.collider.enabled);
		Assert.True(blinds.hitPoints > 0);

		deliver(new WindowBreakNetMsg(WorldPosition.clientToWorld(blinds.transform.position), eWindowBreakType.eWindowBreakType_Blind), bob);
		Assert.Equal(0, blinds.hitPoints);
	}

	[Fact]
	public void theHostsWeatherIsTaken()
	{
		login();
		NetworkPlayer server = new NetworkPlayer(0, "99", "127.0.0.1", TDLNetScript.SERVER_PORT);
		eWeatherStyle other = Enum.GetValues(typeof(eWeatherStyle)).Cast<eWeatherStyle>().First(s => s != UniStormWeatherSystem_C.Instance.weatherForecaster);
		deliver(new WeatherUpdateNetMsg(0.8f, other), server);
		Assert.Equal(0.8f, UniStormWeatherSystem_C.Instance.startTime, 3);
		Assert.Equal(other, UniStormWeatherSystem_C.Instance.weatherForecaster);
	}

	// ---- two processes: a host started from the built Host.dll, this scene joins it ----

	sealed class HostProcess : IDisposable
	{
		readonly Process proc;
		readonly List<string> lines = new List<string>();
		int acks;

		public HostProcess(string dataDir, string workDir)
		{
			string hostDll = typeof(HostScene).Assembly.Location;
			ProcessStartInfo psi = new ProcessStartInfo("dotnet", "\"" + hostDll + "\"");
			psi.WorkingDirectory = workDir;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			psi.UseShellExecute = false;
			psi.Environment["GAME_DATA_DIR"] = dataDir;
			psi.Environment["STEAM_ID"] = "7";
			psi.Environment["STEAM_NAME"] = "hostess";
			proc = Process.Start(psi);
			Thread reader = new Thread(() => {
				string l;
				while ((l = proc.StandardOutput.ReadLine()) != null) {
					lock (lines) {
						lines.Add(l);
						if (l.StartsWith("commands:"))
							acks++;
						Monitor.PulseAll(lines);
					}
				}
			});
			reader.IsBackground = true;
			reader.Start();
		}

		// Sends the commands and waits until the host has run them (an unknown command answers with
		// the command list).
		public void run(params string[] commands)
		{
			int want;
			lock (lines)
				want = acks + 1;
			foreach (string c in commands)
				proc.StandardInput.WriteLine(c);
			proc.StandardInput.WriteLine("?");
			proc.StandardInput.Flush();
			DateTime end = DateTime.Now.AddSeconds(10);
			lock (lines) {
				while (acks < want && DateTime.Now < end && !proc.HasExited)
					Monitor.Wait(lines, 200);
			}
		}

		public string[] output()
		{
			lock (lines)
				return lines.ToArray();
		}

		// The index of the last drawn control of that kind and name, from a fresh screen.
		public int control(string kindAndName)
		{
			int from = output().Length;
			run("screen");
			string l = output().Skip(from).Last(x => x.Contains(" " + kindAndName + " "));
			return int.Parse(l.Substring(1, l.IndexOf(' ') - 1));
		}

		// Pause menu > Disconnect, pressing Escape until the game opens the menu (once the player
		// has control, after the 5 s fade that follows loading).
		public void disconnect()
		{
			for (int i = 0; i < 240; i++) {
				int from = output().Length;
				run("screen");
				if (output().Skip(from).Any(l => l.Contains("Button \"Disconnect\"")))
					break;
				run("key Escape");
			}
			run("click Disconnect");
		}

		public void Dispose()
		{
			if (!proc.HasExited)
				proc.Kill(true);
			proc.WaitForExit(5000);
			proc.Dispose();
		}
	}

	DateTime giveUp = DateTime.Now.AddSeconds(180);

	HostProcess startHost()
	{
		string hostData = Path.Combine(dataDir, "host");
		Directory.CreateDirectory(hostData);
		HostProcess host = new HostProcess(hostData, Directory.GetCurrentDirectory());
		host.run("frames 3", "click Login", "frames 2");
		return host;
	}

	// The host: Multiplayer -> Host Game -> a new world, listed once its server is up; its name.
	string hostWorld(HostProcess host, string seed)
	{
		string worldName = "net" + Guid.NewGuid().ToString("N").Substring(0, 8);
		host.run("click Multiplayer", "click Host Game", "frames 2");
		int from = host.output().Length;
		host.run("screen");
		int[] fields = host.output().Skip(from).Where(l => l.Contains(" TextField ")).Select(l => int.Parse(l.Substring(1, l.IndexOf(' ') - 1))).ToArray();
		host.run("type " + fields[0] + " " + worldName, "type " + fields[1] + " " + seed, "click Create");
		bool listed = false;
		for (int i = 0; i < 100 && !listed && DateTime.Now < giveUp; i++) {
			host.run("frames 3");
			MasterServer.RequestHostList(TDLNetScript.UnityGameType);
			listed = MasterServer.PollHostList().Any(h => h.gameName == worldName);
		}
		Assert.True(listed, "the host did not start its server:\n" + string.Join("\n", host.output().Where(l => !l.StartsWith("commands:"))));
		return worldName;
	}

	// This scene, from the Multiplayer menu: Server List -> that world -> Join.
	void join(HostProcess host, string worldName)
	{
		run("click Server List", "frames 1", "click " + worldName, "click Join");
		waitUntilJoined(host);
	}

	// Both sides run frames in turn until this scene's player stands in the host's world.
	void waitUntilJoined(HostProcess host)
	{
		for (int i = 0; i < 60 * 20 && (!Network.isClient || player == null || LoadingScreen.visible) && DateTime.Now < giveUp; i++) {
			host.run("frames 2");
			run("frames 1");
		}
		Assert.True(Network.isClient);
		Assert.NotNull(player);
		Assert.False(LoadingScreen.visible);
	}

	[Fact]
	public void aSecondProcessHostsAWorldAndThisOneJoinsItByName()
	{
		using (HostProcess host = startHost()) {
			hostWorld(host, "seed1");
			login();
			// Direct Connect to a name that does not resolve fails, though a server runs here; by
			// the name of this machine it joins.
			run("click Multiplayer", "click Direct Connect", "frames 1");
			run("type " + GUIHost.Controls.First(c => c.kind == "TextField").index + " nosuchhost.invalid", "click Ok");
			while (!shows("Failed to connect") && DateTime.Now < giveUp)
				run("frames 1");
			Assert.True(shows("Failed to connect"));
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);

			run("click Ok", "click Direct Connect", "frames 1");
			run("type " + GUIHost.Controls.First(c => c.kind == "TextField").index + " localhost", "click Ok");
			waitUntilJoined(host);
			ScenarioBlock under = Scenario.Singleton.findScenarioBlock(player.wp);
			Assert.NotNull(under);
			Assert.True(under.isBlockStateGreaterThanOrEqualTo(eScenarioBlockState.SBST_TerrainVaild));
			// This side builds its blocks from the host's seed.
			Assert.Equal("seed1", Scenario.Singleton.seedString);

			// A chat line typed on the host shows here.
			host.run("key T");
			host.run("type " + host.control("TextField chatinput") + " hello from the host", "key Return");
			for (int i = 0; i < 30 && !shows("hostess: hello from the host"); i++)
				run("frames 1");
			Assert.True(shows("hostess: hello from the host"));
		}
	}

	[Fact]
	public void leavingAServerDropsItsWorldAndAnotherServerIsJoined()
	{
		using (HostProcess host = startHost()) {
			string world = hostWorld(host, "seed1");
			login();
			run("click Multiplayer");
			join(host, world);
			WorldObject old = WorldObject.all.Values.First(o => !o.isPlayer);

			// The host stops its server. Its Bye closes this side's socket on the reader thread, and
			// this side's pause menu Disconnect comes before a frame hears of it.
			host.disconnect();
			TcpClient socket = ((NetworkConnection)((System.Collections.IList)typeof(Network).GetField("conns", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[0]).client;
			for (int i = 0; i < 100 && socket.Client != null; i++)
				Thread.Sleep(100);
			TDLNetScript.tdlNetScript.DisconnectFromServer();
			Assert.Equal(NetworkPeerType.Disconnected, Network.peerType);
			run("frames 1");
			Assert.True(shows("Disconnected from the server"));
			Assert.True(MainMenu.visible);
			Assert.Null(WorldObject.findWorldObjectByUid(old.uid));

			// The host leaves its world for the main menu and hosts another one; this side joins it.
			host.run("click Ok");
			host.disconnect();
			world = hostWorld(host, "seed2");
			run("click Ok", "click Multiplayer");
			join(host, world);
			Assert.Equal("seed2", Scenario.Singleton.seedString);
		}
	}
}
