/*
 * Draws the audio settings screen with Unity's immediate-mode GUI; the screen holds a single
 * global volume between 0 and 1. Start writes default audio prefs when none exist, loads the
 * volume and applies it to AudioController, so the stored level takes effect before the menu is
 * ever opened. While the screen is visible, a slider edits the value. Done or the Escape key saves
 * the value, applies it and returns to SettingsMenu, and Reset reloads the defaults.
 */
using UnityEngine;

public class AudioOptionsMenu : MonoBehaviour {

    /// <summary>
    /// Set in Awake and used by the static activate and deactivate methods to switch this
    /// GameObject on and off.
    /// </summary>
    public static AudioOptionsMenu thisInstance = null;

    public int GuiDepth = 1;

	public static bool visible;

    private Vector2 scrollPos = new Vector2(0, 0);
    private int topScrollPad = 100;
    private int leftScrollPad = 200;

    /// <summary>
    /// Volume from 0 to 1; it is applied to AudioController only at start and on Done or Escape.
    /// </summary>
    private float volumeSliderValue;

	//---------
	// static functions
	//---------
	public static void activateGUI()
	{
		//enable the audio menu gui
		AudioOptionsMenu.thisInstance.gameObject.SetActive(true);

		AudioOptionsMenu.visible = true;
	}
	//---------
	public static void deactivateGUI()
	{
		AudioOptionsMenu.visible = false;

		//disable the audio menu gui
		AudioOptionsMenu.thisInstance.gameObject.SetActive(false);
	}

	//---------
	// non static functions
	//---------
    public void Awake()
    {
        thisInstance = this;
    }

	void Start()
	{
        // Defaults are written first, so the read below finds a stored volume.
        if (!TheDeadLinger.existingPlayerAudioPrefs())
        {
            TheDeadLinger.setDefaultAudioPrefs();
        }

        setPlayerPrefs();
        AudioController.SetGlobalVolume(volumeSliderValue);
	}

	//---------
	void Update()
	{	
		if(!AudioOptionsMenu.visible)
		{
			AudioOptionsMenu.deactivateGUI();
		}

        else if (!TheDeadLinger.EscapeConsumed && Input.GetKeyUp(KeyCode.Escape))
        {
            SfxScripts.PlaySfx("menu_click");

            PlayerPrefs.SetFloat("globalVolume", volumeSliderValue);
            PlayerPrefs.Save();
            
            AudioController.SetGlobalVolume(volumeSliderValue);
            
            AudioOptionsMenu.deactivateGUI();
            SettingsMenu.activateGUI();
        }
	}
	//---------
	void OnGUI()
	{
		GUI.depth = GuiDepth;

		if(!AudioOptionsMenu.visible)
			return;
		
		//setup the skin
		if(TDLMenuCommon.thisInstance.tdlSkin != null)
		{
			GUI.skin = TDLMenuCommon.thisInstance.tdlSkin;
		}
		
		//setup any custom styles
		GUIStyle tdlWindowStyle = new GUIStyle();
		tdlWindowStyle.border = new RectOffset(20, 20, 20, 20);
		
        // Passes 0.5 while a game is running and 1.0 otherwise.
        TDLMenuCommon.thisInstance.fillMenuBackground(TheDeadLinger.tdl.isInGame ? 0.5f : 1.0f);
		
		GUILayout.BeginHorizontal();
		GUILayout.Space(20);
		GUILayout.BeginVertical();
        GUILayout.Space(10);
        GUILayout.Label("Audio Options");
		GUILayout.Space(10);

        // Only the width and height are used, to size the scroll view: the screen size minus 220
        // across and minus 120 down.
        Rect scrollRect = new Rect(leftScrollPad, topScrollPad, Screen.width - leftScrollPad - 20, Screen.height - topScrollPad - 20);

        GUILayout.BeginHorizontal();
        GUILayout.BeginVertical();
        GUILayout.Space(50);

        if (GUILayout.Button("Reset"))
        {
            SfxScripts.PlaySfx("menu_click");
            TheDeadLinger.setDefaultAudioPrefs();
            // Reset only reloads the field from the default prefs; the audible volume changes
            // later, when Done or Escape applies it.
            setPlayerPrefs();
        }
        GUILayout.Space(50);

        if (GUILayout.Button("Done"))
        {
            SfxScripts.PlaySfx("menu_click");

            PlayerPrefs.SetFloat("globalVolume", volumeSliderValue);
            PlayerPrefs.Save();

            AudioController.SetGlobalVolume(volumeSliderValue);
                        
            AudioOptionsMenu.deactivateGUI();
            SettingsMenu.activateGUI();
        }

        GUILayout.EndVertical();

        GUILayout.BeginVertical();

        GUILayout.BeginHorizontal();
        GUILayout.Label("Setting");
        GUILayout.Label("Value");
        GUILayout.EndHorizontal();

        scrollPos = GUILayout.BeginScrollView(scrollPos, GUILayout.Width(scrollRect.width), GUILayout.Height(scrollRect.height));

        GUILayout.BeginVertical();

        GUILayout.Space(20);
        GUILayout.BeginHorizontal();
        GUILayout.Label("Global Volume", TDLMenuCommon.thisInstance.tdlStyleSmallBlack, GUILayout.Width(400));

        volumeSliderValue = GUILayout.HorizontalSlider(volumeSliderValue, 0.0f, 1.0f, GUILayout.Width(200));
        // The volume is shown as a percentage, so a value of 0.75 reads 75.00%.
        GUILayout.Label("" + (volumeSliderValue * 100.0f).ToString("0.00") + "%", TDLMenuCommon.thisInstance.tdlStyleSmallBlack, GUILayout.Width(180));

        GUILayout.EndHorizontal();

        GUILayout.EndVertical();
        GUILayout.EndScrollView();

        GUILayout.EndHorizontal();


        GUILayout.EndVertical();
        GUILayout.EndHorizontal();	
	}

    /// <summary>
    /// Called at start and after Reset; it overwrites any slider position that was not saved.
    /// </summary>
    void setPlayerPrefs()
    {
        volumeSliderValue = PlayerPrefs.GetFloat("globalVolume");
    }
}
