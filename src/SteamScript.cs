using System;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using ManagedSteam.Exceptions;
using UnityEngine;

/// <summary>
/// Starts Steam once per run, keeps it across scene loads and fills in the local player's Steam id
/// and persona name.
/// </summary>
public class SteamScript : MonoBehaviour
{
    /// <summary>
    /// Shortcut to the steam interface. Will be null if Steam is not initialized.
    /// </summary>
    public static Steam SteamInterface { get; private set; }

    // Used to clean up if OnDestroy is called
    private static SteamScript activeInstance;

    /// <summary>
    /// Last startup status message.
    /// </summary>
    public static string status;

    void Awake() {
        // A second instance made when a scene loads sees Steam already running and destroys
        // itself.
        if (SteamInterface == null) {
            bool hadException = false;
            // initialize Steam
            try {
                SteamInterface = Steam.Initialize();
            } catch (AlreadyLoadedException e) {
                status = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
                Debug.LogError( status, this );
                Debug.LogError( e.Message, this );
                DebugConsole.LogError( status );
                DebugConsole.LogError( e.Message );
                hadException = true;
            }
            catch (SteamInitializeFailedException e) {
                status = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
                Debug.LogError( status, this );
                Debug.LogError( e.Message, this );
                DebugConsole.LogError( status );
                DebugConsole.LogError( e.Message );
                hadException = true;
            }
            catch (SteamInterfaceInitializeFailedException e) {
                status = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
                Debug.LogError( status, this );
                Debug.LogError( e.Message, this );
                DebugConsole.LogError( status );
                DebugConsole.LogError( e.Message );
                hadException = true;
            }
            catch (DllNotFoundException e) {
                status = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
                Debug.LogError( status, this );
                Debug.LogError( e.Message, this );
                DebugConsole.LogError( status );
                DebugConsole.LogError( e.Message );
                hadException = true;
            }

            // After any startup failure SteamInterface stays null, and every later use checks for
            // null.
            if ( hadException ) {
                SteamInterface = null;
            } else {
                status = "Steamworks initialized and ready to use.";

                // Only the instance that started Steam survives scene loads and may clean up in
                // OnDestroy.
                DontDestroyOnLoad( this );
                SteamScript.activeInstance = this;

                SteamInterface.ExceptionThrown += ExceptionThrown;

                // Listen to the overlay toggle event. Called when the overlay is activated and deactivated.
                SteamInterface.Friends.GameOverlayActivated += OverlayToggle;

                DebugConsole.Log( status );
                DebugConsole.Log( "Steam user is: " + SteamInterface.User.GetSteamID().ToString() );
                DebugConsole.Log( "Steam user name: " + SteamInterface.Friends.GetPersonaName() );
                // The id and name come from Steam only when startup worked; otherwise they are
                // never set here.
                LocalPlayerManager.p.steamUid = SteamInterface.User.GetSteamID().AsUInt64;
                LocalPlayerManager.p.gamerTag = SteamInterface.Friends.GetPersonaName();
            }
        } else {
            // If Steam is already initialized a new scene has probably been reloaded and we destroy this new instance.
            Destroy( this );
        }
    }

    private void OverlayToggle( GameOverlayActivated value ) {
        if ( value.Active ) {
            DebugConsole.Log( "Overlay shown" );
        } else {
            DebugConsole.Log( "Overlay closed" );
        }
    }
    private void ExceptionThrown( Exception e ) {
        DebugConsole.LogError( e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace );
    }

    // Update is called once per frame
    void Update() {
        // Steamworks caches callback messages so they can be sent
        // at your convenience. This will process any waiting messages.
        if ( SteamInterface != null ) {
            // Steam callbacks, including the overlay and exception events above, fire only from
            // this per-frame call.
            SteamInterface.Update();
        }

        // Open overlay to a friend request
        if ( Input.GetKey( KeyCode.LeftShift ) && Input.GetKeyDown( KeyCode.Tab ) && SteamInterface != null ) {
            SteamInterface.Friends.ActivateGameOverlay( OverlayDialog.OWT_FRIENDADD );
        }
    }

    void OnDestroy() {
        // Only the instance that started Steam shuts it down, so destroying a duplicate leaves
        // Steam running.
        if ( activeInstance == this ) {
            activeInstance = null;
            Cleanup();
        }
    }

    private void OnApplicationQuit() {
        Cleanup();
    }

    private void Cleanup() {
        if ( SteamInterface != null ) {
            // If run through the editor we use the normal shutdown to allow unloading, but if run from a standalone we'll do regular managed resource release
            if ( Application.isEditor ) {
                SteamInterface.ReleaseManagedResources();
            } else {
                SteamInterface.Shutdown();
            }
            // Cleared so a second Cleanup, from OnDestroy after quit, does nothing.
            SteamInterface = null;
        }
    }
}
