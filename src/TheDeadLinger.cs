/*
 * Runs the game's central per-frame loop from one MonoBehaviour, routes all network traffic
 * through a single RPC, and keeps the rendered world near the graphics origin. Awake stores the
 * instance in the static tdl, and the static send helpers depend on it for netView and players.
 * Update drives server-side player work, key handling, player and scenario updates, network
 * interpolation and the cursor. When the local player strays too far,
 * CheckLocalPlayerPositionAgainstGraphicsOrigin shows a popup on one frame and rebuilds the
 * terrain around a new origin on a later one. QuadCutter clips a quad against the height-map grid
 * into triangles and numbers their distinct vertices.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Linq;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using Color = UnityEngine.Color;

/// <summary>
/// Static helpers such as sendRPC reach this component through tdl, so they only work once Awake
/// has run and netView has been assigned.
/// </summary>
public class TheDeadLinger : MonoBehaviour
{
    public FastDebugData fastStart = new FastDebugData();

    public static TheDeadLinger tdl = null;
    public static readonly bool ReleaseMode = true;      //none of the ReleaseMode conditional inserter code can be shorted to a simple conditional or the C# compiler will whine about non-reachable code.  It's smart and thinks ReleaseMode can never change.
    
    public static readonly string version = @"The Dead Linger Alpha 010a - The Big Engine Change";
    public static readonly string release = "100";
    public static readonly string defaultWorldName = "TDLWorld010";

    public static bool soloModeOnly = false;
    public static bool isWindowFocus = true;

    public static readonly int SteamAppId = 0;


    // Properties
    public bool isInAMenu
    {
        get
        {
            // True when any one of the listed windows reports visible. It reads only static flags,
            // so every instance gives the same answer.
            return ((MainMenu.visible || AdvancedGraphicOptionsMenu.visible || AudioOptionsMenu.visible
                || BackpackPopupDialog.visible || GraphicOptionsMenu.visible || KeyBindingMenu.visible
                || LoadingScreen.visible || Loginmenu.visible || MultiplayerMenu.visible
                || SettingsMenu.visible || WorldDeleteMenu.visible || WorldSetupMenu.visible));
        }
    }
    
    public bool gameControlsActive
    {
        get
        {
            // All four conditions must hold. isWindowFocus is kept current by OnApplicationFocus,
            // so controls stop as soon as the window loses focus.
            return ((TDLMenuCommon.thisInstance.isPoppedOver() == false)
                && (InGameMainMenu.inGameMenusAreOpen == false)
                && isWindowFocus
                && (LocalPlayerManager.NoPlayer == false));
        }
    }

    public bool isNetworkGameExpected = false;

    public GameObject zombieGoalMarkerPosition;
    public GameObject zombieGoalMarkerWaypoint;
    public NetworkView netView;

    [NonSerialized]
    public bool isInGame = false;
    public Terrain globalTerrain;

    /// <summary>
    /// Set on the frame the "Loading..." popup is shown, so the origin shift runs on a later frame
    /// and the popup can be drawn first.
    /// </summary>
    private bool _hasAnnouncedReorigin;

    /// <summary>
    /// Iterated every frame by Update and by sendRPCToAllExceptLocalAnd.
    /// </summary>
    public Dictionary<int, TDLPlayer> players = new Dictionary<int, TDLPlayer>();
    public Dictionary<string, TDLPlayer> playersByNetworkGuid = new Dictionary<string, TDLPlayer>();

    /// <summary>
    /// LateUpdate clears this after every Update has run, so a consumed Escape blocks other
    /// handlers only within the same frame.
    /// </summary>
    public static bool EscapeConsumed = false;

    public void Awake()
    {
        tdl = this;

        // Clears the log left by an earlier run. File.Delete does not throw when the file is
        // absent.
        File.Delete("waypoint_debug.txt");

        GameObject[] goalMarkers = GameObject.FindGameObjectsWithTag("ZombieGoalMarker");

        // Of the tagged objects, only the two with these exact names are kept. If two share a
        // name, the last one found wins. If none match, the fields keep their inspector values.
        for (int i = 0; i < goalMarkers.Length; i++)
        {
            if (goalMarkers[i].name == "ZedGoalMarkerPosition")
            {
                zombieGoalMarkerPosition = goalMarkers[i];
            }
            else if (goalMarkers[i].name == "ZedGoalMarkerWaypoint")
            {
                zombieGoalMarkerWaypoint = goalMarkers[i];
            }
        }
    }

    void Start()
    {
        Application.runInBackground = true;
        Application.backgroundLoadingPriority = ThreadPriority.Low;

        // The seed is real time in microseconds, for example 2.5 s gives 2,500,000. It changes
        // from run to run.
        UnityEngine.Random.seed = (int)(Time.realtimeSinceStartup * 1000000);

        NetMsg.initHandlers();

        //  Setup.
        new Scenario("42", "My Scenario");
        // The constructed object is not stored. Success is judged only by whether
        // Scenario.Singleton is set afterwards.
        if (Scenario.Singleton == null)
            DebugConsole.LogError("Failed to create Scenario.");
        else
            DebugConsole.Log("Scenario ok");
        
        // The dialog is activated only for the duration of checkEquippedBackpack and is left
        // inactive afterwards.
        BackpackPopupDialog.thisInstance.gameObject.SetActive(true);
        BackpackPopupDialog.checkEquippedBackpack();
        BackpackPopupDialog.thisInstance.gameObject.SetActive(false);
    }

    void OnApplicationQuit()
    {
        Scenario.Singleton.clearTerrainData();
    }

    void OnApplicationFocus(bool f)
    {
        isWindowFocus = f;

        // Regaining focus turns gravity back on when the controller has a rigidbody. Losing focus
        // only clears the flag.
        if ((isWindowFocus) && TDLInputController.Singleton.rigidbody)
            TDLInputController.Singleton.rigidbody.useGravity = true;
    }

    public void LateUpdate()
    {
        EscapeConsumed = false;
    }
    
    void FixedUpdate()
    {
        DoorCollisionHandler.doFixedUpdateSurrogates();
    }

    void Update()
    {
        // Runs when not a client, that is as server or offline, and only while in game. It enables
        // and updates each player's spiral.
        if (!Network.isClient && isInGame)
        {
           //Just needs to be done on the server.
            foreach (TDLPlayer player in this.players.Values)
            {
                player.spiral.enabled = true;
                player.updateSpiral();
            }
        }

        if (Scenario.Singleton.isActiveWorld)
        {
            CheckLocalPlayerPositionAgainstGraphicsOrigin();
        }

        if (isInGame && (LocalPlayerManager.p.tdlPlayer != null) && (LocalPlayerManager.p.tdlPlayer.inGameVisible))
        {
            // The else-if chain handles at most one of Inventory, Escape or Debug per frame. The
            // Inventory key toggles the backpack and does nothing while the console, an in-game
            // menu or the loading screen is up.
            if (cInput.GetKeyUp("Inventory") && (DebugConsole.IsOpen == false) && (InGameMainMenu.inGameMenusAreOpen == false) && (LoadingScreen.visible == false))
            {
                if (BackpackPopupDialog.visible)
                    BackpackPopupDialog.hideBackpack();
                else
                    BackpackPopupDialog.showBackpack();
            }
            else if ((InGameMainMenu.inGameMenusAreOpen == false) && (EscapeConsumed == false) && Input.GetKeyUp(KeyCode.Escape))
            {
                // Escape first closes an open backpack. The in-game menu opens only when no
                // backpack is shown.
                EscapeConsumed = true;
                if (BackpackPopupDialog.visible)
                    BackpackPopupDialog.hideBackpack();
                else
                    InGameMainMenu.activateGUI();
            }
            else if(!ReleaseMode && cInput.GetKeyUp("Debug"))
            {
                WorldPosition wpSpawn = LocalPlayerManager.p.tdlPlayer.wp + LocalPlayerManager.p.tdlPlayer.avatar.transform.forward;

                float altitudeNow = Scenario.Singleton.altitudeAt(wpSpawn);
                if (altitudeNow > wpSpawn.y + 1)
                    wpSpawn.y = altitudeNow + 1.0f;

                // The spawn point is 3 units along the camera's forward vector, converted from
                // client to world coordinates.
                WorldPosition wp2 = WorldPosition.clientToWorld(LocalPlayerManager.p.localCamera.transform.position + (LocalPlayerManager.p.localCamera.transform.forward * 3.00f));

                Zombie zee = ZombieContentGen.spawnZombie(RandomGenerator.Singleton, wp2, false) as Zombie;
                // The avatar rotation and desiredFacing are both set to the player's rotation, so
                // all three agree right after the spawn.
                zee.rot = LocalPlayerManager.p.tdlPlayer.rot;
                
                if (zee.avatar)
                {
                    zee.avatar.transform.rotation = zee.rot;
                    ZombieGameObject zgo = zee.avatar.GetComponent< ZombieGameObject>();
                    zgo.desiredFacing = zgo.transform.rotation;
                }
            }
        }
        
        //----Common Updates to all runtime modes goes here.----
        foreach (TDLPlayer player in players.Values)
        {
            // Runs every frame whether or not the game is in progress.
            player.Update();
        }

        if (Scenario.Singleton != null)
        {
            Scenario.Singleton.update();

            // The keys are copied first because a Dictionary cannot be changed while it is being
            // enumerated.
            List<int> keys = new List<int>(Moveable.lerpingWorldObjects.Keys);
            foreach (int key in keys)
            {
                Moveable.lerpingWorldObjects[key].lerpFromNetDataIf();
            }
        }
        //------
     
        setCursorIf();
    }


    //  RPC receiver for all command types.
    [RPC]
    void r(byte[] packet, NetworkMessageInfo info)
    {
        // The single RPC name "r" is what every sendRPC overload calls. Each packet goes to
        // TDLNetScript.takePacket together with its sender info.
        TDLNetScript.tdlNetScript.takePacket(packet, info);
    }

    public static bool enableSendRPCDebug = false;
    /// <summary>
    /// Filled only while enableSendRPCDebug is true, keyed by the caller's sourceKey.
    /// </summary>
    public static Dictionary<string, int> sendRPCCounts = new Dictionary<string, int>();
    public static Dictionary<string, int> sendRPCSum = new Dictionary<string, int>();

    public static void sendRPC(RPCMode mode, NetMsg m, string sourceKey)
    {
        // Buffered modes and null messages raise an assert and send nothing.
        if ((mode == RPCMode.AllBuffered) || (mode == RPCMode.OthersBuffered))
        {
            DebugConsole.Assert(false, "In TDL never use bufferend RPC.  Buffered means held forever and sent to any new clients that connect!");
            return;
        }
        if (m == null)
        {
            DebugConsole.Assert(false, "Null packet message.");
            return;
        }

        // When idx is 0, prepPacket runs before idx is used as the byte count.
        if (m.idx == 0)
            m.prepPacket();

        if(enableSendRPCDebug)
        {
            // The first use of a key creates both entries at zero. For example, two 40-byte sends
            // under one key give a count of 2 and a sum of 80.
            if (sendRPCCounts.ContainsKey(sourceKey) == false)
            {
                sendRPCCounts[sourceKey] = 0;
                sendRPCSum[sourceKey] = 0;
            }

            // sendRPCCounts counts the messages, sendRPCSum adds up their bytes.
            sendRPCCounts[sourceKey]++;
            sendRPCSum[sourceKey] += m.idx;
        }

        // Only the first idx bytes of the shared NetMsg.xmitData are copied. For example, an idx
        // of 40 sends exactly 40 bytes whatever the buffer's size.
        byte[] b = new byte[m.idx];
        Array.Copy(NetMsg.xmitData, b, m.idx);

        tdl.netView.RPC("r", mode, new object[] { b });
    }

    public static void sendRPC(TDLPlayer p, NetMsg m, string sourceKey)
    {
        // Forwards to the NetworkPlayer overload with this player's netPlayer.
        sendRPC(p.netPlayer, m, sourceKey);
    }

    public static void sendRPC(NetworkPlayer player, NetMsg m, string sourceKey)
    {
        // A guid of "0" is rejected along with null, with the same assert and nothing sent. This
        // overload neither checks a mode nor updates the debug counters.
        if ((m == null) || (player.guid == "0"))
        {
            DebugConsole.Assert(false, "Null packet message.");
            return;
        }

        if (m.idx == 0)
            m.prepPacket();

        byte[] b = new byte[m.idx];
        Array.Copy(NetMsg.xmitData, b, m.idx);

        tdl.netView.RPC("r", player, new object[] { b });
    }
    
    public static void sendRPCToAllExceptLocalAnd(NetworkPlayer notThisOne, NetMsg m, string sourceKey)
    {
        foreach (TDLPlayer player in tdl.players.Values)
        {
            // Skips the local player and the given player. Every other player gets a separate
            // targeted send.
            if ((player.isLocalPlayer == false) && (player.netPlayer != notThisOne))
                sendRPC(player, m, sourceKey);
        }
    }

    public void setCursorIf()
    {
        // The first matching case wins. In game with no in-game menu, a popped-over menu comes
        // first, then a scoped gun while aiming, then the world target. Outside the game the menu
        // cursor is always used.
        if (isInGame && !InGameMainMenu.inGameMenusAreOpen)  //Game
        {
            // Non-null only while aiming down sights, so scope cursors appear only then.
            PlayerInventoryItem gunCapable = LocalPlayerManager.p.aimDownSights ? LocalPlayerManager.p.inventory.getEquippedGun() : null;

            if (TDLMenuCommon.thisInstance.isPoppedOver())
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Menu);
            else if ((gunCapable != null) && ((eScopeType)gunCapable.lootEntry.scope != eScopeType.None))  //Combat
            {
                // A scope type other than Iron or Tactical makes no SetCursor call, so the
                // previous cursor stays.
                if ((eScopeType)gunCapable.lootEntry.scope == eScopeType.Iron)
                    InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Scope);
                else if ((eScopeType)gunCapable.lootEntry.scope == eScopeType.Tactical)
                    InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_ScopeTactical);
            }
            else if (LocalPlayerManager.p.cursorTarget == null)  //World
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Crosshair);
            else if (LocalPlayerManager.p.grabedDoorScript != null)
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_None);
            else if ((LocalPlayerManager.p.cursorTargetGameObject != null) && (LocalPlayerManager.p.cursorTargetGameObject.GetComponent<DoorCollisionHandler>() != null))
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Door);
            else if ((LocalPlayerManager.p.cursorTargetMoveable != null) && (LocalPlayerManager.p.cursorTargetMoveable.canBeDragged))
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Drag);
            else if ((LocalPlayerManager.p.cursorTargetMoveable != null) && (LocalPlayerManager.p.cursorTargetMoveable.canGoInInventory || LocalPlayerManager.p.cursorTargetMoveable.canBeCarried))
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Carry);
            else
                InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Crosshair);  //This case happens in some odd places... so it's here by default.
        }
        else  //Non game
            InGameHud.thisInstance.SetCursor(eCursorStyle.CursorStyle_Menu);
    }
    
    public void killLocal()
    {
        // r2 is a squared radius: 90000 is 300 squared, so zombies closer than 300 units in flat
        // distance are killed.
        double r2 = 90000;

        // The loop runs over a copy, so changes to Zombie.allZombies during startDie do not
        // disturb it.
        List<Zombie> zombieHit = new List<Zombie>(Zombie.allZombies);

        foreach (Zombie z in zombieHit)
        {
            if (z.wp.distFlatToSquared(LocalPlayerManager.p.tdlPlayer.wp) < r2)
                z.startDie(eDamageType.eDamageType_Blunt, LocalPlayerManager.p.tdlPlayer);
        }
    }

    //  If the advanced graphic options are empty then set them to default
    public static bool existingPlayerAdvancedGraphicsPrefs()
    {
        // True only when all seven keys exist. One missing key gives false.
        return ((PlayerPrefs.HasKey("shadows") && PlayerPrefs.HasKey("objectDensity")
            && PlayerPrefs.HasKey("objectDetail") && PlayerPrefs.HasKey("baseMap")
            && PlayerPrefs.HasKey("treeBillBoard") && PlayerPrefs.HasKey("treeDistance")
            && PlayerPrefs.HasKey("treeMaxLOD")));
    }

    public static void setDefaultAdvancedGraphicsPrefs()
    {
        // Writes the same seven keys that existingPlayerAdvancedGraphicsPrefs checks, with shadows
        // as a string and treeMaxLOD as an int. Save then writes them to storage.
        PlayerPrefs.SetString("shadows", "on");
        PlayerPrefs.SetFloat("objectDensity", 1.0f);
        PlayerPrefs.SetFloat("objectDetail", 1000f);
        PlayerPrefs.SetFloat("baseMap", 100f);
        PlayerPrefs.SetFloat("treeBillBoard", 40f);
        PlayerPrefs.SetFloat("treeDistance", 100f);
        PlayerPrefs.SetInt("treeMaxLOD", 10);
        PlayerPrefs.Save();
    }

    //  If the audio options are empty then set them to default
    public static bool existingPlayerAudioPrefs()
    {
        // Only globalVolume is checked, the one key setDefaultAudioPrefs writes.
        return ((PlayerPrefs.HasKey("globalVolume")));
    }

    public static void setDefaultAudioPrefs()
    {
        PlayerPrefs.SetFloat("globalVolume", 1.0f);
    }

    public void TakeScreenShot()
    {
        DateTime now = DateTime.Now;

        // CreateDirectory does nothing when the folder already exists.
        Directory.CreateDirectory(Application.persistentDataPath + "/ScreenShots");
        // The name is built from the date and the time to the second with ':' replaced by '-', so
        // shots a second or more apart keep their own files.
        Application.CaptureScreenshot(Application.persistentDataPath + "/ScreenShots/TDL" + now.Year + "-" + now.Month.ToString("00") + "-" + now.Day.ToString("00") + "-" + now.ToLongTimeString().Replace(':', '-') + ".png");
        Debug.Log("Screen Printed.");
    }

    public void forceTerrainReFlush()
    {
        Debug.Log("Forced flush of terrain.");
        // The whole rebuild runs under contentChangeLock, so other code taking the same lock sees
        // the origin, grid indices and terrain layers either before the change or after it.
        lock (ScenarioBlockThreads.contentChangeLock)
        {
            // The new center must be set before toClient, so the avatar is placed relative to the
            // new origin rather than the old one.
            WorldPosition.g_ClientWorldCenter = ScenarioBlock.findNearestBlockCorner(LocalPlayerManager.p.tdlPlayer.wp);
            ScenarioBlock.updateTerrainGridIndicies();
            
            LocalPlayerManager.p.avatar.transform.position = LocalPlayerManager.p.tdlPlayer.wp.toClient();
            TDLInputController.Singleton.reorigin();

            // Clears all tree instances. Each block refills its own trees and details in
            // reoriginBlock.
            tdl.globalTerrain.terrainData.treeInstances = new TreeInstance[0];

            // A new int array is all zeros, and it is sized [height, width] to match
            // SetDetailLayer. Writing it to every prototype layer clears all detail objects on the
            // terrain.
            int[,] detailPattern = new int[globalTerrain.terrainData.detailHeight, globalTerrain.terrainData.detailWidth];

            for (int i = 0; i < globalTerrain.terrainData.detailPrototypes.Length; i++)
            {
                globalTerrain.terrainData.SetDetailLayer(0, 0, i, detailPattern);
            }

            foreach (ScenarioBlock block in Scenario.Singleton.blocks.Values)
            {
                block.reoriginBlock();
            }	
        }
    }

    public void CheckLocalPlayerPositionAgainstGraphicsOrigin()
    {
        // Returns early when there is no active world or no local player.
        if (!Scenario.Singleton.isActiveWorld || LocalPlayerManager.p.tdlPlayer == null)
        {
            return;
        }
        Vector2 diffV = LocalPlayerManager.p.tdlPlayer.wp.DiffLocalPlanar(WorldPosition.g_ClientWorldCenter);
                
        // Either axis alone can trigger the shift, and the test uses >=. With a limit L, an offset
        // of (-L, 0) is enough.
        if ((Mathf.Abs(diffV.x) >= WorldPosition.MAX_PLAYER_DISTANCE_EITHER_AXIS) || (Mathf.Abs(diffV.y) >= WorldPosition.MAX_PLAYER_DISTANCE_EITHER_AXIS))
        {
            // On the first frame over the limit, the popup is shown and the method returns. On the
            // next frame, with the flag set, the shift runs. While the loading screen is visible,
            // the shift runs at once.
            if(!_hasAnnouncedReorigin && !LoadingScreen.visible)
            {
                PopupDialog.showMessageNoButtons("Loading...");
                _hasAnnouncedReorigin = true;
                return;
            }

            //Transition into new chunk.
            _hasAnnouncedReorigin = false;

            Debug.Log("Shifting World Graphics Origin.");
            forceTerrainReFlush();
            // Hides the "Loading..." popup once the rebuild is done.
            PopupDialog.visible = false;
        }
    }
}

public class QuadCutter
{
    /// <summary>
    /// Splits the quad along AC into ABC and ACD. It walks each grid cell of the snapped bounding
    /// box, splitting each cell along ul-lr, and clips both quad triangles against both cell
    /// triangles. Pieces are appended to r, which is never cleared.
    /// </summary>
    public static void cutQuad(Vector2 A, Vector2 B, Vector2 C, Vector2 D, ref List<Triangle> r)
    {
        float xMin = Mathf.Min(Mathf.Min(A.x, B.x), Mathf.Min(C.x, D.x));
        float yMin = Mathf.Min(Mathf.Min(A.y, B.y), Mathf.Min(C.y, D.y));
        float xMax = Mathf.Max(Mathf.Max(A.x, B.x), Mathf.Max(C.x, D.x));
        float yMax = Mathf.Max(Mathf.Max(A.y, B.y), Mathf.Max(C.y, D.y));

        // The box snaps outward to the grid. With the test quad and a spacing of 1, x spans
        // -1.5..4, giving xStart -2 and xEnd 4. Because the loop uses <=, x runs -2..4 (7 columns)
        // and the last column starts at xEnd.
        float xStart = Mathf.Floor(xMin / ScenarioBlock.heightMapMetersPerPoint) * ScenarioBlock.heightMapMetersPerPoint;
        float yStart = Mathf.Floor(yMin / ScenarioBlock.heightMapMetersPerPoint) * ScenarioBlock.heightMapMetersPerPoint;

        float xEnd = Mathf.Ceil(xMax / ScenarioBlock.heightMapMetersPerPoint) * ScenarioBlock.heightMapMetersPerPoint;
        float yEnd = Mathf.Ceil(yMax / ScenarioBlock.heightMapMetersPerPoint) * ScenarioBlock.heightMapMetersPerPoint;

        Triangle tri1 = new Triangle(A, B, C);
        Triangle tri2 = new Triangle(A, C, D);

        for (float y = yStart; y <= yEnd; y += ScenarioBlock.heightMapMetersPerPoint)
        {
            for(float x = xStart; x <= xEnd; x += ScenarioBlock.heightMapMetersPerPoint)
            {
                Vector2 ul = new Vector2(x, y);
                Vector2 ur = new Vector2(x + ScenarioBlock.heightMapMetersPerPoint, y);
                Vector2 lr = new Vector2(x + ScenarioBlock.heightMapMetersPerPoint, y + ScenarioBlock.heightMapMetersPerPoint);
                Vector2 ll = new Vector2(x, y + ScenarioBlock.heightMapMetersPerPoint);

                //Upper trianle part
                Triangle q = new Triangle(ul, ur, lr);

                List <Triangle> pieces;
                // Each quad triangle is fractured against the cell triangle separately, so r holds
                // pieces from both halves.
                pieces = TriangleCutter.fractureToTriangle(tri1, q);
                r.AddRange(pieces);
                pieces = TriangleCutter.fractureToTriangle(tri2, q);
                r.AddRange(pieces);

                //Lower trianle part
                q = new Triangle(ul, lr, ll);

                pieces = TriangleCutter.fractureToTriangle(tri1, q);
                r.AddRange(pieces);
                pieces = TriangleCutter.fractureToTriangle(tri2, q);
                r.AddRange(pieces);
            }
        }
    }

    /// <summary>
    /// Gives consecutive ids from 0 to each distinct position and UV pair, in the order first seen
    /// (A, B, C per triangle). The same position with a different UV gets its own id. Two triangles
    /// sharing an edge with matching UVs yield 4 ids. An empty list gives an empty dictionary.
    /// </summary>
    public static Dictionary<XYUV, int> makeVertexIdList(List<Triangle> ts)
    {
        if (ts.Count == 0)
            return new Dictionary<XYUV, int>();

        int vertOnNow = 0;
        Dictionary<XYUV, int> r = new Dictionary<XYUV, int>(ts.Count);

        for (int a = 0; a < ts.Count; a++)
        {
            XYUV hash = new XYUV(ref ts[a].A, ref ts[a].uvA);
            if (!r.ContainsKey(hash))
            {
                r[hash] = vertOnNow;
                vertOnNow++;
            }

            hash = new XYUV(ref ts[a].B, ref ts[a].uvB);
            if (!r.ContainsKey(hash))
            {
                r[hash] = vertOnNow;
                vertOnNow++;
            }

            hash = new XYUV(ref ts[a].C, ref ts[a].uvC);
            if (!r.ContainsKey(hash))
            {
                r[hash] = vertOnNow;
                vertOnNow++;
            }
        }

        return r;
    }

    public static void test()
    {
        Debug.Log("----- QuadCutter tests -----");

        // r starts empty, so the printed list holds only this quad's pieces.
        List<Triangle> r = new List<Triangle>();

        Vector2 A = new Vector2(2.5f, -0.5f);
        Vector2 B = new Vector2(4, 3);
        Vector2 C = new Vector2(-1.5f, 3.5f);
        Vector2 D = new Vector2(0.0f, 0.0f);

        Debug.Log("QuadCutter test 1 (expect 12 triangles)");
        cutQuad(A, B, C, D, ref r);
        TriangleCutter.debugTriangleList(r);
    }
}

public class UVCoordinateDefinition
{
    public Vector2 uvOrigin;
    public Vector2 vU;
    public Vector2 vV;
}

/// <summary>
/// The constructor sets only the corners, so every new triangle starts with UVs (0,0), (1,0) and
/// (0,1).
/// </summary>
public class Triangle
{
    public Vector2 A;
    public Vector2 B;
    public Vector2 C;

    public Vector2 uvA = new Vector2(0.0f, 0.0f);
    public Vector2 uvB = new Vector2(1.0f, 0.0f);
    public Vector2 uvC = new Vector2(0.0f, 1.0f);

    public Triangle(Vector2 a, Vector2 b, Vector2 c)
    {
        A = a;
        B = b;
        C = c;
    }

    /// <summary>
    /// All three CrossMag results must exceed 0.001. A result at or below it for any edge pair, as
    /// with collinear corners, returns false.
    /// </summary>
    public static bool isValidCCWOrderAndNotDegenerate(ref Vector2 A, ref Vector2 B, ref Vector2 C)
    {
        Vector2 ab = B - A;
        Vector2 bc = C - B;
        Vector2 ca = A - C;

        return ((MathHelpers.CrossMag(ab, bc) > 0.001f) && (MathHelpers.CrossMag(bc, ca) > 0.001f) && (MathHelpers.CrossMag(ca, ab) > 0.001f));
    }
}
