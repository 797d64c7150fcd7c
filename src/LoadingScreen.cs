/*
 * Draws the loading screen while the local player's world is prepared, and starts the player's
 * participation in the game once networking allows it. activateGUI turns the object on and raises
 * beginShowFlag. The next Update makes the screen visible, clears terrain data and calls
 * kickstartGameParticipation once no network connection is pending. Each visible frame reads the
 * player's load progress, rotates a random blurb and tip, and calls switchToGame when progress
 * reaches 1. Start loads and wraps the text lines and lays out every rectangle once; OnGUI draws
 * from that state.
 */
using System.IO;
using System.Text;
using UnityEngine;

public class LoadingScreen : MonoBehaviour
{
	public static LoadingScreen thisInstance = null;

	public static bool beginShowFlag = false;
	
	public static bool visible = false;
	
	public int GuiDepth = 1;
	
	Rect barRect;
	public Texture loadingBarBackground;
	public Texture loadingBarProgress;
	public Texture loadingBarForeground;
	float backgroundAlpha = 0.5f;
	/// <summary>
	/// Load progress kept between 0 and 1; the bar fills this fraction of its width.
	/// </summary>
	float progressFrac;
	
	public Texture guiLoadingSpinner;
	float spinnerAngle;
	Vector2 spinnerPivot;
	Vector2 spinnerPos;
	Rect spinnerRect;
	
	public Texture BackgroundCurrent = null;
	public Texture BackgroundBlack = null;

	public Texture BackgroundAspen = null;
	public Texture BackgroundCity = null;
	public Texture BackgroundFarm = null;
	public Texture BackgroundGrassland = null;
	public Texture BackgroundMaple = null;
	public Texture BackgroundMixedForest = null;
	public Texture BackgroundMountains = null;
	public Texture BackgroundPine = null;
	public Texture BackgroundPrison = null;
	public Texture BackgroundRockland = null;
	public Texture BackgroundSea = null;
	public Texture BackgroundSuburban = null;
	public Texture BackgroundTown = null;

	Rect tipRect;
	Rect tipRectOffset;
	float tipTimer = 0f;	
	public int AdviceLineLength = 50;
	public TextAsset loadingFunnysFile;
	public TextAsset advicesFile;
	string tip = "Random Tip";

	bool waitingToKickstart = true;

	Rect loadingBlurbRect;
	Rect loadingBlurbRectOffset;
	float loadingBlurbTimer = 0f;
	string loadingBlurb = "Loading Blurb";

	//Following arrays are used to either get and parse our text files
	string[] loadingFunnys = new string[2] {"No loading_funnys.txt file?", "No loading_funnys.txt file?"};
	/// <summary>
	/// These two placeholder arrays stay in use when reading the matching text file throws.
	/// </summary>
	string[] advices = new string[2] {"No advices.txt file?", "No advices.txt file?"};
	public static void activateGUI()
	{		
		thisInstance.gameObject.SetActive( true);
		beginShowFlag = true;
	}

	public static void deactivateGUI()
	{		
		thisInstance.gameObject.SetActive( false);
	}

	void Awake()
	{       
		thisInstance = this;
		// The object starts inactive, so Start and Update first run only when activateGUI turns it
		// on.
		deactivateGUI();		
	}

	/// <summary>
	/// Maps the terrain point at wp to one of the Background textures. Every branch of the switch
	/// assigns BackgroundCurrent, with Biome_Unknown and any unlisted biome falling back to
	/// BackgroundSuburban. OnGUI calls this on each pass while a local player exists.
	/// </summary>
	public static void chooseBackground( WorldPosition wp)
	{
		TerrainVPoint point = TerrainVPoint.findOrCreate( wp);

		if( point.m_type == eVPointType.VPT_TERRAIN_MOUNTAIN ||  point.m_type == eVPointType.VPT_TERRAIN_PEAKS)		
		{
			thisInstance.BackgroundCurrent = thisInstance.BackgroundMountains;
		}
		
		switch( point.m_biome)
		{
			case eTerrainBiome.Biome_AspenForest:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundAspen;
				break;
			case eTerrainBiome.Biome_City:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundCity;
				break;
			case eTerrainBiome.Biome_FarmLand:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundFarm;
				break;
			case eTerrainBiome.Biome_Grassland:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundGrassland;
				break;
			case eTerrainBiome.Biome_MapleForest:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundMaple;
				break;
			case eTerrainBiome.Biome_MixedForest:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundMixedForest;
				break;			
			case eTerrainBiome.Biome_PineForest:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundPine;
				break;
			case eTerrainBiome.Biome_Prison:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundPrison;
				break;
			case eTerrainBiome.Biome_RockLands:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundRockland;
				break;
			case eTerrainBiome.Biome_Sea:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundSea;
				break;
			case eTerrainBiome.Biome_Suburban:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundSuburban;
				break;
			case eTerrainBiome.Biome_Town:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundTown;
				break;
			case eTerrainBiome.Biome_Unknown:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundSuburban;
				break;
			default:
				thisInstance.BackgroundCurrent = thisInstance.BackgroundSuburban;
				break;						
		}
	}

	void Start()
	{
		//Try and read the text files in the data folder.  If they don't exist, use the bundled text assets.
		try
		{
			// A file with the asset's name in the world storage folder takes precedence over the
			// bundled asset; text from the bundled asset is split on '\n' only.
			if (File.Exists(FileOperations.getWorldStoragePathPrefix() + "/" + loadingFunnysFile.name + ".txt"))
			{
				loadingFunnys = File.ReadAllLines(FileOperations.getWorldStoragePathPrefix() + "/" + loadingFunnysFile.name + ".txt");
			}
			else
			{
				loadingFunnys = loadingFunnysFile.text.Split('\n');
			}
		}
		catch (System.Exception ex)
		{
			// On failure the error is shown and logged, and loadingFunnys keeps whatever it held
			// before.
			PopupDialog.showDeferredBootError("Error parsing loading funnys " + loadingFunnysFile.name + " : " + ex.Message);
			DebugConsole.LogError("Error parsing funnys " + loadingFunnysFile.name + " : " + ex.Message);
		}

		try
		{
			if (File.Exists(FileOperations.getWorldStoragePathPrefix() + "/" + advicesFile.name + ".txt"))
			{
				advices = File.ReadAllLines(FileOperations.getWorldStoragePathPrefix() + "/" + advicesFile.name + ".txt");
			}
			else
			{
				advices = advicesFile.text.Split('\n');
			}
		}
		catch (System.Exception ex)
		{
			PopupDialog.showDeferredBootError("Error parsing loading advices " + advicesFile.name + " : " + ex.Message);
			DebugConsole.LogError("Error parsing advices " + advicesFile.name + " : " + ex.Message);
		}


		// Each line has any literal two-character backslash-n sequence turned into a space, and is
		// then rewrapped to AdviceLineLength by ChopText.
		for( int i = 0; i < loadingFunnys.Length; i++)
		{
			string s = loadingFunnys[i];
			s = s.Replace( @"\n", " ");
			s = ChopText( s, AdviceLineLength);
			loadingFunnys[i] = s;
		}

		for( int i = 0; i < advices.Length; i++)
		{
			string s = advices[i];
			s = s.Replace( @"\n", " ");
			s = ChopText( s, AdviceLineLength);
			advices[i] = s;
		}

		// The bar is centred horizontally with its top 150 pixels below screen centre: a
		// 600-pixel-wide background on 1920x1080 gives x 660, y 690.
		barRect = new Rect( Screen.width/2 - loadingBarBackground.width/2, Screen.height/2 + 150, loadingBarBackground.width, loadingBarBackground.height);

		tipRect = new Rect( barRect);
		// The tip sits 260 pixels above the bar and is 700 wide, centred on screen: x 610, y 430
		// for the example above.
		tipRect.y -= 260;
		tipRect.width = 700;
		tipRect.x = Screen.width/2 - tipRect.width/2;

		// The offset copies sit one pixel right and down; OnGUI draws black text there under white
		// text at the main rectangle, giving a drop shadow.
		tipRectOffset = tipRect;
		tipRectOffset.x += 1;
		tipRectOffset.y += 1;
		
		loadingBlurbRect = new Rect( barRect);
		loadingBlurbRect.y += 37;		
		loadingBlurbRectOffset = loadingBlurbRect;
		loadingBlurbRectOffset.x += 1;
		loadingBlurbRectOffset.y += 1;

		spinnerPos = new Vector2( barRect.xMax + 10, (barRect.yMax + barRect.yMin)/2 - guiLoadingSpinner.height /2);
		spinnerRect = new Rect( spinnerPos.x, spinnerPos.y, guiLoadingSpinner.width, guiLoadingSpinner.height);
		spinnerPivot = new Vector2( spinnerRect.xMin + spinnerRect.width * 0.5f, spinnerRect.yMin + spinnerRect.height * 0.5f);
	}
    
	//Function was made to work with a few lines instead of the whole huge paragraph that you are supposed to see in the text file.
	string ChopText( string s, int maxLen)
	{		
		// Wraps by turning the first space after every maxLen characters into a newline, so no
		// word is split and a line may run past maxLen. With maxLen 10, "aaaa bbbb cccc dddd"
		// passes the limit at the first c, and the space after cccc becomes a newline: "aaaa bbbb
		// cccc\ndddd". The count restarts after each newline.
		if( maxLen < 10)
			maxLen = 10;

		// A string shorter than maxLen is returned as it is; one of exactly maxLen also comes back
		// unchanged through the loop.
		if( maxLen > s.Length)
			return s;
		
		StringBuilder sb = new StringBuilder( s.Length);
		int curLen = 0;
		bool wantNewline = false;

		foreach( char c in s)
		{
			curLen++;
			if( curLen > maxLen)
				wantNewline = true;

			if( wantNewline && c == ' ')
			{
				wantNewline = false;
				curLen = 0;
				sb.Append( '\n');
			}
			else
			{
				sb.Append( c);
			}
		}
		
		return sb.ToString();
	}

	void Update()
	{		
		if( beginShowFlag)
		{
			beginShowFlag = false;
			visible = true;
			Scenario.Singleton.clearTerrainData();

			waitingToKickstart = true;
		}

		// This check comes before the visibility test, so a show waiting on a network connection
		// starts participation as soon as this machine is client or server.
		if( waitingToKickstart && ! isWaitingForNetConnection)
		{
			waitingToKickstart = false;
			kickstartGameParticipation();
		}

		if( ! visible)
			return;
		
		TDLMenuCommon.updateMenuBackgroundAnimation();

		if( LocalPlayerManager.p.tdlPlayer != null)
		{
			// Progress is refreshed only while the local player exists; otherwise the last value
			// is kept.
			progressFrac = LocalPlayerManager.p.tdlPlayer.spiral.initialProgress();
		}

		if( progressFrac < 0.0f)
			progressFrac = 0.0f;

		if( progressFrac > 1.0f)
			progressFrac = 1.0f;

		if( progressFrac >= 1.0f)
			switchToGame();
		
		loadingBlurbTimer -= Time.deltaTime;
		// The timer starts at 0, so a blurb is picked on the first visible frame and then every 3
		// seconds.
		if( loadingBlurbTimer <= 0)
		{
			loadingBlurbTimer = 3.0f;
			loadingBlurb = loadingFunnys[RandomGenerator.Singleton.nextInRange( 0, 1000) % loadingFunnys.Length];
		}

		tipTimer -= Time.deltaTime;
		if(  tipTimer <= 0)
		{
			tipTimer = 10.0f;
			// Random.value of 0.4567 gives 456, so with 20 tips the index is 456 % 20 = 16.
			tip = advices[(int)(Random.value * 1000) % advices.Length];
		}


	}

	/// <summary>
	/// True only when a network game is expected and this machine is not yet client or server; a
	/// solo game never waits.
	/// </summary>
	public static bool isWaitingForNetConnection
	{	
		get
		{
			if( ! TheDeadLinger.tdl.isNetworkGameExpected)
				return false;

			return( ! Network.isClient && ! Network.isServer);
		}
	}

	public static void beginShow()
	{
		beginShowFlag = true;
		visible = true;
	}

	void OnGUI()
	{
		GUI.depth = GuiDepth;
		
		if( ! visible)
			return;
		
		if( LocalPlayerManager.p && LocalPlayerManager.p.tdlPlayer)
		{
			chooseBackground( LocalPlayerManager.p.tdlPlayer.wp);
		}

		if( TDLMenuCommon.thisInstance.tdlSkin != null)
		{ 
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
	
		GUI.DrawTexture( new Rect( 0, 0, Screen.width, Screen.height), BackgroundCurrent, ScaleMode.StretchToFill);
		
		// OnGUI runs more than once per frame for different events; advancing only on Repaint
		// turns the spinner 30 degrees per second.
		if( Event.current.type == EventType.Repaint)
			spinnerAngle += Time.deltaTime * 30.0f;
		
		Matrix4x4 m = GUI.matrix; 
		GUIUtility.RotateAroundPivot( spinnerAngle, spinnerPivot);
		GUI.DrawTexture( spinnerRect, guiLoadingSpinner);
		GUI.matrix = m;
	
		GUI.DrawTexture( barRect, loadingBarBackground);

		GUI.Label( tipRectOffset, tip, TDLMenuCommon.thisInstance.tdlStyleSmallBlack);
		GUI.Label( tipRect, tip, TDLMenuCommon.thisInstance.tdlStyleSmallWhite);		

		GUI.Label( loadingBlurbRectOffset, loadingBlurb, TDLMenuCommon.thisInstance.tdlStyleSmallBlack);
		GUI.Label( loadingBlurbRect, loadingBlurb, TDLMenuCommon.thisInstance.tdlStyleSmallWhite);		
		
		// Filled part of the bar: with a 600-pixel bar and progress 0.25 it is 150 pixels wide,
		// and the foreground is drawn over it.
		Rect rectFilled = new Rect( barRect.x, barRect.y, barRect.width * progressFrac, barRect.height);
		GUI.DrawTexture( rectFilled, this.loadingBarProgress);
		GUI.DrawTexture( barRect, loadingBarForeground);
		
		TDLMenuCommon.thisInstance.showTDLName( true);
		TDLMenuCommon.thisInstance.showTDLFooter();
	}

	/// <summary>
	/// Called once per show. A client sends the server a login message carrying the local uid and
	/// gamer tag. A host or solo game builds the local player itself, with a fresh inventory, a new
	/// object uid and a semi-random entering-world position, then checks that position against the
	/// graphics origin. Only the solo branch copies the gamer tag onto the created player.
	/// </summary>
	void kickstartGameParticipation()
	{
		if( Network.isClient)
		{
			DebugConsole.Log( "Sending login request...");
			DebugConsole.Assert( LocalPlayerManager.p.steamUid != 0, "User not logged into Melterix Net before game join.");
			LoginNetMsg loginMsg = new LoginNetMsg( LocalPlayerManager.p.steamUid, LocalPlayerManager.p.gamerTag);
			TheDeadLinger.sendRPC( RPCMode.Server, loginMsg, "LoginNetMsg (client)");
		}
		else if( Network.isServer)
		{	
			DebugConsole.Log( "Hosting server...");
			LocalPlayerManager.p.inventory = new PlayerInventory( LocalPlayerManager.p.steamUid);
			TDLPlayer.createLocalPlayer( Network.player, 
                LocalPlayerManager.p.steamUid,
                WorldObject.getNextUid(),
                Scenario.Singleton.pickSemiRandomPlayerWorldPosition(LocalPlayerManager.p.steamUid, Scenario.eSpawnPositionStyle.eSpawnPositionStyle_EnteringWorld));
            TDLPlayer.ensureMinimalInventory( LocalPlayerManager.p.inventory);			
			TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();			
		}
		else
		{
			DebugConsole.Log( "Solo Game Start");
			LocalPlayerManager.p.inventory = new PlayerInventory( LocalPlayerManager.p.steamUid);
			TDLPlayer.createLocalPlayer( Network.player, 
			    LocalPlayerManager.p.steamUid,
			    WorldObject.getNextUid(),
			     Scenario.Singleton.pickSemiRandomPlayerWorldPosition(LocalPlayerManager.p.steamUid, Scenario.eSpawnPositionStyle.eSpawnPositionStyle_EnteringWorld));
			TDLPlayer.ensureMinimalInventory( LocalPlayerManager.p.inventory);			
			TheDeadLinger.tdl.CheckLocalPlayerPositionAgainstGraphicsOrigin();			
			LocalPlayerManager.p.tdlPlayer.gamerTag = LocalPlayerManager.p.gamerTag;			
		}
	}

	/// <summary>
	/// Hides the screen and, if a CameraFade exists, sets a white overlay and fades it to
	/// transparent white with 5.0 as the fade time; the object itself stays active.
	/// </summary>
	void switchToGame()
	{
		visible = false;

		if( CameraFade.thisInstance != null)
		{
			CameraFade.thisInstance.SetScreenOverlayColor( Color.white);
			CameraFade.thisInstance.StartFade( new Color( 1.0f, 1.0f, 1.0f, 0.0f), 5.0f);
		}
	}
}
