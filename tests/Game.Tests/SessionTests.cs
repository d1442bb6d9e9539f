/*
 * Boots or hosts the game through GameRun, clicks menu buttons and steps frames with Engine, then
 * checks the menu's panels, ConnectionManager's status text and state, the active scene and the
 * FishNet and Steamworks values each action leaves. Every test starts with GameRun.Boot or
 * GameRun.Host.
 */
using FishNet;
using FishNet.Transporting;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

// J1-J6: the main menu, hosting, joining, a Steam join request, quitting, server time.
public class SessionTests
{
    [Fact]
    public void J1_BootShowsTheMainMenu()
    {
        GameRun.Boot();
        var menu = GameRun.Find<MainMenu>();
        Assert.True(menu.contentMain.activeSelf);
        Assert.False(menu.contentJoin.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.NotNull(ConnectionManager.instance);
    }

    [Fact]
    public void J2_HostStartsServerAndClientAndLoadsTheGame()
    {
        GameRun.Boot();
        HostConsole.Click("Host");
        // Twelve frames in, the status still reads Connecting...; eight frames later the Game
        // scene is active and the text has been cleared.
        Engine.RunFrames(12);
        Assert.Equal("Connecting...", ConnectionManager.instance.text.text);
        Engine.RunFrames(8);
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.True(InstanceFinder.ServerManager.IsAnyServerStarted());
        Assert.Equal(LocalConnectionState.Started, ConnectionManager.instance.lastConnectionState);
        // Exactly one player info exists, and it is marked as the host.
        var host = Assert.Single(SessionInfo.instance.playerInfos);
        Assert.True(host.isHost);
        Assert.Equal("", ConnectionManager.instance.text.text);
    }

    [Fact]
    public void J3_JoiningWithNoHostReachableFailsAndOkClearsIt()
    {
        GameRun.Boot();
        SteamFriends.AddFriend("Ada", 480, "76561198100000077");
        SteamFriends.AddFriend("Bob", 730, "1");
        SteamFriends.AddFriend("Cy", 480, "222");
        GameRun.Click("Join");
        var menu = GameRun.Find<MainMenu>();
        // Only friends added with 480 get join buttons, in the order they were added; Bob, added
        // with 730, is left out.
        Assert.Equal(new[] { "Ada", "Cy" }, menu.joinButtons.ConvertAll(b => b.text.text));

        GameRun.Point(menu.joinButtons[0].transform.position);
        GameRun.Tap("Select", 15);
        // Choosing Ada's button uses her ID string as the client address; with no host there, the
        // attempt fails, shows OK and leaves MainMenu active.
        Assert.Equal("76561198100000077", InstanceFinder.TransportManager.Transport.GetClientAddress());
        Assert.Equal("Failed to connect.", ConnectionManager.instance.text.text);
        Assert.True(ConnectionManager.instance.buttonOk.gameObject.activeSelf);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);

        // OK clears the status text; Back then empties the join list and shows the main panel
        // again.
        GameRun.Click("OK", 30);
        Assert.Equal("", ConnectionManager.instance.text.text);
        GameRun.Click("Back");
        Assert.Empty(menu.joinButtons);
        Assert.True(menu.contentMain.activeSelf);
    }

    [Fact]
    public void J4_ASteamJoinRequestTriesThatHost()
    {
        GameRun.Boot();
        // The request's connect string becomes the client address, and within three frames it
        // fails as in J3.
        Callback<GameRichPresenceJoinRequested_t>.Raise(new GameRichPresenceJoinRequested_t { m_rgchConnect = "76561198100000077" });
        Engine.RunFrames(3);
        Assert.Equal("76561198100000077", InstanceFinder.TransportManager.Transport.GetClientAddress());
        Assert.Equal("Failed to connect.", ConnectionManager.instance.text.text);
    }

    [Fact]
    public void J5_ExitQuits()
    {
        GameRun.Boot();
        GameRun.Click("Exit");
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void J6_ServerTimeConvertsByTheSyncedOffset()
    {
        GameRun.Host();
        ServerTimeManager.instance.offset = 2.5f;
        // ToServerTime adds the offset (10 + 2.5 = 12.5) and ToLocalTime subtracts it, so -1002.5
        // means printStartTimeServer is -1000.
        Assert.Equal(12.5f, ServerTimeManager.ToServerTime(10f));
        Assert.Equal(10f, ServerTimeManager.ToLocalTime(12.5f));
        Assert.Equal(-1002.5f, ServerTimeManager.ToLocalTime(PlayerSpawner.instance.printStartTimeServer));
    }
}
