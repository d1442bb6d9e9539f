/*
 * Keeps one connection overlay and Steam presence handler alive across scenes. Each frame, Update
 * fades a dimming overlay in or out around the current message. It shows the OK button only for
 * messages that need confirming, and publishes the session address to Steam rich presence.
 * OnClientConnectionState turns FishNet client state changes into messages and scene switches.
 * Steam join requests are handled by leaving the current session and reconnecting the client to
 * the requested address.
 */
using FishNet;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using FishNet.Transporting.Multipass;
using FishySteamworks;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ConnectionManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first copy to be enabled. Any later copy destroys its own GameObject in OnEnable,
    /// so this keeps pointing at the first one.
    /// </summary>
    public static ConnectionManager instance;
    bool initialized;

    public RawImage bg;
    public Image bgVignette;
    public Canvas canvas;
    public TMP_Text text;
    public Clickable buttonOk;
    /// <summary>
    /// Overlay fade level in [0,1]. It moves at 10 per second, so a full fade takes 0.1 s.
    /// </summary>
    float t = 0f;

    public FishNet.Transporting.LocalConnectionState lastConnectionState = FishNet.Transporting.LocalConnectionState.Stopped;

    public string message = "";
    /// <summary>
    /// When true, the message stays until OK clears it. When false, the OK button is hidden and
    /// later state changes replace the message.
    /// </summary>
    public bool confirmToClear;

    /// <summary>
    /// A Time.time stamp: stops arriving within 3 seconds after it count as intended and show no
    /// error.
    /// </summary>
    public float? timeDisconnectExpected = null;

    private void OnEnable()
    {
        if (instance == null)
        {
            instance = this;
            initialized = false;
            DontDestroyOnLoad(gameObject);
            buttonOk.onSelect = OKSelected;
            // Registers GameRichPresenceJoinRequestedCB with Steam; the returned handle is kept in
            // a field for this object's lifetime.
            callbackRequestJoinPlayer = Callback<GameRichPresenceJoinRequested_t>.Create(GameRichPresenceJoinRequestedCB);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    public Callback<GameRichPresenceJoinRequested_t> callbackRequestJoinPlayer;
    public Callback<SteamNetConnectionStatusChangedCallback_t> steamNetConnectionStatusChangedCB;

    private void GameRichPresenceJoinRequestedCB(GameRichPresenceJoinRequested_t req)
    {
        HUDLog.Log($"[Callback] GameRichPresenceJoinRequestedCB {req.m_rgchConnect} {req}");
        var transport = InstanceFinder.TransportManager.Transport;
        var client = InstanceFinder.ClientManager.Connection;
        // m_rgchConnect carries the "connect" value that Update publishes, so a matching address
        // with an active client means the request targets the session already joined.
        if (transport.GetClientAddress() == req.m_rgchConnect && client.IsActive) // already connected to this session, stay here
        {
            HUDLog.Log($"Ignoring join, already in session.");
            return;
        }
        // The client stops first, then the server when hosting, so a host leaves its own session
        // before joining another.
        InstanceFinder.ClientManager.StopConnection();
        if (InstanceFinder.ServerManager.IsAnyServerStarted()) // leave session first
        {
            InstanceFinder.ServerManager.StopConnection(true);
        }
        // With Multipass the client is switched to the Steam transport, since the address is a
        // Steam ID string.
        if (transport is Multipass multipass)
            multipass.SetClientTransport<FishySteamworks.FishySteamworks>();
        transport.SetClientAddress(req.m_rgchConnect);
        InstanceFinder.ClientManager.StartConnection();
    }

    private void OKSelected(object data)
    {
        if (confirmToClear)
        {
            message = "";
        }
    }

    private void OnDisable()
    {
        if (instance == this && InstanceFinder.ClientManager != null)
        {
            InstanceFinder.ClientManager.OnClientConnectionState -= OnClientConnectionState;
        }
    }

    /// <summary>
    /// Gives the address friends should join: the local Steam ID in decimal when hosting, the
    /// transport's client address when only a client, otherwise empty.
    /// </summary>
    public static string GetServerSteamID()
    {
        if (InstanceFinder.ServerManager.IsAnyServerStarted())
        {
            CSteamID id = SteamUser.GetSteamID();
            return id.m_SteamID.ToString();
        }
        else if (InstanceFinder.ClientManager.Connection.IsActive)
        {
            return InstanceFinder.TransportManager.Transport.GetClientAddress();
        }
        return "";
    }

    void Update()
    {
        if (!initialized)
        {
            initialized = true;
            // Subscribed here instead of in OnEnable; OnDisable removes it only for the singleton.
            InstanceFinder.ClientManager.OnClientConnectionState += OnClientConnectionState;
        }
        bool show = message != "";
        // Example: showing with t = 0.5 and a 0.02 s frame gives 0.5 + 0.2 = 0.7; hiding clamps at
        // 0.
        t = Mathf.Clamp01(t + Time.deltaTime * (show ? 1 : -1) * 10f);
        bg.color = new Color(0, 0, 0, t * .69f);
        bgVignette.color = new Color(0, 0, 0, t);
        text.text = message;
        buttonOk.gameObject.SetActive(confirmToClear && message != "");
        if (t > 0)
        {
            Clickable.RegisterInteractableCanvas(canvas);
        }

        // The same address goes to "connect" for join requests and to "steam_player_group" for
        // grouping. Group size falls back to 0 when SessionInfo or its list is null. Outside a
        // session both are cleared.
        string connect = GetServerSteamID();
        if (connect != "")
        {
            SteamFriends.SetRichPresence("connect", connect);
            SteamFriends.SetRichPresence("steam_player_group", connect);
            SteamFriends.SetRichPresence("steam_player_group_size", $"{SessionInfo.instance?.playerInfos?.Count ?? 0}");
        }
        else
        {
            SteamFriends.SetRichPresence("connect", "");
            SteamFriends.SetRichPresence("steam_player_group", "");
        }
    }

    /// <summary>
    /// Compares the new state with lastConnectionState, written at the end, to tell a lost session
    /// from a failed attempt.
    /// </summary>
    private void OnClientConnectionState(ClientConnectionStateArgs args)
    {
        // Start the game if we connected
        if (args.ConnectionState == LocalConnectionState.Started)
        {
            message = "";
            TryGoToScene("Game");
        }
        if (args.ConnectionState == LocalConnectionState.Stopping || args.ConnectionState == LocalConnectionState.Stopped)
        {
            // Expected stop: Stopping shows "Disconnecting..." and Stopped clears it, with no OK
            // button in either case.
            if (timeDisconnectExpected != null && Time.time - timeDisconnectExpected.Value < 3.0f)
            {
                if (args.ConnectionState == LocalConnectionState.Stopping)
                {
                    message = "Disconnecting...";
                }
                else
                {
                    message = "";
                }
                confirmToClear = false;
            }
            else if (lastConnectionState == LocalConnectionState.Started)
            {
                message = "Disconnected from lobby.";
                confirmToClear = true;
                TryGoToScene("MainMenu");
            }
            else if (lastConnectionState == LocalConnectionState.Starting)
            {
                message = "Failed to connect.";
                confirmToClear = true;
                InstanceFinder.ClientManager.StopConnection();
                InstanceFinder.ServerManager.StopConnection(true);
            }
            else if (lastConnectionState == LocalConnectionState.Stopping && args.ConnectionState == LocalConnectionState.Stopped && message == "Disconnecting...")
            {
                message = "";
                confirmToClear = false;
            }
            // Every stop path ends on the main menu; TryGoToScene skips the load when that scene
            // is already active.
            TryGoToScene("MainMenu");
        }
        if (args.ConnectionState == LocalConnectionState.Starting)
        {
            message = "Connecting...";
        }
        lastConnectionState = args.ConnectionState;
    }

    void TryGoToScene(string name)
    {
        if (SceneManager.GetActiveScene().name != name)
        {
            SceneManager.LoadScene(name);
        }
    }
}
