/*
 * Sends a sound clip name and world position over the network. takePacket reads the fields in the
 * order prepPacket writes them, plays the clip, then relays the message from server to clients.
 */
using UnityEngine;

public class AudioEventNetMsg : NetMsg {
	public string audioClipName;
	public WorldPosition wp;

	public AudioEventNetMsg() : base(eNetMsgId.eNetMsgId_AudioEventNetMsg, true, true)
	{
	}

	public AudioEventNetMsg(string clip, ref WorldPosition wp) : base(eNetMsgId.eNetMsgId_AudioEventNetMsg, true, true)
	{
		DebugConsole.Assert(clip.Length <= 255, "Audio CLip Names must be less than 256 characters long.");
		this.audioClipName = clip;
		this.wp = new WorldPosition(wp);
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeSmallString(audioClipName);
		writeWP(wp);
	}
	
	public override void takePacket()
	{
		audioClipName = readSmallString();
		wp = readWP();
		// A zero position plays the clip without a location; any other position plays it at wp.
		if(wp.isZero)
			SfxScripts.PlaySfx(audioClipName);
		else 
			SfxScripts.PlaySfx(audioClipName, wp, false);
		relayServerToClientsIf("AudioEventNetMsg");
	}
}
