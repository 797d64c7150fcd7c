using UnityEngine;

/// <summary>
/// A chat line. createChatMsg shows it here and sends it on (a client to the server, the server to
/// every client); each receiver shows it and the server relays it to the other clients.
/// </summary>
public class ChatNetMsg : NetMsg
{
	eChatChannel chan;
	string playerName;
	string text;

	public ChatNetMsg() : base(eNetMsgId.eNetMsgId_ChatNetMsg, true, true)
	{
	}

	public ChatNetMsg(eChatChannel chan, string playerName, string text) : base(eNetMsgId.eNetMsgId_ChatNetMsg, true, true)
	{
		this.chan = chan;
		this.playerName = playerName;
		this.text = text;
	}

	public static void createChatMsg(eChatChannel chan, string text)
	{
		string name = LocalPlayerManager.p.gamerTag;
		ChatGuiScript.takeChat(chan, name, text, 0);

		if (Network.isServer)
		{
			TheDeadLinger.sendRPC(RPCMode.Others, new ChatNetMsg(chan, name, text), "ChatNetMsg");
		}
		else if (Network.isClient)
		{
			TheDeadLinger.sendRPC(RPCMode.Server, new ChatNetMsg(chan, name, text), "ChatNetMsg");
		}
	}

	public override void prepPacket()
	{
		base.prepPacket();
		writeByte((byte)chan);
		writeSmallString(playerName);
		writeString(text);
	}

	public override void takePacket()
	{
		chan = (eChatChannel)readByte();
		playerName = readSmallString();
		text = readString();
		ChatGuiScript.takeChat(chan, playerName, text, 0);
		relayServerToClientsIf("ChatNetMsg");
	}
}
