using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The player, zombies and the inventory, in a solo world or a hosted one.
/// </summary>
public class ActorTests : SceneTest
{
	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }

	// Into a solo world, with the player in control.
	void enterWorld(string seed = "seed1")
	{
		enterSoloWorld("testworld", seed);
		for (int i = 0; i < 600 && player.PState != TDLPlayer.ePlayerState.ePlayerState_Controlled; i++)
			run("frames 1");
	}

	void moveTo(WorldPosition w)
	{
		player.setPlayerPosition(w);
		TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();
		player.avatar.transform.position = w.toClient();
	}

	// A zombie at w that faces along the given direction (away from the player, so it can't see him).
	ZombieGameObject spawnZombie(WorldPosition w, Vector3 facing)
	{
		Zombie z = (Zombie)ZombieContentGen.spawnZombie(RandomGenerator.Singleton, w, false);
		for (int i = 0; i < 300 && !z.avatar; i++)
			run("frames 1");
		run("frames 1");
		ZombieGameObject zgo = z.avatar.GetComponent<ZombieGameObject>();
		zgo.transform.rotation = zgo.desiredFacing = Quaternion.LookRotation(facing);
		return zgo;
	}

	// In a solo world, the player standing at (x, z) in the frame of the building nearest him, once it is built.
	Building besideNearestBuilding(float x, float z)
	{
		enterWorld();
		Building b = WorldObject.all.Values.OfType<Building>().OrderBy(o => o.wp.distTo(player.wp)).First();
		moveTo(new WorldPosition(b.wp, b.rot, x, 0, z, true).setAltitude(1));
		for (int i = 0; i < 600 && !b.avatar; i++)
			run("frames 1");
		run("wait 1");
		return b;
	}

	// What the carry key does with the object under the cursor.
	void carry(Moveable m)
	{
		LocalPlayerManager.p.cursorTargetMoveable = m;
		player.beginCarry();
	}

	PlayerInventoryItem putInBackpack(string entityName, int x, int y)
	{
		PlayerInventoryItem i = new PlayerInventoryItem();
		i.worldObjectUID = WorldObject.getNextUid();
		i.entityName = entityName;
		i.entity = Entity.GetEntityByName(entityName);
		i.lootEntry = LootTable.loots[entityName];
		i.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
		i.backpackXIdx = x;
		i.backpackYIdx = y;
		LocalPlayerManager.p.inventory.AddItem(i);
		return i;
	}

	[Fact]
	public void zombiesChaseAPlayerOnAPorchStraightOrByWaypoints()
	{
		enterWorld();
		Building b = WorldObject.all.Values.OfType<Building>().OrderBy(o => o.wp.distTo(player.wp)).First();
		moveTo(new WorldPosition(b.wp, b.rot, 0, 0, -2, true)); // inside, away from the doorway
		for (int i = 0; i < 600 && !b.avatar; i++)
			run("frames 1");
		run("wait 3");
		Assert.Equal(b.uid, player.currentBuildingUid);

		// On the porch: in the building's waypoint zone, not inside it.
		Bounds inner = b.avatar.transform.Find("bbox").GetComponent<Collider>().bounds;
		WorldPosition porch = WorldPosition.clientToWorld(inner.center + Vector3.right * (inner.extents.x + 1.25f)).setAltitude(0);
		moveTo(porch);
		run("wait 3");
		Assert.Equal(b.uid, player.currentBuildingWaypointZoneUid);
		Assert.True(player.isNotInBuilding);

		// One zombie outside, one inside the building; both turned away from the player.
		ZombieGameObject outside = spawnZombie((porch + Vector3.right * 4).setAltitude(0), Vector3.right);
		ZombieGameObject inside = spawnZombie(WorldPosition.clientToWorld(inner.center - Vector3.right * 2).setAltitude(0), -Vector3.right);
		eZedPathMode outsidePath = eZedPathMode.eZedPathMode_None, insidePath = eZedPathMode.eZedPathMode_None;
		foreach (ZombieGameObject z in new ZombieGameObject[] { outside, inside }) {
			z.targetPlayerHearingGained(player);
			z.forcePathModeRecalc();
		}
		for (int i = 0; i < 60 * 25 && (outsidePath == eZedPathMode.eZedPathMode_None || insidePath == eZedPathMode.eZedPathMode_None); i++) {
			run("frames 1");
			if (outsidePath == eZedPathMode.eZedPathMode_None)
				outsidePath = outside.pathMode;
			if (insidePath == eZedPathMode.eZedPathMode_None)
				insidePath = inside.pathMode;
		}
		Assert.Equal(eZedPathMode.eZedPathMode_StraightLine, outsidePath);
		Assert.Equal(eZedPathMode.eZedPathMode_Waypoints, insidePath);
	}

	[Fact]
	public void aPlayerBesideATurnedCabinIsInItsWaypointZoneOnly()
	{
		enterWorld();
		Building cabin = (Building)spawn("building_cabin", (player.wp + player.avatar.transform.forward * 20).setAltitude(0), 43);
		// 5.25 m out from the middle of its 8 x 8 m box, square to a wall: 1.25 m outside it, in the 9 x 9 m zone.
		moveTo(WorldPosition.clientToWorld(cabin.avatar.transform.position + cabin.avatar.transform.forward * 5.25f).setAltitude(0));
		run("wait 3");
		Assert.Equal(cabin.uid, player.currentBuildingWaypointZoneUid);
		Assert.Equal(0, player.currentBuildingUid);
	}

	[Fact]
	public void aZombieThatCantSeeThePlayerHearsHisShotsAndChases()
	{
		enterWorld();
		Vector3 back = -player.avatar.transform.forward;
		ZombieGameObject zombie = spawnZombie((player.wp + back * 10).setAltitude(1), back); // its controller's middle 1 m up
		PlayerInventoryItem pistol = putInBackpack("weapon_pistol", 0, 0);
		pistol.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT;
		pistol.ammo = new int[] { 30 };
		// A shot ahead every 2 s, while the zombie behind looks away from the player.
		for (int f = 0; f < 60 * 60 && zombie.targetPlayer == null; f++) {
			Vector3 away = zombie.transform.position - player.avatar.transform.position;
			zombie.transform.rotation = zombie.desiredFacing = Quaternion.LookRotation(new Vector3(away.x, 0, away.z));
			run(f % 120 == 0 ? "key Mouse0" : "frames 1");
		}
		Assert.Same(player, zombie.targetPlayer);
		Assert.False(zombie.canSeeTargetPlayer);
		double dist = zombie.zombieWorldObject.wp.distTo(player.wp);
		run("wait 3");
		Assert.True(zombie.zombieWorldObject.wp.distTo(player.wp) < dist - 1, "the zombie came no nearer than " + dist + " m");
	}

	[Fact]
	public void theStatsCountTheZombiesAfterOneDied()
	{
		enterWorld();
		ZombieGameObject zombie = spawnZombie((player.wp + Vector3.forward * 10).setAltitude(0), Vector3.forward);
		zombie.zombieWorldObject.takeDamage(1000, 0, eDamageType.eDamageType_Projectile, player);
		WorldObject.removeFromWorld(zombie.zombieWorldObject); // as the body is taken away 30 s later
		if (!DebugConsole.IsOpen)
			run("key BackQuote");
		run("type " + indexOf("TextField", "DebugConsoleEntryField") + " d_stats", "key Return");
		Assert.True(shows("Stats: World Objects"));
		Assert.True(shows(",  Zombies " + WorldObject.all.Values.OfType<Zombie>().Count() + ","));
	}

	[Fact]
	public void aCrateHitToExactlyNoHitPointsBreaksIntoItsBoardsOnce()
	{
		enterWorld();
		Moveable crate = (Moveable)spawn("prop_crate_wood", player.wp + Vector3.forward * 3);
		Func<int> boards = () => WorldObject.all.Values.Count(o => o.entity.entityName.StartsWith("item_wood_board"));
		int before = boards();
		for (int i = 0; i < 3; i++)
			crate.takeDamage(15, 0, eDamageType.eDamageType_Blunt, player, false);
		Assert.Equal(before + 2, boards());
	}

	[Fact]
	public void aZombieThatMeetsAClosedDoorBashesIt()
	{
		// Beside the building's front, level with its door and clear of its zones.
		Building b = besideNearestBuilding(8, 6);
		Transform building = b.avatar.transform;
		DoorCollisionHandler door = building.Find("doorway/door").GetComponent<DoorCollisionHandler>();

		// On the other side of the door, walking straight at the player.
		ZombieGameObject zombie = spawnZombie(new WorldPosition(b.wp, b.rot, -8, 0, 6, true).setAltitude(1), building.right);
		zombie.targetPlayerHearingGained(player);
		zombie.forcePathModeRecalc();
		bool bashed = false;
		for (int i = 0; i < 60 * 40 && door.hitPoints == 100; i++) {
			run("frames 1");
			bashed |= zombie.aiState == eAIState.Ais_AttackingDoorOrWindow;
		}
		Assert.True(bashed);
		Assert.True(door.hitPoints < 100);
		Assert.True(building.InverseTransformPoint(zombie.transform.position).x < 0, "the zombie went through the door");
	}

	[Fact]
	public void aKickedOpenDoorStaysSoWhenItsBuildingIsMadeAgain()
	{
		Building b = besideNearestBuilding(8, 6);
		DoorCollisionHandler door = b.avatar.GetComponentInChildren<DoorCollisionHandler>();
		door.takeImpact(door.transform.position, Vector3.zero, 1, 10); // latched: the kick only hurts it
		door.setTargetHingeAngle(door.openAngle);
		run("wait 1");
		b.DestroyGameObject();
		bool made = false;
		b.InstantiateGameObject(ref made);
		run("frames 2");
		door = b.avatar.GetComponentInChildren<DoorCollisionHandler>();
		Assert.Equal(90, door.hitPoints);
		Assert.Equal(door.openAngle, door.hingeAngle, 3);
	}

	[Fact]
	public void aZombieInAHouseStepsOverLootOnTheFloorToAPlayerBesideItAndStrikesHim()
	{
		// 5.25 m out from the middle of its 8 x 8 m box, square to a wall.
		Building b = besideNearestBuilding(5.25f, 0);

		// In the middle of the house, with a mask lying on the floor on its way to the player.
		spawn("clothing_mask_surgical", new WorldPosition(b.wp, b.rot, 2, 0, 0, true).setAltitude(0.5f));
		ZombieGameObject zombie = spawnZombie(new WorldPosition(b.wp, b.rot, 0, 0, 0, true).setAltitude(1), b.avatar.transform.right);
		zombie.targetPlayerHearingGained(player);
		zombie.forcePathModeRecalc();
		float health = player.hitPoints;
		bool struck = false;
		for (int i = 0; i < 60 * 40 && !(struck && player.hitPoints < health); i++) {
			run("frames 1");
			struck |= zombie.aiState == eAIState.Ais_Attacking;
		}
		Assert.True(struck, "the zombie stopped at " + zombie.zombieWorldObject.wp.distTo(player.wp) + " m, in " + zombie.aiState);
		Assert.True(player.hitPoints < health);
	}

	[Fact]
	public void zombieSendsItsStateHalfASecondAfterEachDecision()
	{
		enterWorld();
		foreach (Zombie z in WorldObject.all.Values.OfType<Zombie>().ToList())
			WorldObject.removeFromWorld(z);
		// 20 m away a zombie thinks every 0.3 s and decides every 0.25 s.
		Vector3 away = player.avatar.transform.forward;
		ZombieGameObject zombie = spawnZombie((player.wp + away * 20).setAltitude(0), away);
		// Its first tick and first decision come at random 5 to 20 s; a send before that first
		// decision is timed by it, so counting starts at the first send after it.
		for (int i = 0; i < 60 * 25 && (zombie.nextInterval > 1 || zombie.timeOfNextDecision > Time.time + 0.25f); i++)
			run("frames 1");
		int sends = ZombieGameObject.zombieSends;
		for (int i = 0; i < 60 * 25 && ZombieGameObject.zombieSends == sends; i++)
			run("frames 1");
		sends = ZombieGameObject.zombieSends;
		run("wait 6");
		Assert.InRange(ZombieGameObject.zombieSends - sends, 4, 9);
	}

	[Fact]
	public void zombieHitsHurtAPlayerWhoJoinedFromAnotherGame()
	{
		// This game hosts; a second game (the host program) joins it.
		login();
		run("click Multiplayer", "frames 2", "click Host Game", "frames 2");
		int nameField = GUIHost.Controls.First(c => c.kind == "TextField").index;
		run("type " + nameField + " hostworld", "type " + (nameField + 2) + " seed1", "click Create");
		for (int i = 0; i < 3000 && (LoadingScreen.visible || LocalPlayerManager.p.tdlPlayer == null); i++)
			run("frames 1");
		Assert.True(Network.isServer);

		ProcessStartInfo psi = new ProcessStartInfo("dotnet", typeof(Program).Assembly.Location);
		psi.WorkingDirectory = Directory.GetCurrentDirectory();
		psi.Environment["GAME_DATA_DIR"] = Path.Combine(dataDir, "visitor");
		psi.Environment["STEAM_ID"] = "22";
		psi.Environment["STEAM_NAME"] = "visitor";
		psi.RedirectStandardInput = true;
		psi.RedirectStandardOutput = true;
		using (Process visitorGame = Process.Start(psi)) {
			visitorGame.OutputDataReceived += (o, e) => { }; // read, so its output never blocks it
			visitorGame.BeginOutputReadLine();
			visitorGame.StandardInput.WriteLine("frames 3\nclick Login\nframes 2\nclick Multiplayer\nframes 2\nclick Direct Connect\nframes 2\nclick Ok");
			for (int i = 0; i < 300; i++)
				visitorGame.StandardInput.WriteLine("wait 1");
			visitorGame.StandardInput.Flush();
			try {
				Stopwatch clock = Stopwatch.StartNew();
				TDLPlayer visitor = null;
				while (visitor == null && clock.Elapsed.TotalSeconds < 60) {
					run("frames 1");
					visitor = TheDeadLinger.tdl.players.Values.FirstOrDefault(p => !p.isLocalPlayer);
				}
				Assert.NotNull(visitor);
				ZombieGameObject zombie = spawnZombie((player.wp + Vector3.forward * 3).setAltitude(0), Vector3.forward);
				// A zombie of this game strikes and bites the visitor until the visitor's game reports a death.
				while (!shows("visitor has died.") && clock.Elapsed.TotalSeconds < 120) {
					visitor.takeZombieAttack(zombie);
					run("wait 0.25");
					visitor.takeZombieBite(zombie);
					run("wait 0.25");
				}
				Assert.True(shows("visitor has died."));
			} finally {
				visitorGame.Kill();
			}
		}
	}

	[Fact]
	public void starvedPlayerRespawnsAndTheScreenFadesBackIn()
	{
		enterWorld();
		player.hungerZeroToOne = 0.0001f;
		run("wait 1");
		Assert.Equal(TDLPlayer.ePlayerState.ePlayerState_Dying, player.PState);
		run("wait 25");
		Assert.Equal(TDLPlayer.ePlayerState.ePlayerState_Controlled, player.PState);
		Assert.False(CameraFade.visible);
		Assert.Equal(100f, player.hitPoints);
	}

	[Fact]
	public void healthRegrowsOnlySixSecondsAfterTheLastHit()
	{
		enterWorld();
		player.takeDamage(20, 0, eDamageType.eDamageType_EmptyHand, player, false);
		run("wait 4");
		Assert.Equal(80f, player.hitPoints);
		run("wait 4");
		Assert.True(player.hitPoints > 80f);
	}

	[Fact]
	public void carriedObjectsAreDroppedTossedAndPutInHand()
	{
		enterWorld();
		run("wait 2"); // standing, not falling
		Vector3 look = LocalPlayerManager.p.localCamera.transform.forward;
		Moveable plank = (Moveable)spawn("item_wood_board_1", player.wp + look * 2);
		carry(plank);
		run("frames 10");
		float held = plank.avatar.transform.position.y;
		player.endCarry(false);
		run("frames 10");
		Vector3 v = plank.avatar.rigidbody.velocity;
		Assert.True(new Vector2(v.x, v.z).magnitude < 0.01f, "a dropped plank falls straight down, moving " + v);
		Assert.True(plank.avatar.transform.position.y < held - 0.1f, "a dropped plank hangs at " + held);

		carry(plank);
		player.endCarry(true);
		run("frames 10");
		v = plank.avatar.rigidbody.velocity;
		Assert.True(Vector3.Dot(v, look) > 1f, "a tossed plank flies off, moving " + v);

		// The spring's joint is gone (as when it breaks): the next carry makes a new one.
		UnityEngine.Object.Destroy(TDLCarryObjectSpringScript.Instance.GetComponent<SpringJoint>());
		run("frames 1");
		carry(plank);
		Assert.True(player.isCarrying);
		Assert.Same(plank.avatar.rigidbody, TDLCarryObjectSpringScript.Instance.GetComponent<SpringJoint>().connectedBody);
		player.endCarry();

		// An axe taken while carried goes to the hand, and the carry ends.
		BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] = null;
		Moveable axe = (Moveable)spawn("weapon_fireaxe", player.wp + look * 2);
		carry(axe);
		player.takeInventoryTarget();
		Assert.Equal("weapon_fireaxe", BackpackPopupDialog.sets[BackpackPopupDialog.activeSet].entityName);
		Assert.False(player.isCarrying);
		Assert.Null(TDLCarryObjectSpringScript.Instance.GetComponent<SpringJoint>().connectedBody);
	}

	[Fact]
	public void backpackItemsStayInsideTheirSectionOfTheGrid()
	{
		enterWorld();
		PlayerInventory inv = LocalPlayerManager.p.inventory;
		PlayerInventoryItem large = putInBackpack("item_backpack_large", 0, 0);
		large.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_BACKPACK;
		BackpackPopupDialog.checkEquippedBackpack();
		PlayerInventoryItem medium = putInBackpack("item_backpack_medium", 0, 0);

		// A 2x2 jacket reaching from column 2 into column 3 keeps the pack on; one in rows 4-7
		// doesn't stop a swap for a pack that keeps those rows.
		PlayerInventoryItem jacket = putInBackpack("clothing_jacket_leather", 2, 0);
		Assert.False(inv.canChangeBackpack(null, large));
		jacket.backpackXIdx = 5;
		jacket.backpackYIdx = 5;
		Assert.True(inv.canChangeBackpack(medium, large));
		// An item whose entity is no longer in the loot table blocks no cell, here or below.
		PlayerInventoryItem gone = new PlayerInventoryItem();
		gone.worldObjectUID = WorldObject.getNextUid();
		gone.entityName = "item_retired";
		gone.inSlot = eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK;
		inv.AddItem(gone);
		Assert.True(inv.canChangeBackpack(medium, large));
		run("key B");
		Assert.NotNull(control("Close"));
		run("key B");
		inv.RemoveItem(jacket);
		inv.RemoveItem(medium);

		// Planks fill rows 0-2: a pistol (1x2) doesn't fit in row 3, across the row 4 boundary.
		for (int x = 0; x < 10; x++)
			putInBackpack("item_wood_board_1", x, 0);
		int px, py;
		Assert.True(inv.findFit(LootTable.loots["weapon_pistol"], out px, out py));
		Assert.Equal(4, py);
		// Nor is it taken for a round when a gun is reloaded.
		PlayerInventoryItem pistol = putInBackpack("weapon_pistol", px, py);
		pistol.ammo = new int[1];
		Assert.False(inv.reload(pistol, true));
	}

	[Fact]
	public void animationChoiceWorksForAnyWorldSeed()
	{
		enterWorld("zombie"); // this seed read as an int is negative
		// A kick gets a choice of animations; picking one must not depend on the seed's sign.
		int pick = player.uid + (int)Scenario.Singleton.seed;
		int n = 2;
		while (pick % n == 0)
			n++;
		AnimationChoices kick = player.moveStyleToChoices[eMovementStyle.eMovementStyle_L_Kick];
		for (int i = 1; i < n; i++)
			kick.choices.Add(new AnimationChoice("kick" + i, 30 + i));
		run("key F");
		int state = FPArmsManager.Instance.GetComponent<Animator>().GetInteger("DesiredStateInt");
		Assert.Contains(state, kick.choices.Select(c => c.mecanimStateNumber));
	}
}
