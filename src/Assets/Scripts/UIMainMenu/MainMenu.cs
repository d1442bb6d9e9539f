/*
 * Runs the main menu: hosting, joining a Steam friend, and quitting. menuState shows the main
 * panel at 0 and the join panel at 1. On the first frame of the join panel, one row is built per
 * immediate friend playing game ID 480, carrying that friend's "connect" value. Choosing a row or
 * Host starts a FishNet client over Steam, and the Game scene loads once the client reports
 * Started.
 */
using FishNet;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Transporting;
using FishNet.Transporting.Multipass;
using FishySteamworks;
using Steamworks;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    public Clickable buttonHost;
    public Clickable buttonJoin;
    public Clickable buttonExit;

    public GameObject contentMain;
    public GameObject contentJoin;

    public Clickable buttonBack;

    /// <summary>
    /// Guards the one-time row build per join-panel visit; ClearJoinButtons resets it.
    /// </summary>
    bool joinBtnsInitialized = false;

    private void OnEnable()
    {
        buttonHost.onSelect = HostSelected;
        buttonJoin.onSelect = JoinSelected;
        buttonExit.onSelect = ExitSelected;
        buttonBack.onSelect = BackSelected;

        inited = false;
    }

    private void OnDisable()
    {
        if (InstanceFinder.NetworkManager?.ClientManager != null)
        {
            InstanceFinder.NetworkManager.ClientManager.OnClientConnectionState -= OnClientConnnectionState;
        }
    }

    private void OnClientConnnectionState(ClientConnectionStateArgs args)
    {
        // Start the game if we connected
        if (args.ConnectionState == LocalConnectionState.Started)
        {
            SceneManager.LoadScene("Game");
        }
    }

    bool inited = false;

    void Update()
    {
        if (!inited)
        {
            inited = true;
            // Subscribed once per enable; OnDisable removes it while a ClientManager exists.
            InstanceFinder.NetworkManager.ClientManager.OnClientConnectionState += OnClientConnnectionState;
        }
        Cursor.lockState = CursorLockMode.None;
        contentMain.SetActive(menuState == 0);
        contentJoin.SetActive(menuState == 1);
        if (menuState == 1 && !joinBtnsInitialized)
        {
            joinBtnsInitialized = true;
            int friendCount = SteamFriends.GetFriendCount(EFriendFlags.k_EFriendFlagImmediate);
            HUDLog.Log($"friend count {friendCount}");
            for (int i = 0; i < friendCount; ++i)
            {
                var friend = SteamFriends.GetFriendByIndex(i, EFriendFlags.k_EFriendFlagImmediate);
                FriendGameInfo_t gameInfo;
                // Friends in no game are only logged; friends in another game are skipped
                // silently.
                if (SteamFriends.GetFriendGamePlayed(friend, out gameInfo))
                {
                    var connect = SteamFriends.GetFriendRichPresence(friend, "connect");
                    HUDLog.Log($"gameInfo.m_gameID.m_GameID = {gameInfo.m_gameID.m_GameID}");
                    if (gameInfo.m_gameID.m_GameID == 480)
                    {
                        var name = SteamFriends.GetFriendPersonaName(friend);
                        CreateJoinClickable(name, connect);
                    }
                }
                else
                {
                    HUDLog.Log($"friend {i} no game played?");
                }
            }
        }
    }

    public List<Clickable> joinButtons = new List<Clickable>();

    private void CreateJoinClickable(string name, object data)
    {
        // Each row is a copy of the Back button, reparented beside it and stretched to the
        // parent's width.
        var row = Instantiate(buttonBack);
        var tr = (RectTransform)row.transform;
        tr.SetParent(buttonBack.transform.parent);
        tr.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0f, ((RectTransform)tr.parent).sizeDelta.x); // stretch horizontally
        // Rows stack upward 75 units apart: the first at 75 from the bottom, the second at 150.
        tr.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Bottom, 75 * (joinButtons.Count + 1), tr.sizeDelta.y);
        var clickable = row.GetComponent<Clickable>();
        clickable.data = data;
        clickable.onSelect = JoinRowSelected;
        clickable.text.text = name;
        joinButtons.Add(clickable);
    }

    private void JoinRowSelected(object data)
    {
        // Without Multipass the client starts with the transport's current address unchanged.
        if (InstanceFinder.NetworkManager.TransportManager.Transport is Multipass multipass)
        {
            multipass.SetClientTransport<FishySteamworks.FishySteamworks>();
            multipass.SetClientAddress((string)data);
        }
        InstanceFinder.NetworkManager.ClientManager.StartConnection();
    }

    public void HostSelected(object data)
    {
        // Start server & client
        InstanceFinder.NetworkManager.ServerManager.StartConnection();
        // The server starts first; with Multipass the local client then also runs over Steam.
        if (InstanceFinder.NetworkManager.TransportManager.Transport is Multipass multipass)
            multipass.SetClientTransport<FishySteamworks.FishySteamworks>();
        InstanceFinder.NetworkManager.ClientManager.StartConnection();
    }

    public void JoinSelected(object data)
    {
        menuState = 1;
    }

    public void BackSelected(object data)
    {
        menuState = 0;
        ClearJoinButtons();
    }

    /// <summary>
    /// Destroys every row and resets the guard so the next visit rebuilds the list from current
    /// friend data.
    /// </summary>
    private void ClearJoinButtons()
    {
        foreach (var e in joinButtons)
        {
            Destroy(e.gameObject);
        }
        joinButtons.Clear();
        joinBtnsInitialized = false;
    }

    public void ExitSelected(object data)
    {
        Application.Quit();
    }

    public int menuState;

}
