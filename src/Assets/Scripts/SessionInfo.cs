/*
 * A networked singleton that keeps one synced PlayerInfo entry per connected client. The server
 * adds a bare entry, holding only the connection, client id and host flag, when this object spawns
 * for a connection. Each client then sends its Steam persona name, Steam id and saved
 * customization through RegisterPlayer, which fills in that entry. When a remote connection stops,
 * the server removes the entry for it. The static lookups scan the list by client id and report
 * false while no instance exists.
 */
using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Transporting;
using Steamworks;
using UnityEngine;

public class SessionInfo : NetworkBehaviour
{
    /// <summary>
    /// Set in OnEnable by the first copy to be enabled; the static lookups treat null as "no
    /// players".
    /// </summary>
    public static SessionInfo instance;

    public readonly SyncList<PlayerInfo> playerInfos = new SyncList<PlayerInfo>();

    public class PlayerInfo
    {
        public string displayName;
        public NetworkConnection conn;
        public PlayerCustomizationInfo customizationInfo;
        public ulong steamId;
        public int clientId;
        public bool isHost;
    }

    private void OnEnable()
    {
        // A later copy destroys itself, so only the first one survives scene loads.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public override void OnStartServer()
    {
        NetworkManager.ServerManager.OnRemoteConnectionState += OnRemoteConnectionState;
    }

    /// <summary>
    /// The unsubscribe mirrors OnStartServer, so the handler is not left attached after the server
    /// stops.
    /// </summary>
    public override void OnStopServer()
    {
        NetworkManager.ServerManager.OnRemoteConnectionState -= OnRemoteConnectionState;
    }

    public override void OnSpawnServer(NetworkConnection connection)
    {
        // The name, Steam id and customization stay at their defaults until RegisterPlayer
        // arrives, so TryGetName returns false for this client until then.
        playerInfos.Add(new PlayerInfo { conn = connection, clientId = connection.ClientId, isHost = connection.IsLocalClient });
    }

    public override void OnStartClient()
    {
        // Runs on every client, the host's own client included, so the host's entry is filled in
        // the same way.
        RegisterPlayer(SteamFriends.GetPersonaName(), SteamUser.GetSteamID().m_SteamID, LoadCustomization());
    }

    /// <summary>
    /// With RequireOwnership off, any client may call this; FishNet fills caller with the sender's
    /// connection on the server.
    /// </summary>
    [ServerRpc(RequireOwnership = false)]
    void RegisterPlayer(string displayName, ulong steamId, PlayerCustomizationInfo customizationInfo, NetworkConnection caller = null)
    {
        // If the caller has no entry yet, the update is dropped and is not stored for later.
        if (TryGetPlayerInfo(caller, out PlayerInfo playerInfo))
        {
            playerInfo.displayName = displayName;
            playerInfo.steamId = steamId;
            playerInfo.customizationInfo = customizationInfo;
            // The fields were changed in place, and Dirty is what makes the SyncList send the
            // changed entry to observers.
            playerInfos.Dirty(playerInfo);
        }
    }

    private void OnRemoteConnectionState(NetworkConnection conn, RemoteConnectionStateArgs args)
    {
        // Only the Stopped state removes an entry; other connection states leave the list as it
        // is.
        if (args.ConnectionState == RemoteConnectionState.Stopped && TryGetPlayerInfo(conn, out PlayerInfo playerInfo))
        {
            playerInfos.Remove(playerInfo);
        }
    }

    // The customization this player last applied in the CharacterCustomizationSeat.
    static PlayerCustomizationInfo LoadCustomization()
    {
        // Each Get falls back to the field's current value, so a missing or unparsable key keeps
        // the default of a new PlayerCustomizationInfo.
        var info = new PlayerCustomizationInfo();
        info.beardColor     = SettingsManager.Get("customization_beard_color",   info.beardColor);
        info.beardType      = SettingsManager.Get("customization_beard_type",    info.beardType);
        info.eyeType        = SettingsManager.Get("customization_eye_type",      info.eyeType);
        info.eyeColor       = SettingsManager.Get("customization_eye_color",     info.eyeColor);
        info.glassesColor   = SettingsManager.Get("customization_glasses_color", info.glassesColor);
        info.glassesType    = SettingsManager.Get("customization_glasses_type",  info.glassesType);
        info.hairColor      = SettingsManager.Get("customization_hair_color",    info.hairColor);
        info.hairType       = SettingsManager.Get("customization_hair_type",     info.hairType);
        info.pantsColor     = SettingsManager.Get("customization_pants_color",   info.pantsColor);
        info.pantsType      = SettingsManager.Get("customization_pants_type",    info.pantsType);
        info.shirtColor     = SettingsManager.Get("customization_shirt_color",   info.shirtColor);
        info.shirtType      = SettingsManager.Get("customization_shirt_type",    info.shirtType);
        info.skinColor      = SettingsManager.Get("customization_skin_color",    info.skinColor);
        return info;
    }

    public static bool TryGetPlayerInfo(int clientId, out PlayerInfo playerInfo)
    {
        if (instance != null)
        {
            // This is a linear scan, and the first entry with a matching id wins.
            foreach (var p in instance.playerInfos)
            {
                if (p.clientId == clientId)
                {
                    playerInfo = p;
                    return true;
                }
            }
        }
        playerInfo = null;
        return false;
    }

    public static bool TryGetPlayerInfo(NetworkConnection conn, out PlayerInfo playerInfo)
    {
        playerInfo = null;
        // A null connection returns false with a null playerInfo.
        return conn != null && TryGetPlayerInfo(conn.ClientId, out playerInfo);
    }

    public static bool TryGetName(int clientId, out string displayName)
    {
        // Also returns false when an entry exists but its name is still null.
        displayName = TryGetPlayerInfo(clientId, out PlayerInfo playerInfo) ? playerInfo.displayName : null;
        return displayName != null;
    }
}
