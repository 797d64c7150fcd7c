using UnityEngine;
using System;

/// <summary>
/// Full-screen fade overlay that can also draw the death screen. Awake stores the instance in
/// thisInstance, so the static activate/deactivate calls need Awake to have run first.
/// </summary>
public class CameraFade : MonoBehaviour
{
    public static Boolean visible = false;

    public static CameraFade thisInstance = null;
    public static void activateGUI()
    {
        thisInstance.gameObject.SetActive(true);
        visible = true;
    }

    public static void deactivateGUI()
    {
        thisInstance.gameObject.SetActive(false);
        visible = false;
    }

    public Texture2D YouAreDeadImage;

    private Texture2D m_FadeTexture;
    /// <summary>
    /// Larger GUI.depth draws further back, so 1 keeps this overlay under the pause menu at depth
    /// 0.
    /// </summary>
    public int GuiDepth = 1;  // TDL Edit - To push us below the pause menu a little bit.
    private GUIStyle m_BackgroundStyle = new GUIStyle();    // Style for Fade in out background (empty!)

    private Color m_CurrentScreenOverlayColor = new Color(0, 0, 0, 0);  // default starting color: black and fully transparenlt
    private Color m_TargetScreenOverlayColor = new Color(0, 0, 0, 0);       // default target color: black and fully transparenlt
    /// <summary>
    /// Alpha change per second, set by StartFade. Fading black from alpha 0 to 1 over 2 seconds
    /// gives a delta alpha of 0.5.
    /// </summary>
    private Color m_DeltaColor = new Color(0, 0, 0, 0);                                 // the delta-color is basically the "speed / second" at which the current alpha changes

    void Awake()
    {
        // TDL Edit - Shortcut for referencing this object without a singelton
        thisInstance = this;

        m_FadeTexture = new Texture2D(1, 1);                                                // create the fading texture
        m_BackgroundStyle.normal.background = m_FadeTexture;                // set up the fading style
        SetScreenOverlayColor(m_CurrentScreenOverlayColor);
    }

    void OnDestroy()
    {
        Destroy(m_FadeTexture);
    }

    /// <summary>
    /// Once alpha reaches 0 the whole object is switched off. Update and OnGUI then stop until
    /// StartFade calls activateGUI again.
    /// </summary>
    public void Update()
    {
        // TDL Edit - Automatically disable outselves when we have faded all the way back in.
        if (m_CurrentScreenOverlayColor.a <= 0)
        {
            deactivateGUI();
        }
    }

    // while fading is in progress, draw the fade-texture covering the whole screen
    void OnGUI()
    {
        // TDL Edit - Push us below the pause menu (which is at GUI Depth 0)
        GUI.depth = GuiDepth;

        // If fading is in progress... (stepped in the Repaint pass alone, which comes once a frame)
        if (Event.current.type == EventType.Repaint && m_CurrentScreenOverlayColor != m_TargetScreenOverlayColor)
        {
            // ... if the difference is very small, set the fade to the target value...
            if (Mathf.Abs(m_CurrentScreenOverlayColor.a - m_TargetScreenOverlayColor.a) < Mathf.Abs(m_DeltaColor.a) * Time.deltaTime)
            {
                // Snaps to the target when one more frame step would overshoot it. Zeroing the
                // delta afterwards keeps it from drifting on later frames.
                m_CurrentScreenOverlayColor = m_TargetScreenOverlayColor;
                SetScreenOverlayColor(m_CurrentScreenOverlayColor);
                m_DeltaColor = new Color(0, 0, 0, 0);
            
                // TDL Edit - this little triggers disables us when our color gets close to zero again, if this works right we don't need to go around and do deactivateGUI anywhere else
                if (m_CurrentScreenOverlayColor.a < 0.01f)
                    deactivateGUI();
            }
            // ... else if the diference is larger than the frame-distance that should be covered, continue fading...
            else
                SetScreenOverlayColor(m_CurrentScreenOverlayColor + m_DeltaColor * Time.deltaTime);
        }

        // only draw the texture when the alpha value is greater than 0
        if (m_CurrentScreenOverlayColor.a > 0)
            GUI.Label(new Rect(-10, -10, Screen.width + 10, Screen.height + 10), m_FadeTexture, m_BackgroundStyle);

        // TDL Edit - Overlay the death screen on top of the fade.
        if (LocalPlayerManager.p.tdlPlayer != null && LocalPlayerManager.p.tdlPlayer.shouldShowDeathScreen)
            DrawYouDiedScreenOverlay();
    }

    /// <summary>
    /// Draws the image about 100 pixels above centre, the cause just below centre, and the
    /// countdown under that. Needs YouAreDeadImage set in the inspector and a local tdlPlayer.
    /// </summary>
    public void DrawYouDiedScreenOverlay()
    {

        int width = 700;

        // YourDeadImage:
        float imageScale = 0.5f;
        // The image is drawn at half its size, so a 512x256 texture takes up 256x128 on screen.
        float imagewidth = YouAreDeadImage.width * imageScale;
        float imageheight = YouAreDeadImage.height * imageScale;
        GUI.DrawTexture(new Rect(Screen.width / 2 - imagewidth / 2, Screen.height / 2 - imageheight / 2 - 100, imagewidth, imageheight), YouAreDeadImage);

        // Cause of Death Text
        GUI.Label(new Rect(Screen.width / 2 - width / 2, Screen.height / 2 - 20, width, 100), LocalPlayerManager.p.tdlPlayer.DeathReason, TDLMenuCommon.thisInstance.tdlStyleSmallBlackCentered);

        // Survie in:
        GUI.Label(new Rect(Screen.width / 2 - width / 2, Screen.height / 2 + 50, width, 100), "Survive in " + LocalPlayerManager.p.tdlPlayer.surviveInSec, TDLMenuCommon.thisInstance.tdlStyleMediumBlackCentered);
    }

    // Set the color of the screen overlay
    public void SetScreenOverlayColor(Color newScreenOverlayColor)
    {
        m_CurrentScreenOverlayColor = newScreenOverlayColor;
        // The 1x1 texture is the fill for the background style, so the overlay color only reaches
        // the screen after SetPixel and Apply.
        m_FadeTexture.SetPixel(0, 0, m_CurrentScreenOverlayColor);
        m_FadeTexture.Apply();
    }

    // Fade the screen from the current to the target color, over "fadeDuration" time
    public void StartFade(Color newScreenOverlayColor, float fadeDuration)
    {
        // Activates first, because the object may have switched itself off after the last fade
        // ended.
        activateGUI();

        // If the fade duration is negative or zero just set the color since we can't divide by zero
        // and all fade effects would complete in 0 time anyway.
        if (fadeDuration <= 0)
        {
	        // A zero or negative duration applies the color at once and makes it the target, so an
	        // earlier fade stops there.
	        SetScreenOverlayColor(newScreenOverlayColor);
	        m_TargetScreenOverlayColor = newScreenOverlayColor;
        }
        else
        {
            m_TargetScreenOverlayColor = newScreenOverlayColor;
            // The delta comes from the current color, so a fade started in the middle of another
            // one continues from wherever the overlay is now.
            m_DeltaColor = (m_TargetScreenOverlayColor - m_CurrentScreenOverlayColor) / fadeDuration;
        }
    }
}
