/*
 * Tests that boot the game through the base scene, step into a solo world and drive the local
 * player with host commands (keys, mouse counts, frames and seconds of play), then check the
 * motor, the camera, the backpack screen's control texts, carrying, reloading and the saved
 * inventory. Most tests start with enterWorld and put items straight into the inventory with add,
 * skipping the pickup path. The last few tests build bare objects with item and check the rules
 * without a world. The shortcut properties read the static managers on each access, so after
 * restart() they reach the new scene's objects.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The local player's parts in a solo world, driven as a player drives them: the motor, the mouse
/// look, the backpack screen, the Grab key and the inventory file; then the inventory rules.
/// </summary>
public class PlayerTests : SceneTest
{
	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }
	Transform rig { get { return TDLCharacterMotor.GlobalTDLPlayerControllerGameObject.transform; } }
	TDLCharacterMotor motor { get { return rig.GetComponent<TDLCharacterMotor>(); } }
	PlayerInventory inventory { get { return LocalPlayerManager.p.inventory; } }

	// Into a solo world, standing on the ground with the controls.
	void enterWorld()
	{
		enterSoloWorld();
		// Waits at most 600 frames for the player to be controlled and grounded; on timeout the
		// loop just ends and the test's own asserts fail.
		for (int i = 0; i < 600 && !(player.PState == TDLPlayer.ePlayerState.ePlayerState_Controlled && motor.grounded); i++)
			run("frames 1");
	}

	/// <summary>
	/// The coordinates readout is the first control whose text starts with "X:"; First throws if
	/// none is shown.
	/// </summary>
	string hud { get { return GUIHost.Controls.First(c => c.text != null && c.text.StartsWith("X:")).text; } }

	/// <summary>
	/// The rig's position is in client space, so it is turned into a world position before the
	/// terrain altitude is looked up.
	/// </summary>
	float groundUnderPlayer { get { return Scenario.Singleton.altitudeAt(WorldPosition.clientToWorld(rig.position)); } }

	// The mouse moved up (positive) or down by that many degrees of pitch.
	void pitchUp(float degrees)
	{
		// The mouse command takes counts, so degrees are divided by the sensitivity: were
		// sensitivityY 2, pitchUp(-30) would send "mouse 0 -15". The invariant culture keeps a
		// decimal point in the command text.
		run("mouse 0 " + (degrees / TDLMouseLook.Instance.sensitivityY).ToString(System.Globalization.CultureInfo.InvariantCulture));
	}

	/// <summary>
	/// Builds an item without adding it or giving it a world uid, as the rule tests at the end
	/// need.
	/// </summary>
	PlayerInventoryItem item(string entityName, eEquipmentSlotType slot, int x = 0, int y = 0)
	{
		PlayerInventoryItem i = new PlayerInventoryItem();
		i.entityName = entityName;
		i.entity = Entity.GetEntityByName(entityName);
		i.lootEntry = LootTable.loots[entityName];
		i.inSlot = slot;
		i.backpackXIdx = x;
		i.backpackYIdx = y;
		return i;
	}

	PlayerInventoryItem add(string entityName, eEquipmentSlotType slot, int x = 0, int y = 0)
	{
		PlayerInventoryItem i = item(entityName, slot, x, y);
		// A fresh uid so each added item counts as a distinct object.
		i.worldObjectUID = WorldObject.getNextUid();
		inventory.AddItem(i);
		return i;
	}

	[Fact]
	public void holdingWWalksForwardOnTheGroundAndTheHudCoordinatesChange()
	{
		enterWorld();
		player.godMode = true; // the walk may pass zombies
		Vector3 start = rig.position;
		Vector3 forward = rig.forward;
		string before = hud;
		int airborne = 0;
		run("hold W");
		for (int s = 0; s < 40 && hud == before; s++) {
			run("wait 1");
			// A second counts as airborne when the motor is not grounded or the origin is more
			// than 0.5 off the ground height plus feetBelowOrigin; one such second is allowed.
			if (!motor.grounded || Math.Abs(groundUnderPlayer + motor.feetBelowOrigin - rig.position.y) > 0.5f)
				airborne++;
		}
		run("release W");
		Assert.NotEqual(before, hud);
		Assert.True(airborne <= 1, "off the ground at " + airborne + " of the seconds walked");
		Vector3 moved = rig.position - start;
		// The forward share of the move must be at least 0.99 of its horizontal length, which
		// holds the heading within about 8 degrees of straight ahead.
		Assert.True(Vector3.Dot(moved, forward) > 0.99f * new Vector2(moved.x, moved.z).magnitude, "walked off straight ahead: " + moved);
		Vector3 v = motor.movement.velocity;
		// Horizontal speed must equal maxForwardSpeed when rounded to one decimal place.
		Assert.Equal(motor.movement.maxForwardSpeed, new Vector2(v.x, v.z).magnitude, 1);
	}

	[Fact]
	public void thePlayerStandsAndJumpsOnWhatLiesOnTheGround()
	{
		enterWorld();
		// The heading is flattened and normalized so the spawn spot lies 3 units ahead at the
		// player's height.
		Vector3 ahead = new Vector3(rig.forward.x, 0, rig.forward.z).normalized;
		WorldObject plank = spawn("item_wood_board_1", player.wp + ahead * 3);
		run("wait 1");
		Bounds top = plank.avatar.GetComponentInChildren<Collider>().bounds;
		// Dropping the player from 3 above the plank's middle checks the motor lands on the
		// plank's collider, not the terrain.
		rig.position = top.center + Vector3.up * 3;
		run("wait 1");
		Assert.True(motor.grounded, "hovering at " + rig.position.y + " over " + top.max.y);
		// Standing height is the collider's top plus feetBelowOrigin, to one decimal place.
		Assert.Equal(top.max.y + motor.feetBelowOrigin, rig.position.y, 1);
		float standing = rig.position.y;
		run("key Space");
		Assert.True(rig.position.y > standing + 0.05f, "no jump from " + standing);
		run("wait 1");
		Assert.True(motor.grounded);
	}

	[Fact]
	public void theMousePitchesTheViewWithinItsLimitsAndFreeLookTurnsOnlyTheHead()
	{
		enterWorld();
		Transform cam = LocalPlayerManager.p.localCamera.transform;
		pitchUp(-30);
		run("frames 1");
		// Looking 30 degrees down gives a camera forward y of -sin 30 = -0.5, while the body stays
		// level.
		Assert.Equal(-Mathf.Sin(30 * Mathf.Deg2Rad), cam.forward.y, 2);
		Assert.Equal(0f, rig.forward.y, 3);
		// 300 degrees is far past the limit, so the pitch stops at minimumY. A positive pitchUp
		// lowers the pitch value: were minimumY -60, forward y would be sin 60, about 0.87.
		pitchUp(300);
		run("frames 1");
		Assert.Equal(TDLMouseLook.Instance.minimumY, TDLMouseLook.Instance.currentPitchDeg);
		Assert.Equal(Mathf.Sin(-TDLMouseLook.Instance.minimumY * Mathf.Deg2Rad), cam.forward.y, 2);
		// Moving by minimumY brings the view back to level (were minimumY -60, down by 60 from the
		// clamp).
		pitchUp(TDLMouseLook.Instance.minimumY);

		// With Free Look held the head turns and the body keeps its heading; let go, the head
		// comes back in line.
		float yaw = rig.eulerAngles.y;
		run("hold LeftAlt", "mouse 10 0", "frames 1");
		Assert.Equal(yaw, rig.eulerAngles.y, 1);
		// With Free Look only the camera turns, by the 10 counts times sensitivityX, to whole
		// degrees.
		Assert.Equal(10 * TDLMouseLook.Instance.sensitivityX, Vector3.Angle(rig.forward, cam.forward), 0);
		run("release LeftAlt", "wait 0.5");
		Assert.True(Vector3.Angle(rig.forward, cam.forward) < 0.5f);
	}

	[Fact]
	public void theViewStartsAtTheNormalFieldOfView()
	{
		enterWorld();
		Assert.Equal(LocalPlayerManager.p.normalFov, LocalPlayerManager.p.localCamera.fieldOfView);
		Assert.Equal(LocalPlayerManager.p.normalFov, LocalPlayerManager.p.weatherCamera.fieldOfView);
	}

	[Fact]
	public void bOpensTheBackpackScreenThatListsWhatIsWornHeldAndPacked()
	{
		enterWorld();
		// The pistol's two magazines hold 3 and 5, which the screen shows as 8 rounds. Backpack
		// labels read name, then [column,row widthxheight] in cells.
		add("clothing_jacket_leather", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_OUTER_CHEST);
		PlayerInventoryItem pistol = add("weapon_pistol", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 2, 1);
		pistol.ammo = new int[] { 3, 5 };
		add("item_food_corn", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 0, 3);

		run("key B");
		Assert.True(BackpackPopupDialog.visible);
		Assert.NotNull(control("outer chest: Leather Jacket"));
		Assert.NotNull(control("Hand: empty"));
		// With no pack worn the grid is the 3x4 pockets.
		Assert.NotNull(control("Backpack 3x4 (Pockets)"));
		Assert.NotNull(control("Pistol (8 rounds) [2,1 1x2]"));
		Assert.NotNull(control("Corn [0,3 1x1]"));

		// The screen keeps the player still; B closes it.
		Vector3 at = rig.position;
		run("hold W", "wait 1", "release W");
		// Under 0.05 of drift allows for settling while W is held with the screen open.
		Assert.True((at - rig.position).magnitude < 0.05f, "moved to " + rig.position);
		run("key B");
		Assert.False(BackpackPopupDialog.visible);
		Assert.Null(control("Close"));
	}

	[Fact]
	public void anItemTakenWithTheGrabKeyShowsInTheBackpack()
	{
		enterWorld();
		Vector3 ahead = new Vector3(rig.forward.x, 0, rig.forward.z).normalized;
		// 1.5 ahead keeps the corn in reach once it has fallen; looking 45 degrees down aims at
		// it, which shows the carry cursor.
		WorldObject corn = spawn("item_food_corn", player.wp + ahead * 1.5f);
		run("wait 1"); // it falls to the ground and lies there
		pitchUp(-45);
		run("frames 1");
		Assert.NotNull(control("carryCursor"));

		// A tap of C takes the corn into the first free cell, 0,0, and removes its world object; B
		// then opens the screen to show it.
		run("key C", "key B");
		Assert.NotNull(control("Corn [0,0 1x1]"));
		Assert.False(WorldObject.all.ContainsKey(corn.uid));
	}

	[Fact]
	public void aCarriedBoardFollowsTheViewTurnsWithXAndTheMouseAndFallsWhenDropped()
	{
		enterWorld();
		player.godMode = true; // the walk may pass zombies
		Vector3 ahead = new Vector3(rig.forward.x, 0, rig.forward.z).normalized;
		WorldObject plank = spawn("item_wood_board_1", player.wp + ahead * 1.5f);
		run("wait 1");
		pitchUp(-45);
		run("hold C", "wait 1", "release C"); // held past half a second: carried, not taken
		Transform board = plank.avatar.transform, spring = TDLCarryObjectSpringScript.Instance.transform;

		pitchUp(40);
		// After 2 seconds of walking and a turn the board must keep within 0.2 of the carry
		// spring's position.
		run("hold W", "wait 2", "release W", "mouse 18 0", "wait 1");
		Assert.True(player.isCarrying);
		Assert.True((board.position - spring.position).magnitude < 0.2f, "the board lags at " + board.position + ", the spring at " + spring.position);

		Quaternion before = board.rotation;
		// Four mouse counts with X held must turn the board between 10 and 30 degrees.
		run("hold X", "mouse 4 0", "release X", "frames 1");
		Assert.InRange(Quaternion.Angle(before, board.rotation), 10f, 30f);

		float held = board.position.y;
		// Spin is cleared and a slow upward drift given so the drop checks that the board still
		// falls from a moving start.
		plank.avatar.rigidbody.angularVelocity = Vector3.zero;
		plank.avatar.rigidbody.velocity = new Vector3(0, 0.09f, 0); // drifting slowly upward when dropped
		run("key C", "wait 2");
		Assert.False(player.isCarrying);
		Bounds lying = plank.avatar.GetComponent<Collider>().bounds;
		Assert.True(lying.center.y < held - 0.3f, "it hangs at " + lying.center.y);
		// Lying, the board's lowest point is on the terrain altitude under its middle, to one
		// decimal place.
		Assert.Equal(Scenario.Singleton.altitudeAt(WorldPosition.clientToWorld(lying.center)), lying.min.y, 1);
	}

	[Fact]
	public void aCarriedFencePostIsPlantedWithTheSledgehammerLookingDown()
	{
		enterWorld();
		// The sledgehammer becomes the hand item of the active set, which the left click uses.
		BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] = add("tool_sledgehammer", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT);
		Vector3 ahead = new Vector3(rig.forward.x, 0, rig.forward.z).normalized;
		Moveable post = (Moveable)spawn("item_fence_post", player.wp + ahead * 1.5f);
		run("wait 1");
		pitchUp(-45);
		run("hold C", "wait 1", "release C");
		Assert.True(player.isCarrying);

		pitchUp(-20);
		// 20 degrees more, 65 in all, points down at the ground; the click plants the post, ends
		// the carry and pins its body as kinematic.
		run("wait 1", "key Mouse0");
		Assert.True(post.isNailed);
		Assert.False(player.isCarrying);
		Assert.True(post.avatar.rigidbody.isKinematic);
	}

	[Fact]
	public void rLoadsLooseRoundsOneASecondAndWithoutThemTakesUpTheLoadedSpareMagazine()
	{
		enterWorld();
		PlayerInventoryItem pistol = add("weapon_pistol", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT);
		BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] = pistol;
		// The magazine in use is empty and the spare holds 2.
		pistol.ammo = new int[] { 0, 2 };
		pistol.currentMagazineIdx = 0;
		// var1 is the count of loose 9mm rounds.
		add("item_ammo_9mm", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK).var1 = 4;
		// B twice opens and closes the screen before R, so R reaches the weapon and not the
		// dialog.
		run("key B", "key B", "key R", "wait 2");
		Assert.Equal(2, pistol.ammo[0]);
		run("wait 3");
		// Five seconds in all load the 4 rounds one a second; the emptied ammo item is gone,
		// leaving only the pistol.
		Assert.Equal(new int[] { 4, 2 }, pistol.ammo);
		Assert.Equal(1, inventory.ItemCount);

		// Both loose rounds and the magazine in use gone: the trigger only clicks until R takes up the spare.
		pistol.ammo = new int[] { 0, 2 };
		pistol.currentMagazineIdx = 0;
		// With no rounds in the magazine in use, firing changes nothing.
		run("key Mouse0", "wait 1");
		Assert.Equal(new int[] { 0, 2 }, pistol.ammo);
		// R switches to the spare, index 1, and one shot leaves 1 of its 2.
		run("key R", "key Mouse0");
		Assert.Equal(new int[] { 0, 1 }, pistol.ammo);
	}

	[Fact]
	public void theInventoryIsWrittenAndReadBackAfterARestartWithItsGridAndHandItem()
	{
		enterWorld();
		add("item_backpack_large", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_BACKPACK);
		PlayerInventoryItem axe = add("weapon_fireaxe", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT);
		BackpackPopupDialog.sets[BackpackPopupDialog.activeSet] = axe;
		// Three planks, each 1x3, fill columns 0 to 2 from row 0.
		for (int x = 0; x < 3; x++)
			add("item_wood_board_1", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, x, 0);
		Assert.True(File.Exists(inventory.getInventoryFilePathAndName()));

		// A new start on the same data folder, into the saved world.
		restart();
		login();
		run("click Solo Mode", "frames 2", "click testworld");
		// Waits up to 3000 frames for the load to end and a controlled player to exist in the
		// saved world.
		for (int i = 0; i < 3000 && (LoadingScreen.visible || player == null || player.PState != TDLPlayer.ePlayerState.ePlayerState_Controlled); i++)
			run("frames 1");
		// 5 is the pack, the axe and the three planks.
		Assert.Equal(5, inventory.ItemCount);

		// Before the screen is opened the loaded pack sets the grid (a jacket found now goes beside
		// the planks, past the full pockets) and the axe is the hand item of the active set.
		int jx, jy;
		Assert.Equal(eBackpackDisplaySize.eBackpackDisplaySize_Triple, BackpackPopupDialog.gridSize);
		Assert.True(inventory.findFit(LootTable.loots["clothing_jacket_leather"], out jx, out jy));
		// Columns 0 to 2 are taken by the planks, so the 2x2 jacket fits first at column 3.
		Assert.Equal(3, jx);
		Assert.Equal("weapon_fireaxe", BackpackPopupDialog.sets[BackpackPopupDialog.activeSet].entityName);

		run("key B");
		Assert.NotNull(control("backpack: Hiking Pack"));
		Assert.NotNull(control("Hand: Fire Axe"));
		Assert.NotNull(control("Backpack 10x12 (Triple)"));
		Assert.NotNull(control("Plank [2,0 1x3]"));
	}

	[Fact]
	public void clickingAnItemInTheBackpackWearsItBySlotAndAPackSetsTheGrid()
	{
		enterWorld();
		add("clothing_jacket_leather", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 0, 0);
		add("item_food_corn", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 2, 0);
		add("item_backpack_small", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 0, 2);
		run("key B");

		// Clicking the jacket wears it on the outer chest; clicking the corn leaves it in its
		// cell, as food has no wear slot.
		run("click Leather Jacket [0,0 2x2]", "click Corn [2,0 1x1]");
		Assert.NotNull(control("outer chest: Leather Jacket"));
		Assert.NotNull(control("Corn [2,0 1x1]"));

		run("click Small Backpack [0,2 2x2]");
		Assert.NotNull(control("backpack: Small Backpack"));
		Assert.NotNull(control("Backpack 10x4 (Single)"));
		// Wearing the small pack sets the grid to Single, 10x4 cells.
		Assert.Equal(eBackpackDisplaySize.eBackpackDisplaySize_Single, BackpackPopupDialog.gridSize);

		// A medium pack found now goes in the small one; worn, it doubles the grid and the small
		// pack goes back into it.
		PlayerInventoryItem medium = add("item_backpack_medium", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 5, 0);
		// The frame lets the screen list the new pack before its label is clicked.
		run("frames 1", "click Backpack [5,0 2x2]");
		Assert.Equal(eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_BACKPACK, medium.inSlot);
		Assert.NotNull(control("Backpack 10x8 (Double)"));
		// Wearing the medium pack gives the Double grid, 10x8, and the small pack shows in the
		// grid again.
		Assert.True(shows("Small Backpack ["));
	}

	[Fact]
	public void everyLandBiomeAndGroundPlaysItsOwnAmbientByDayAndByNight()
	{
		// The player is built directly, with no world entered, to call its ambient sound choice.
		TDLPlayer p = new TDLPlayer("player", 1, new WorldPosition(), Quaternion.identity, "p");
		// The first word of each line in audio_ids.txt is an audio id; the count playing before
		// the loops is the baseline.
		string[] ids = File.ReadAllLines(Path.Combine(HostScene.dataFolder, "audio_ids.txt")).Select(l => l.Split(' ')[0]).ToArray();
		int playing = ids.Count(AudioController.IsPlaying);
		// Each land biome, ground and hour builds its own id, so each call starts one more clip. The
		// sea biome and the enums' end markers have no part of the id and fall back to "ambient".
		foreach (float hour in new float[] { 9, 21 })
			for (eTerrainBiome b = eTerrainBiome.Biome_Grassland; b < eTerrainBiome.Biome_Sea; b++)
				for (eVPointType t = eVPointType.VPT_TERRAIN_SEA; t < eVPointType.VPT_UNKNOWN; t++) {
					// Hour 9 stands for day and hour 21 for night.
					UniStormWeatherSystem_C.Instance.timeOfDay = hour;
					p.setAmbientSoundByBiomeAndTerrain(b, t);
					Assert.True(ids.Count(AudioController.IsPlaying) == ++playing, "silent: " + b + " on " + t + " at " + hour);
				}
	}

	[Fact]
	public void theHandsTakeMeleeWeaponsAndGunsAndTheLeftHandOnlyOneHandedOnes()
	{
		// A bare item with no slot asks its own rule whether it may go in the given slot.
		Func<string, eEquipmentSlotType, bool> fits = (name, slot) => item(name, eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_NONE).canGoInSlotType(slot);
		Assert.True(fits("weapon_fireaxe", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT));
		Assert.False(fits("weapon_fireaxe", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT));
		Assert.True(fits("weapon_pistol", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_LEFT));
		Assert.False(fits("item_wood_board_1", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_WEAPON_RIGHT));
	}

	[Fact]
	public void anItemMeetsABoxOnlyOnTheCellsItCovers()
	{
		PlayerInventoryItem jacket = item("clothing_jacket_leather", eEquipmentSlotType.EQUIPMENT_SLOT_TYPE_INBACKPACK, 2, 1); // cells 2-3 x 1-2
		// The arguments read as inclusive corners: the lone cell 3,2 lies in the jacket, and 0,0
		// to 2,1 reaches its cell 2,1. Column 4 onward lies beside it and row 3 below it.
		Assert.True(jacket.overlapsGrid(3, 2, 3, 2));
		Assert.True(jacket.overlapsGrid(0, 0, 2, 1));
		Assert.False(jacket.overlapsGrid(4, 0, 9, 3));
		Assert.False(jacket.overlapsGrid(0, 3, 9, 3));
	}
}
