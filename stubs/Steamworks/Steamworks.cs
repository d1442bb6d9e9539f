// Stand-in for Steamworks.NET: one fixed local user, no friends unless added, rich presence kept, callbacks kept until raised.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public struct CSteamID : IEquatable<CSteamID>
    {
        public ulong m_SteamID;
        public CSteamID(ulong id) { m_SteamID = id; }
        public bool Equals(CSteamID other) => m_SteamID == other.m_SteamID;
        public override bool Equals(object obj) => obj is CSteamID other && Equals(other);
        public override int GetHashCode() => m_SteamID.GetHashCode();
        public static bool operator ==(CSteamID a, CSteamID b) => a.m_SteamID == b.m_SteamID;
        public static bool operator !=(CSteamID a, CSteamID b) => a.m_SteamID != b.m_SteamID;
        public override string ToString() => m_SteamID.ToString();
    }

    public struct CGameID
    {
        public ulong m_GameID;
    }

    public struct FriendGameInfo_t
    {
        public CGameID m_gameID;
    }

    [Flags]
    public enum EFriendFlags
    {
        k_EFriendFlagNone = 0,
        k_EFriendFlagImmediate = 4,
        k_EFriendFlagAll = 0xFFFF,
    }

    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }

    public struct SteamNetConnectionStatusChangedCallback_t
    {
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID() => new CSteamID(76561198000000001UL);
    }

    public static class SteamFriends
    {
        static readonly Dictionary<string, string> richPresence = new Dictionary<string, string>();
        static readonly List<(CSteamID id, string name, ulong gameId, string connect)> friends = new List<(CSteamID, string, ulong, string)>();

        static SteamFriends() { UnityEngine.StandIn.Engine.onReset += () => { richPresence.Clear(); friends.Clear(); }; }

        // stand-in only: a friend on the list, playing the game with that id, whose rich presence "connect" is the given address
        public static void AddFriend(string name, ulong gameId, string connect) => friends.Add((new CSteamID(76561198100000000UL + (ulong)friends.Count), name, gameId, connect));

        public static string GetPersonaName() => "Player";

        /// <summary>
        /// flags is ignored here: every added friend counts, whereas Steam counts only the friends
        /// that match the given flags.
        /// </summary>
        public static int GetFriendCount(EFriendFlags flags) => friends.Count;

        public static CSteamID GetFriendByIndex(int index, EFriendFlags flags) => friends[index].id;

        public static bool GetFriendGamePlayed(CSteamID friend, out FriendGameInfo_t gameInfo)
        {
            var f = friends.Find(x => x.id == friend);
            gameInfo = new FriendGameInfo_t { m_gameID = new CGameID { m_GameID = f.gameId } };
            return f.gameId != 0;
        }

        public static string GetFriendPersonaName(CSteamID friend) => friend == SteamUser.GetSteamID() ? GetPersonaName() : friends.Find(x => x.id == friend).name ?? "";

        /// <summary>
        /// Always true here, whereas Steam returns false when a key or value breaks its rich
        /// presence limits.
        /// </summary>
        public static bool SetRichPresence(string key, string value)
        {
            if (string.IsNullOrEmpty(value)) richPresence.Remove(key);
            else richPresence[key] = value;
            return true;
        }

        public static string GetFriendRichPresence(CSteamID friend, string key)
        {
            if (friend != SteamUser.GetSteamID()) return key == "connect" ? friends.Find(x => x.id == friend).connect ?? "" : "";
            return richPresence.TryGetValue(key, out var value) ? value : "";
        }
    }

    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        static readonly List<Callback<T>> registered = new List<Callback<T>>();
        readonly DispatchDelegate func;

        static Callback() { UnityEngine.StandIn.Engine.onReset += registered.Clear; }

        Callback(DispatchDelegate func) { this.func = func; }

        /// <summary>
        /// Callbacks run only when Raise is called, not from SteamAPI.RunCallbacks as in
        /// Steamworks.NET.
        /// </summary>
        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            registered.Add(callback);
            return callback;
        }

        // stand-in only: what Steam does when the event happens
        public static void Raise(T param)
        {
            foreach (var callback in registered.ToArray()) callback.func(param);
        }
    }
}
