/*
 * Static helpers that play AudioController clips by key and log a warning on the debug console for
 * unknown keys. Some variants relay the sound over the network or build the key from an entity
 * name and suffix with a default fallback; Awake keeps the latest instance in Instance.
 */
using UnityEngine;

public class SfxScripts : MonoBehaviour {

    public static SfxScripts Instance = null;

    void Awake() {
        Instance = this;    // singelton because we need just one for multiple AudioController calls.
    }

    public static void startMenuMusicTracks() {
        AudioController.StopMusic();
        AudioController.PlayMusic("menu_music");
    }

    public static void startInGameMusicTracks() {
        AudioController.StopMusic();
        AudioController.PlayMusic("general_music");
    }

    /// <summary>
    /// Returns the clip played on the given transform, or null for an unknown key, which stopClip
    /// accepts.
    /// </summary>
    public static AudioObject startClip(Transform tr, string key) {
        if (AudioController.IsValidAudioID(key)) {
            return AudioController.Play( key, tr );
        }
        DebugConsole.LogWarning( "Unknown Sfx " + key );
        return null;
    }

    public static void stopClip( AudioObject ao ) {
        if ( ao == null ) {
            return;
        }
        // Stops with a 0.2 second fade rather than cutting off.
        ao.Stop( 0.2f );
    }

    public static void PlaySfx(string key) {
        if (AudioController.IsValidAudioID(key)) {
            AudioController.Play(key);
            return;
        }
        DebugConsole.LogWarning( "Unknown Sfx " + key );
    }

    /// <summary>
    /// Plays locally without using wp; with sendOnNetwork set, the server sends key and position to
    /// all others and a client sends them to the server, while an offline game sends nothing.
    /// </summary>
    public static void PlaySfx( string key, WorldPosition wp, bool sendOnNetwork ) {
        if (AudioController.IsValidAudioID(key)) {
            AudioController.Play( key );
            if (sendOnNetwork) {
                if ( Network.isServer ) {
                    AudioEventNetMsg msg = new AudioEventNetMsg( key, ref wp );
                    TheDeadLinger.sendRPC( RPCMode.Others, msg, "Sfx(1)" );
                } else if ( Network.isClient ) {
                    AudioEventNetMsg msg = new AudioEventNetMsg( key, ref wp );
                    TheDeadLinger.sendRPC( RPCMode.Server, msg, "Sfx(2)" );
                }
            }
            return;
        }
        DebugConsole.LogWarning("Unknown Sfx " + key);
    }

    /// <summary>
    /// Checks both parts first, then tries entityName_suffix and falls back to default_suffix: for
    /// "crate" and "hit" it tries crate_hit, then default_hit, and otherwise warns naming
    /// crate_hit.
    /// </summary>
    public static void PlaySfx(string entityName, string suffix) {
        if (entityName == null || entityName.Length == 0) {
            DebugConsole.LogWarning( "null or empty entityName in PlaySfx, " + suffix );
            return;
        }
        if (suffix == null || suffix.Length == 0) {
            DebugConsole.LogWarning( "null or empty suffix in PlaySfx, entity name " + entityName );
            return;
        }

        string key = entityName + "_" + suffix;
        if (AudioController.IsValidAudioID(key)) {
            AudioController.Play(key);
            return;
        }
        key = "default_" + suffix;
        if (AudioController.IsValidAudioID(key)) {
            AudioController.Play(key);
            return;
        }
        DebugConsole.LogWarning("Unknown Sfx " + entityName + "_" + suffix);
    }

    /// <summary>
    /// These object-based overloads null-check their argument, then forward its entity name to the
    /// string version.
    /// </summary>
    public static void PlaySfx( Entity e, string suffix ) {
        if ( e == null ) {
            DebugConsole.LogWarning( "null entity in PlaySfx, " + suffix );
            return;
        }
        PlaySfx( e.entityName, suffix );
    }

    public static void PlaySfx( WorldObject o, string suffix ) {
        if ( o == null ) {
            DebugConsole.LogWarning( "null World Objectin PlaySfx, " + suffix );
            return;
        }
        PlaySfx( o.entity.entityName, suffix );
    }

    public static void PlaySfx( PlayerInventoryItem e, string suffix ) {
        if (e == null) {
            DebugConsole.LogWarning("null inventory item in PlaySfx, " + suffix);
            return;
        }
        PlaySfx( e.entity.entityName, suffix );
    }
}
