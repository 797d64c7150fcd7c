// The start: builds what the game's scene holds (one GameObject per menu and service, with the
// fields the scene assigns) on the engine stand-in. Used by Program and by the tests.
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class HostScene
{
	public static string dataFolder { get { return Path.Combine(Application.dataPath, "data"); } }

	public static TextAsset loadText(string fileName)
	{
		TextAsset ta = new TextAsset(File.ReadAllText(Path.Combine(dataFolder, fileName)));
		ta.name = Path.GetFileNameWithoutExtension(fileName);
		return ta;
	}

	// What the scene's deserialisation gives each component: blank art for every Texture (named after
	// its field), GUIStyle and GUISkin field, and an instance for every serialisable class field.
	static void fillArt(Component c)
	{
		foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance)) {
			if (f.GetValue(c) != null && !(f.GetValue(c) is UnityEngine.Object && !(UnityEngine.Object)f.GetValue(c)))
				continue;
			if (typeof(Texture).IsAssignableFrom(f.FieldType)) {
				// Named after the field, as the scene's art is named, so `screen` tells them apart.
				Texture2D t = new Texture2D(64, 64);
				t.name = f.Name;
				f.SetValue(c, t);
			}
			else if (f.FieldType == typeof(GUIStyle))
				f.SetValue(c, new GUIStyle());
			else if (f.FieldType == typeof(GUISkin))
				f.SetValue(c, GUI.skin);
			else if (f.FieldType.IsClass && f.FieldType.IsSerializable && !f.IsNotSerialized && f.FieldType.GetConstructor(Type.EmptyTypes) != null)
				f.SetValue(c, Activator.CreateInstance(f.FieldType));
		}
	}

	static T add<T>(GameObject go) where T : Component
	{
		T c = go.AddComponent<T>();
		fillArt(c);
		return c;
	}

	static T service<T>(string name, Action<T> assign = null) where T : Component
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		fillArt(c);
		if (assign != null)
			assign(c);
		go.SetActive(true);
		return c;
	}

	public static void build()
	{
		// Data loaders first: LootTable before EntityTable, which the categories and config name.
		service<LootTable>("LootTable", c => c.lootTableFile = loadText("loot_table.csv"));
		service<EntityTable>("EntityTable", c => c.entityFile = loadText("entity.xml"));
		service<CategoryReader>("CategoryReader", c => c.categoryFiles = new TextAsset[] { loadText("categories.xml") });
		service<DeathReasonsLoader>("DeathReasonsLoader", c => c.DeathReasonsFile = loadText("death_reasons.xml"));
		service<ContentGenConfig>("ContentGenConfig", c => {
			c.contentGenConfig = loadText("contentGenConfig.xml");
			c.grassDefsFile = loadText("grass_defs.xml");
			c.treeDefsFile = loadText("tree_defs.xml");
		});
		service<TerrainBiomeDefLoader>("TerrainBiomeDefLoader", c => c.terrainBiomeDefinitions = loadText("terrain_biome_defs.xml"));

		// World and weather.
		GameObject terrainObject = new GameObject("Terrain");
		Terrain terrain = terrainObject.AddComponent<Terrain>();
		terrain.terrainData = new TerrainData();
		terrainObject.AddComponent<TerrainCollider>();
		service<UniStormWeatherSystem_C>("UniStorm", c => {
			c.fogScript = new GameObject("Fog").AddComponent<GlobalFog>();
			c.cameraThing = new GameObject("Sun Camera");
			c.cameraThing.AddComponent<Camera>();
			c.cameraThing.AddComponent<SunShafts>();
		});
		foreach (string marker in new string[] { "ZedGoalMarkerPosition", "ZedGoalMarkerWaypoint" }) {
			GameObject m = new GameObject(marker);
			m.tag = "ZombieGoalMarker";
		}

		// The player rig.
		GameObject rig = new GameObject("TDLPlayerControllerGameObject");
		// The tag Scenario.canPathBetween lets through; tagged "Player", the login screen would turn
		// the rig off, and on again at height 300 in the main menu.
		rig.tag = "TDLPlayerControllerGameObject";
		rig.SetActive(false);
		add<CharacterController>(rig);
		add<TDLCharacterMotor>(rig);
		add<TDLInputController>(rig);
		add<TDLCollisionHandler>(rig);
		GameObject joint = new GameObject("FreeLookJoint");
		joint.transform.parent = rig.transform;
		GameObject mainCamera = new GameObject("Main Camera");
		mainCamera.transform.parent = joint.transform;
		Camera mainView = add<Camera>(mainCamera);
		add<TDLMouseLook>(mainCamera);
		add<TDLRadialBlur>(mainCamera);
		GameObject weatherCamera = new GameObject("Camera Weather");
		weatherCamera.transform.parent = mainCamera.transform;
		Camera weatherView = add<Camera>(weatherCamera);
		add<FreeLookScript>(rig).FreeLookJoint = joint;
		GameObject flashlight = new GameObject("Flashlight");
		flashlight.transform.parent = mainCamera.transform;
		add<Light>(flashlight);
		add<FlashlightScript>(flashlight);
		GameObject spring = new GameObject("CarrySpring");
		spring.transform.parent = mainCamera.transform;
		spring.transform.localPosition = new Vector3(0, -0.5f, 1.2f); // a held object is seen ahead, low
		add<Rigidbody>(spring).isKinematic = true;
		// The joint as the carry script makes one when the scene has none.
		SpringJoint carryJoint = add<SpringJoint>(spring);
		carryJoint.spring = 200;
		carryJoint.maxDistance = 0.04f;
		add<TDLCarryObjectSpringScript>(spring);
		GameObject arms = new GameObject("FPArms");
		arms.transform.parent = mainCamera.transform;
		add<Animator>(arms);
		FPArmsManager armsManager = add<FPArmsManager>(arms);
		GameObject hand = new GameObject("RightHandBone");
		hand.transform.parent = arms.transform;
		armsManager.rightHandBone = hand;
		GameObject armsCamera = new GameObject("ArmsCamera");
		armsCamera.transform.parent = mainCamera.transform;
		armsManager.ArmsCamera = add<Camera>(armsCamera);
		rig.SetActive(true);

		// Services, in the order their Awake needs: LocalPlayerManager before SteamScript.
		service<DebugConsole>("__Debug Console__");
		service<LocalPlayerManager>("LocalPlayerManager", c => mainView.fieldOfView = weatherView.fieldOfView = c.normalFov);
		service<SteamScript>("SteamScript");
		service<SfxScripts>("SfxScripts");
		service<TDLNetScript>("TDLNetScript");
		service<KeyMapDefinitions>("KeyMapDefinitions");
		service<ScreenShotScript>("ScreenShotScript");
		service<GrassBubbleManager>("GrassBubbleManager");
		service<TDLMenuCommon>("TDLMenuCommon");
		service<PopupDialog>("PopupDialog");
		service<CameraFade>("CameraFade");
		service<InGameHud>("InGameHud");
		service<ChatGuiScript>("ChatGuiScript");
		service<debug_text_script>("debug_text_script");
		service<LoadingScreen>("LoadingScreen", c => {
			c.loadingFunnysFile = loadText("loading_funnys.txt");
			c.advicesFile = loadText("advices.txt");
		});
		service<BackpackPopupDialog>("BackpackPopupDialog");

		// One GameObject per menu: activateGUI and deactivateGUI toggle it.
		service<Loginmenu>("Loginmenu");
		service<MainMenu>("MainMenu");
		service<SettingsMenu>("SettingsMenu");
		service<GraphicOptionsMenu>("GraphicOptionsMenu");
		service<AdvancedGraphicOptionsMenu>("AdvancedGraphicOptionsMenu");
		service<AudioOptionsMenu>("AudioOptionsMenu");
		service<KeyBindingMenu>("KeyBindingMenu");
		service<MultiplayerMenu>("MultiplayerMenu");
		service<ServerListMenu>("ServerListMenu");
		service<WorldSetupMenu>("WorldSetupMenu");
		service<WorldDeleteMenu>("WorldDeleteMenu");
		service<InGameMainMenu>("InGameMainMenu");

		// The game itself, last: its Start makes the placeholder Scenario.
		GameObject main = new GameObject("TheDeadLinger");
		main.SetActive(false);
		NetworkView view = main.AddComponent<NetworkView>();
		TheDeadLinger tdl = main.AddComponent<TheDeadLinger>();
		tdl.netView = view;
		tdl.globalTerrain = terrain;
		main.SetActive(true);
	}
}
