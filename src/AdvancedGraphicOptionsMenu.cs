/*
 * Draws an advanced graphics settings screen with Unity's immediate-mode GUI and holds the
 * player's edits in fields until they are committed to PlayerPrefs. Start writes defaults if no
 * stored values exist and then loads the stored values. OnGUI redraws the layout every frame, and
 * its sliders and the shadows toggle change the fields directly. Reset reloads the defaults, while
 * Done writes every field back, saves, and hands control to GraphicOptionsMenu. Other menus show
 * or hide this screen through the static visible flag and the instance stored in Awake.
 */
using UnityEngine;

public class AdvancedGraphicOptionsMenu : MonoBehaviour {

    /// <summary>
    /// Set in Awake; the static activate and deactivate methods reach this menu's GameObject
    /// through it, so Awake must have run before they are called.
    /// </summary>
    public static AdvancedGraphicOptionsMenu thisInstance = null;

    public  int GuiDepth = 1;

    /// <summary>
    /// Shared switch read by both Update and OnGUI; when it is false, OnGUI draws nothing and
    /// Update turns the GameObject off.
    /// </summary>
    public static bool visible;

    /// <summary>
    /// Holds the shadows setting as the text shown on its toggle button; it is read from and
    /// written to the "shadows" key.
    /// </summary>
    string onOffString;

    private Vector2 scrollPos = new Vector2(0, 0);
    private int topScrollPad = 100;
    private int leftScrollPad = 200;

    /// <summary>
    /// Working copies of the stored settings; slider edits reach PlayerPrefs only when Done is
    /// pressed.
    /// </summary>
    private float objectDensitySliderValue;
    private float objectDetailSliderValue;
    private float baseMapSliderValue;
    private float treeBillBoardSliderValue;
    private float treeDistanceSliderValue;
    private int treeMaxFullLODSliderValue;

    private GUIStyle settingInfoStyle;
	//---------
	// static functions
	//---------
	public static void activateGUI()
	{
		//enable the advanced graphics menu gui
        AdvancedGraphicOptionsMenu.thisInstance.gameObject.SetActive(true);

        AdvancedGraphicOptionsMenu.visible = true;
	}
	//---------
	public static void deactivateGUI()
	{
        AdvancedGraphicOptionsMenu.visible = false;
		
		//disable the advanced graphics menu gui
        AdvancedGraphicOptionsMenu.thisInstance.gameObject.SetActive(false);
	}

	//---------
	// non static functions
	//---------
    void Awake()
    {
        thisInstance = this;
    }

    void Start()
    {
        // Defaults are written before the read below, so setPlayerPrefs loads stored values rather
        // than keys that were never set.
        if (!TheDeadLinger.existingPlayerAdvancedGraphicsPrefs())
        {
            TheDeadLinger.setDefaultAdvancedGraphicsPrefs();
        }

        setPlayerPrefs();

        // Taken once at start, so OnGUI keeps using whatever style TDLMenuCommon held at that
        // moment.
        settingInfoStyle = TDLMenuCommon.thisInstance.tdlStyleSmallBlack;
    }

	//---------
	void Update()
	{	
        // Covers the flag being cleared directly rather than through deactivateGUI, and disables
        // the GameObject to match.
        if (!AdvancedGraphicOptionsMenu.visible)
		{
            AdvancedGraphicOptionsMenu.deactivateGUI();
		}
	}
    //---------
    void OnGUI()
    {
        GUI.depth = GuiDepth;

        if (!AdvancedGraphicOptionsMenu.visible)
            return;

        //setup the skin
        if (TDLMenuCommon.thisInstance.tdlSkin != null)
        {
            GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
        }

        //setup any custom styles
        GUIStyle tdlWindowStyle = new GUIStyle();
        tdlWindowStyle.border = new RectOffset(20, 20, 20, 20);

        TDLMenuCommon.thisInstance.fillMenuBackground();

        GUILayout.BeginHorizontal();
        GUILayout.Space(20);
        GUILayout.BeginVertical();
        GUILayout.Space(10);
        GUILayout.Label("Advanced Graphics Options");
        GUILayout.Space(10);

        // Only the width and height are used, to size the scroll view; on a 1920 by 1080 screen
        // this gives 1700 wide and 960 tall.
        Rect scrollRect = new Rect(leftScrollPad, topScrollPad, Screen.width - leftScrollPad - 20, Screen.height - topScrollPad - 20);

        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        GUILayout.Space(50);
		
		if(GUILayout.Button("Reset"))
		{	
            SfxScripts.PlaySfx("menu_click");
            // Overwrites the stored prefs with defaults and reloads the fields from them, so Reset
            // takes effect on the sliders at once and does not wait for Done.
            TheDeadLinger.setDefaultAdvancedGraphicsPrefs();
            setPlayerPrefs();
		}
        GUILayout.Space(50);

		if(GUILayout.Button("Done"))
		{
            SfxScripts.PlaySfx("menu_click");
            // Writes every field, including ones the player left untouched, under the same keys
            // that setPlayerPrefs reads.
            PlayerPrefs.SetString("shadows", onOffString);
            PlayerPrefs.SetFloat("objectDensity", objectDensitySliderValue);
            PlayerPrefs.SetFloat("objectDetail", objectDetailSliderValue);
            PlayerPrefs.SetFloat("baseMap", baseMapSliderValue);
            PlayerPrefs.SetFloat("treeBillBoard", treeBillBoardSliderValue);
            PlayerPrefs.SetFloat("treeDistance", treeDistanceSliderValue);
            PlayerPrefs.SetInt("treeMaxLOD", treeMaxFullLODSliderValue);

            PlayerPrefs.Save();

            // Hides this menu and returns to the graphics options menu.
            AdvancedGraphicOptionsMenu.deactivateGUI();
            GraphicOptionsMenu.activateGUI();
            
		}

        GUILayout.EndVertical();
        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Setting");
        GUILayout.Label("Value");
        GUILayout.EndHorizontal();

        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width(scrollRect.width), GUILayout.Height(scrollRect.height));

        GUILayout.BeginVertical();

        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Shadows", settingInfoStyle, GUILayout.Width(400));

        if (GUILayout.Button(onOffString, settingInfoStyle, GUILayout.Width(180)))
        {
            SfxScripts.PlaySfx("menu_click");
            // A click turns "on" into "off", and any other text, such as "off", into "on".
            if (onOffString.Equals("on"))
            {
                onOffString = "off";
            }
            else
            {
                onOffString = "on";
            }
        }

        GUILayout.EndHorizontal();

        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Object density", settingInfoStyle, GUILayout.Width(400));

        objectDensitySliderValue = GUILayout.HorizontalSlider(objectDensitySliderValue, 0.0f, 1.0f, GUILayout.Width(200));
        GUILayout.Label("" + objectDensitySliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();


        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Object detail", settingInfoStyle, GUILayout.Width(400));

        objectDetailSliderValue = GUILayout.HorizontalSlider(objectDetailSliderValue, 10.0f, 1000.0f, GUILayout.Width(200));
        GUILayout.Label("" + objectDetailSliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();

        

        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Tree render distance", settingInfoStyle, GUILayout.Width(400));

        treeDistanceSliderValue = GUILayout.HorizontalSlider(treeDistanceSliderValue, 100.0f, 2000.0f, GUILayout.Width(200));
        GUILayout.Label("" + treeDistanceSliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();


        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Tree Billboard Distance", settingInfoStyle, GUILayout.Width(400));

        treeBillBoardSliderValue = GUILayout.HorizontalSlider(treeBillBoardSliderValue, 10.0f, 200.0f, GUILayout.Width(200));
        GUILayout.Label("" + treeBillBoardSliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();

        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Maximum trees to render", settingInfoStyle, GUILayout.Width(400));

        // The slider works in floats from 10 to 50, and the cast truncates, so 23.9 is stored as
        // 23. That int is then passed back in as the slider's start value on the next frame.
        treeMaxFullLODSliderValue = (int)GUILayout.HorizontalSlider(treeMaxFullLODSliderValue, 10.0f, 50.0f, GUILayout.Width(200));
        // Formatting an int with "0.00" adds two zero decimals, so 23 is shown as 23.00.
        GUILayout.Label("" + treeMaxFullLODSliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();


        GUILayout.Space(10);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Basemap Distance", settingInfoStyle, GUILayout.Width(400));

        baseMapSliderValue = GUILayout.HorizontalSlider(baseMapSliderValue, 100.0f, 2000.0f, GUILayout.Width(200));
        GUILayout.Label("" + baseMapSliderValue.ToString("0.00"), settingInfoStyle, GUILayout.Width(180));

        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        GUILayout.EndHorizontal();



        GUILayout.EndVertical();
        GUILayout.EndHorizontal();
    }

    /// <summary>
    /// Loads every field from PlayerPrefs. It runs at start and after Reset, and it discards any
    /// slider changes that were not saved.
    /// </summary>
    void setPlayerPrefs()
    {
        onOffString = PlayerPrefs.GetString("shadows");
        objectDensitySliderValue = PlayerPrefs.GetFloat("objectDensity");
        objectDetailSliderValue = PlayerPrefs.GetFloat("objectDetail");
        baseMapSliderValue = PlayerPrefs.GetFloat("baseMap");
        treeBillBoardSliderValue = PlayerPrefs.GetFloat("treeBillBoard");
        treeDistanceSliderValue = PlayerPrefs.GetFloat("treeDistance");
        treeMaxFullLODSliderValue = PlayerPrefs.GetInt("treeMaxLOD");
    }
}
