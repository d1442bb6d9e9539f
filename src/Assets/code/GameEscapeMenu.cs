/*
 * Holds the escape menu's panel and button references, plus lists pairing spawned buttons with a
 * player index or a friend id, and publishes itself as the static instance whenever it is enabled.
 */
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;

public class GameEscapeMenu : MonoBehaviour
{
    public static GameEscapeMenu instance;
    
    public GameObject content;
    public GameObject contentInvite;

    public Clickable clickableExit;
    public Clickable clickableInvite;
    public Clickable clickablePlayersTemplate;

    public Clickable clickableInviteBack;
    public Clickable clickableInviteFriendTemplate;

    private List<(Clickable button, int plyIndex)> playerButtons = new();
    private List<(Clickable button, ulong id)> friendButtons = new();

    public bool showing = false;
    public int menu;

    private void OnEnable()
    {
        instance = this;
    }
}
