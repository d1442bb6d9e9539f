/*
 * Tests SessionInfo's player list on a hosted connection and SettingsManager's file persistence.
 * Each test resets the engine and points persistentDataPath at a fresh random temporary folder, so
 * settings cannot carry over between tests. Settings are written before the scene is built, and
 * SessionInfo's entry for the host's client must carry them once it connects.
 */
using System.IO;
using FishNet.Managing;
using FishNet.Object;
using Steamworks;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

// The session's player list (SessionInfo) and the settings file it reads the player's customization from (SettingsManager).
public class SessionInfoTests
{
    static void UseNewSettingsFolder() =>
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "SubGameTests", Path.GetRandomFileName());

    [Fact]
    public void TheHostsClientHasItsPlayerInfoWhileConnected()
    {
        Engine.Reset();
        UseNewSettingsFolder();
        SettingsManager.Set("customization_hair_type", 2);
        SettingsManager.Set("customization_shirt_color", Color.red);
        NetworkManager networkManager = null;
        Engine.Build(() =>
        {
            networkManager = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            var session = new GameObject("SessionInfo");
            session.AddComponent<NetworkObject>();
            session.AddComponent<SessionInfo>();
        });

        networkManager.ServerManager.StartConnection();
        networkManager.ClientManager.StartConnection();
        Engine.RunFrames(3);

        // With only the host connected, the list holds exactly one entry.
        var info = Assert.Single(SessionInfo.instance.playerInfos);
        Assert.True(info.isHost);
        Assert.Same(networkManager.ClientManager.Connection, info.conn);
        Assert.Equal(info.conn.ClientId, info.clientId);
        Assert.Equal(SteamFriends.GetPersonaName(), info.displayName);
        Assert.Equal(SteamUser.GetSteamID().m_SteamID, info.steamId);
        Assert.Equal(2, info.customizationInfo.hairType);
        Assert.Equal(Color.red, info.customizationInfo.shirtColor);
        // beardColor was never set, so it keeps PlayerCustomizationInfo's default.
        Assert.Equal(new PlayerCustomizationInfo().beardColor, info.customizationInfo.beardColor);

        networkManager.ClientManager.StopConnection();
        // Stopping the client empties the list without another frame being run.
        Assert.Empty(SessionInfo.instance.playerInfos);
    }

    [Fact]
    public void SettingsAreReadBackFromTheFileInANewRun()
    {
        Engine.Reset();
        UseNewSettingsFolder();
        SettingsManager.Set("mouse_sensitivity", 0.25f);
        SettingsManager.Set("customization_eye_color", new Color(0.1f, 0.2f, 0.3f, 1f));

        // persistentDataPath survives this second Reset, so the values below have to come back
        // from settings.txt in the same folder.
        Engine.Reset();
        // Each setting is stored as a key=value line.
        Assert.Contains("mouse_sensitivity=0.25", File.ReadAllLines(Path.Combine(Application.persistentDataPath, "settings.txt")));
        Assert.Equal(0.25f, SettingsManager.Get<float>("mouse_sensitivity", 0.1f));
        Assert.Equal(new Color(0.1f, 0.2f, 0.3f, 1f), SettingsManager.Get<Color>("customization_eye_color"));
        // A key that was never set returns the default passed in.
        Assert.Equal(0.1f, SettingsManager.Get("debug_catfish_volume", 0.1f));
    }
}
