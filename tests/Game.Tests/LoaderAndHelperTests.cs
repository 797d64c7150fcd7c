/*
 * Drives the running scene through SceneTest's run, restart and login helpers, then checks what
 * the save reader and writer, the data loaders, the HUD and the key map leave in static game
 * state. Save tests write a world or a Scenario, reload it, and compare the seed, positions and
 * rotation with values captured beforehand. Data-file tests write an XML file under the world
 * storage path before restart, then assert on what the loaders report or hold. Tests that change
 * the console writer, the culture or an environment variable put the old value back in a finally
 * block so later tests start from the usual state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using UnityEngine;
using Xunit;

/// <summary>
/// The data files the scene hands to the loaders, the save files, the HUD compass and the outside
/// code the game calls (input map, CSV, Steam sign-in).
/// </summary>
public class LoaderAndHelperTests : SceneTest
{
	// Entity.GetEntityByName stands prop_unknown in for a name it doesn't know.
	static Entity entity(string name)
	{
		// Searches the loaded entities directly, so an unknown name gives null, which the asserts
		// below test for.
		return Entity.entities.Values.FirstOrDefault(e => e.entityName == name);
	}

	/// <summary>
	/// Read afresh on every access, so it follows whatever player the current scene holds; it is
	/// null until a world is entered, which the reload loop waits out.
	/// </summary>
	TDLPlayer player { get { return LocalPlayerManager.p.tdlPlayer; } }

	// ---- saves (TDLBinaryWriter -> TDLBinaryReader) ----

	[Fact]
	public void aSavedWorldComesBackWithItsSeedObjectsAndThePlayersPlace()
	{
		enterSoloWorld("saved", "seedA");
		// Walk off the spawn point, then give the game time to note the place and write the blocks.
		run("hold W", "wait 1", "release W", "wait 6");
		WorldPosition left = player.wp;
		// The pole's uid, place and rotation are captured before the restart so they can be
		// compared with what the save reader rebuilds.
		WorldObject pole = WorldObject.all.Values.First(o => o.entity.entityName == "prop_telephone_pole");
		int poleUid = pole.uid;
		WorldPosition poleAt = pole.wp;
		Quaternion poleRot = pole.rot;

		// After restart, everything checked must come from the files written during the wait.
		restart();
		login();
		run("click Solo Mode", "frames 2", "click saved");
		// Allows up to 3000 single frames; loading counts as done only when the screen is hidden,
		// a player exists and the saved pole's uid is back in the world.
		for (int i = 0; i < 3000 && (LoadingScreen.visible || player == null || !WorldObject.all.ContainsKey(poleUid)); i++)
			run("frames 1");

		Assert.Equal("seedA", Scenario.Singleton.seedString);
		Assert.Equal(left.x, player.wp.x, 2);
		Assert.Equal(left.z, player.wp.z, 2);
		WorldObject back = WorldObject.all[poleUid];
		Assert.Equal("prop_telephone_pole", back.entity.entityName);
		Assert.Equal(poleAt.x, back.wp.x, 4);
		Assert.Equal(poleAt.z, back.wp.z, 4);
		Assert.Equal(poleRot, back.rot);
	}

	[Fact]
	public void aSaveCutShortOrMarkedFailedIsNotRead()
	{
		// needsWrite is raised before store; the reload lambda builds a fresh Scenario singleton,
		// loads the file by name and returns the seed it found.
		Scenario saved = new Scenario("seedB", "broken");
		saved.needsWrite = true;
		saved.store();
		string file = saved.scenarioFileName;
		Func<string> reload = () => {
			new Scenario();
			Scenario.Singleton.load("broken");
			return Scenario.Singleton.seedString;
		};
		// A whole, unflagged file must give its seed back, so the two later failures show that the
		// file was refused.
		Assert.Equal("seedB", reload());

		byte[] whole = File.ReadAllBytes(file);
		// Dropping only the last byte must already be enough for the file to be refused.
		File.WriteAllBytes(file, whole.Take(whole.Length - 1).ToArray());
		Assert.NotEqual("seedB", reload());

		File.WriteAllBytes(file, whole);
		// The full bytes are restored first, so the refusal here comes from the failed mark alone.
		TDLBinaryWriter.WriteValidation(file, true);
		Assert.NotEqual("seedB", reload());
	}

	// ---- data files ----

	[Fact]
	public void aMissingRequiredAttributeIsReportedWithTheFileName()
	{
		// Writing the file would throw if the directory did not exist yet.
		Directory.CreateDirectory(FileOperations.getWorldStoragePathPrefix());
		File.WriteAllText(FileOperations.getWorldStoragePathPrefix() + "/categories.xml",
			"<categories><category><cat name=\"tree_pine1\"/></category></categories>");
		// The loader's exception is expected on the console during restart; the finally restores
		// the real writer even if restart throws.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try {
			restart();
		} finally {
			Console.SetOut(console);
		}
		// The inner cat element has a name but its category parent does not, so the message must
		// name the category element and the file.
		Assert.Contains("TDLFileDataException: Missing attribute 'name' on <category> in categories", log.ToString());
	}

	[Fact]
	public void theGeneratorConfigReadsItsFractionsWhereTheLocaleWritesADecimalComma()
	{
		// The same biome element goes into the config file and is also parsed directly by
		// BiomeAttrs, so both paths are checked under one culture.
		const string biome = "<biome type=\"town\" percent=\"2.5\"/>";
		Directory.CreateDirectory(FileOperations.getWorldStoragePathPrefix());
		File.WriteAllText(FileOperations.getWorldStoragePathPrefix() + "/contentGenConfig.xml", "<contentGeneratorConfig><zombies aggro=\"12.5\"/>"
			+ "<terrain><zone type=\"hills\" altitudeMultiplier=\"1.5\">" + biome + "</zone></terrain></contentGeneratorConfig>");
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(biome);
		BiomeAttrs attrs = new BiomeAttrs();
		CultureInfo culture = CultureInfo.CurrentCulture;
		// de-DE writes 2,5 for 2.5, so a parse that followed the current culture would misread
		// every fraction here.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try {
			restart();
			attrs.parseFromXml(doc.DocumentElement);
		} finally {
			CultureInfo.CurrentCulture = culture;
		}
		Assert.Equal(12.5f, ContentGenConfig.zombieAggroRange);
		// The hills zone holds one choice, the biome element above, so its first choice's percent
		// must be 2.5.
		ZoneDefinition hills = ContentGenConfig.zones[eVPointType.VPT_TERRAIN_HILLS];
		Assert.Equal(1.5f, hills.altitudeMultiplier);
		Assert.Equal(2.5f, hills.choices.choices[0].percent);
		Assert.Equal(2.5f, attrs.percent);
	}

	[Fact]
	public void theLootTableArmsTheGunAndKeepsAQuotedNoteWhole()
	{
		LootEntry pistol = LootTable.loots["weapon_pistol"];
		Assert.True(pistol.isGun);
		Assert.Equal(2, pistol.magazineCount);
		Assert.Equal(8, pistol.roundsPerMagazine);
		// At least one ammo entry must share the pistol's caliber.
		Assert.Contains(LootTable.loots.Values, l => l.isAmmo && l.ammoCaliber == pistol.caliber);
		// The note contains a comma, so the CSV reader must keep the quoted field in one piece.
		Assert.Equal("Chops wood, and worse.", LootTable.loots["weapon_fireaxe"].itemQuote);
	}

	[Fact]
	public void categoriesTreesAndBiomesNameShippedEntities()
	{
		// Each category here must be valid, and each of its subcategories must be "none" or the
		// name of a loaded entity.
		string[] named = { "mixed_category", "aspen_category", "pine_category", "maple_category", "rockland_category",
			ContentGen.telephonePoleCategory, ContentGen.roadSignCategory, "house_category", "smallstore_category",
			"offices_category", "grocerystore_category", "cabin_category" };
		foreach (string c in named) {
			Assert.True(CategoryReader.isValidCategoryName(c), c);
			foreach (SubCategory s in CategoryReader.categories[c].subcats.Values)
				Assert.True(s.name == "none" || entity(s.name) != null, c + " -> " + s.name);
		}
		foreach (TreeDefinition t in TreeDefinitions.treeDefs.Values) {
			Assert.True(entity(t.entityName) != null && entity(t.entityName).isPrototypedTree, t.name);
			Assert.NotNull(t.prefab);
		}
		Assert.Equal(0.6f, TreeDefinitions.treeDefs["pine1"].radius);
		foreach (eTerrainBiome b in Enum.GetValues(typeof(eTerrainBiome))) {
			// These three values are left out; every other biome needs a zone that gives it a
			// positive percent, and each of its detail names must be a loaded grass definition.
			if (b == eTerrainBiome.Biome_Unknown || b == eTerrainBiome.Biome_Sea || b == eTerrainBiome.Biome_Count)
				continue;
			Assert.Contains(ContentGenConfig.zones.Values, z => z.choices.choices.Any(c => c.biome == b && c.percent > 0));
			Assert.All(ContentGenConfig.bdefs[b].details, d => Assert.True(GrassDefinitions.grassDefs.ContainsKey(d.name), d.name));
		}
	}

	[Fact]
	public void everyCauseOfDeathHasItsOwnText()
	{
		// Any damage type that falls back to the default reason fails here.
		foreach (eDamageType d in Enum.GetValues(typeof(eDamageType)))
			Assert.NotEqual(DeathReasonsLoader.Singelton.defaultReason, DeathReasonsLoader.getDeathReasonString(d));
	}

	[Fact]
	public void theLoadingScreenShowsAShippedJokeAndAdvice()
	{
		login();
		run("click Solo Mode", "frames 2", "click Create");
		// Waits up to 120 frames for the loading screen, then runs one more so its controls are
		// drawn.
		for (int i = 0; i < 120 && !LoadingScreen.visible; i++)
			run("frames 1");
		run("frames 1");
		// The screen breaks long lines; the files' "\n" is a break too.
		string screen = string.Join(" ", GUIHost.Controls.Select(c => (c.text ?? "").Replace("\n", " ")));
		Assert.Contains(File.ReadAllLines("data/loading_funnys.txt"), screen.Contains);
		// The advice file holds a literal backslash-n, which is turned into a space to match the
		// flattened screen text.
		Assert.Contains(File.ReadAllLines("data/advices.txt").Select(a => a.Replace("\\n", " ")), screen.Contains);
	}

	// ---- HUD ----

	[Fact]
	public void theHudCompassNamesTheHeadingTheMouseTurnsTo()
	{
		enterSoloWorld();
		// A mouse move of 18 on x must turn the camera to a yaw of 90, and the compass text on the
		// X: line must end in " N".
		run("mouse 18 0", "frames 1");
		Assert.Equal(90f, LocalPlayerManager.p.localCamera.transform.rotation.eulerAngles.y, 1);
		Assert.EndsWith(" N", GUIHost.Controls.First(c => c.text != null && c.text.StartsWith("X:")).text);
	}

	// ---- outside code: input map, Steam ----

	[Fact]
	public void theKeyMapSkipsForbiddenKeysAndResetsToItsDefaults()
	{
		login();
		run("click Settings", "click Key Bindings", "frames 1");
		// A binding's key label is the control right after its name label.
		int forward = control("Move Forward").index + 1;
		Assert.Equal("W", GUIHost.Controls[forward].text);

		// BackQuote is refused as a binding, so after two presses the slot still waits with "...".
		run("click " + forward, "key BackQuote", "key BackQuote");
		Assert.Equal("...", GUIHost.Controls[forward].text);
		run("key F7");
		Assert.Equal("F7", GUIHost.Controls[forward].text);

		run("click Reset", "frames 1");
		Assert.Equal("W", GUIHost.Controls[forward].text);
		// Reset must also be stored, not only shown, so it is checked again in a fresh scene.
		restart();
		login();
		run("click Settings", "click Key Bindings", "frames 1");
		Assert.Equal("W", GUIHost.Controls[control("Move Forward").index + 1].text);
		// Back to the main menu: the menus' visible flags are static and outlive the scene.
		run("click Done", "click Back");
	}

	[Fact]
	public void theSignedInSteamNameIsLoggedAndShownOnTheMainMenu()
	{
		// Restored in finally even when it was null, which removes the variable, so other tests
		// see the sign-in they started with.
		string before = Environment.GetEnvironmentVariable("STEAM_NAME");
		Environment.SetEnvironmentVariable("STEAM_NAME", "Zed Hunter");
		try {
			restart();
			login();
			Assert.NotNull(control("Zed Hunter"));
			// The console is opened to check that the signed-in name was also logged.
			run("key BackQuote", "frames 1");
			Assert.True(shows("Steam user name: Zed Hunter"));
		} finally {
			Environment.SetEnvironmentVariable("STEAM_NAME", before);
		}
	}
}
