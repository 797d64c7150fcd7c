/*
 * Drives Unity's legacy networking for the game. It hosts or joins sessions on a fixed port and
 * registers hosted sessions with the master server under a shared game type. It also reacts to
 * connection events, and one instance stores itself in a static field when it starts. On a
 * disconnect, clients go back to the main menu: the current Scenario is ended and destroyed, and a
 * new one is constructed. When a player departs, the host cleans up after them and tells the other
 * peers, and incoming packet RPCs are passed on to NetMsg.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;

/**
 * This is the network servicing script of The Dead Linger.
 **/
public class TDLNetScript : MonoBehaviour
{
    public static readonly int SERVER_PORT = 21573;
    public static int SERVER_MAX_PLAYERS = 32;

    public static string ipString = string.Empty;
    public static TDLNetScript tdlNetScript;
    public static readonly string UnityGameType = "TheDeadLinger010"; // bump this to start a new gaming community

    void Awake()
    {

        // The host list is requested under the same game type that LaunchServer registers with, so
        // only matching sessions are listed.
        MasterServer.RequestHostList(UnityGameType);

    }

    void Start()
    {
        tdlNetScript = this;

        ipString = string.Empty;

        // Each IPv4 address overwrites ipString, so the last one in the host's list is the one
        // kept; if there is none, ipString stays empty.
        IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                ipString = "Address: " + ip.ToString();
            }
        }
    }

    void Update() { }

    /* Server Commands */

    public void LaunchServer()
    {

        DebugConsole.Log("Starting server...");
        // NAT punchthrough is requested only when the machine has no public address.
        bool usingNat = !Network.HavePublicAddress();
        NetworkConnectionError err = Network.InitializeServer(TDLNetScript.SERVER_MAX_PLAYERS, TDLNetScript.SERVER_PORT, usingNat);

        // On failure the method returns before registering, so the master server never lists a
        // host that failed to start.
        if (err != NetworkConnectionError.NoError)
        {
            DebugConsole.LogError("Server start error: " + err);
            return;
        }

        MasterServer.RegisterHost(UnityGameType, Scenario.Singleton.scenarioName);
    }

    public void KillServer()
    {
        DebugConsole.Log("Killing server...");
        // Peers get up to 10 ms to be told before the connection closes, and then the host is
        // removed from the master server's list.
        Network.Disconnect(10);
        MasterServer.UnregisterHost();
    }

    /* Client Commands */

    public void ConnectToServer(string ip)
    {
        DebugConsole.Log("Connecting to server...");
        // Connects to the given address on the shared port. The returned code only reports whether
        // the attempt could begin; a successful connection shows up later in OnConnectedToServer.
        NetworkConnectionError err = Network.Connect(ip, TDLNetScript.SERVER_PORT);

        DebugConsole.Log("Client connect error code: " + err);
        DebugConsole.Log("Net Peer Type: " + Network.peerType);

        if (err != NetworkConnectionError.NoError)
        {
            DebugConsole.LogError("Connect to server error: " + err);
        }

        
    }

    public void ConnectToServerByGuid(string guid)
    {
        DebugConsole.Log("Connecting to server...");
        // Connects by the host's GUID instead of an address and port.
        NetworkConnectionError err = Network.Connect(guid);

        DebugConsole.Log("Client connect error code: " + err);
        DebugConsole.Log("Net Peer Type: " + Network.peerType);

        if (err != NetworkConnectionError.NoError)
        {
            DebugConsole.LogError("Connect to server error: " + err);
        }

    }

    public void DisconnectFromServer()
    {
        DebugConsole.Log("Disconnecting from server...");
        // When connected, the world is not left here; the client branches of
        // OnDisconnectedFromServer call leaveWorld once the disconnect arrives.
        if (Network.peerType == NetworkPeerType.Disconnected)
            leaveWorld();   // solo: no connection to end
        else
            Network.Disconnect();
    }

    // Back to the main menu. The old world's objects go as when another solo world is made, so the
    // next world does not find them under its uids.
    void leaveWorld()
    {
        TheDeadLinger.tdl.isInGame = false;
        MainMenu.activateGUI();
        Scenario.Singleton.endWorld();
        Scenario.Singleton.Destroy();
        new Scenario();
    }

    /* Events */

    void OnConnectedToServer()
    {
        DebugConsole.Log("Connected to server");
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // On the host only a message is shown and the world is kept, unlike both client branches
        // below, which leave it.
        if (Network.isServer)
        {
            PopupDialog.showMessageOk("Local server connection disconnected: " + info);
        }
        else if (info == NetworkDisconnection.LostConnection)
        {
            PopupDialog.showMessageOk("Lost connection to the server");
            leaveWorld();
        }
        else
        {
            PopupDialog.showMessageOk("Disconnected from the server");
            leaveWorld();
        }
    }

    void OnPlayerConnected(NetworkPlayer player)
    {
        DebugConsole.Log("Player connected from " + player.ipAddress + ":" + player.port + " ==================================== CONNECT");
    }

    void OnPlayerDisconnected(NetworkPlayer player)
    {
        DebugConsole.Log("Player left: Clean up after player " + player + " ===================================== DISCONNECT");
        // Unity's buffered RPCs and network-instantiated objects for this player are cleared
        // first; the game's own record is handled only if the GUID is known.
        Network.RemoveRPCs(player);
        Network.DestroyPlayerObjects(player);

        if (TheDeadLinger.tdl.playersByNetworkGuid.ContainsKey(player.guid))
        {
            TDLPlayer tp = TheDeadLinger.tdl.playersByNetworkGuid[player.guid];
            if (tp != null)
            {
                DebugConsole.Log("Player World uid is " + tp.uid +" "+ tp.gamerTag);

                if (Network.isServer)
                {    // only the server informs others
                    LeaveNetMsg m = new LeaveNetMsg(tp);
                    TheDeadLinger.sendRPC(RPCMode.Others, m, "OnPlayerDisconnect");
                }
                // A player without an owning block skips the revocation of near, far and token
                // interest but is still removed by uid.
                if ( tp.ownerBlock != null ) {
                    tp.ownerBlock.revokeNearInterest(tp);
                    tp.ownerBlock.revokeFarInterest(tp);
                    tp.ownerBlock.revokeTokenInterest(tp);
                }
                WorldObject.removeFromWorld(tp.uid);
            }
        }
    }

    /* RPC Callbacks */

    public void takePacket(byte[] a, NetworkMessageInfo info)
    {
        // Receives every packet RPC and passes the bytes and sender info on unchanged.
        NetMsg.routeTakePacket(a, info);
    }
}
