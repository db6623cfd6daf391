// Stand-in for Unity's UNet high-level API (UnityEngine.Networking, .Match, .Types) in one process: this process is the host (server and its client), for running the game's scripts outside Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.Types;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	// No weaver runs: SyncVars are plain fields and Commands/ClientRpcs plain calls, as one process holds every copy.
	[AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }

	[Serializable]
	public struct NetworkInstanceId
	{
		readonly uint m_Value;
		public NetworkInstanceId(uint value) { m_Value = value; }
		public static readonly NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
		public static bool operator ==(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value == c2.m_Value;
		public static bool operator !=(NetworkInstanceId c1, NetworkInstanceId c2) => c1.m_Value != c2.m_Value;
		public override bool Equals(object obj) => obj is NetworkInstanceId other && other.m_Value == m_Value;
		public override int GetHashCode() => (int)m_Value;
		public override string ToString() => m_Value.ToString();
	}

	// A client's link to the server: id 0 is this process's own client, the others stand for remote clients.
	internal sealed class NetworkConnection
	{
		public int connectionId;
	}

	public class NetworkIdentity : MonoBehaviour
	{
		[NonSerialized] NetworkInstanceId m_NetId;
		[NonSerialized] internal NetworkConnection owner;
		[NonSerialized] internal bool isPlayer;

		// Spawned = registered with the server under its id (copies and unspawned objects are not).
		internal bool spawned => NetworkServer.objects.TryGetValue(m_NetId, out NetworkIdentity id) && ReferenceEquals(id, this);
		public NetworkInstanceId netId => spawned ? m_NetId : default(NetworkInstanceId);
		public bool isServer => spawned && NetworkServer.active;
		public bool isClient => spawned;
		public bool isLocalPlayer => spawned && isPlayer && owner != null && owner.connectionId == 0;

		internal void Setup(NetworkInstanceId id, NetworkConnection conn, bool player) { m_NetId = id; owner = conn; isPlayer = player; }
		void OnDestroy() { if (spawned) NetworkServer.objects.Remove(m_NetId); }
	}

	// Reads its state from the NetworkIdentity beside it; never spawned (offline): false and netId default.
	public class NetworkBehaviour : MonoBehaviour
	{
		internal NetworkIdentity myView => GetComponent<NetworkIdentity>();
		public bool isServer { get { NetworkIdentity v = myView; return v != null && v.isServer; } }
		public bool isClient { get { NetworkIdentity v = myView; return v != null && v.isClient; } }
		public bool isLocalPlayer { get { NetworkIdentity v = myView; return v != null && v.isLocalPlayer; } }
		public NetworkInstanceId netId { get { NetworkIdentity v = myView; return v != null ? v.netId : default(NetworkInstanceId); } }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		// State is shared in one process: nothing to send.
		public void SetDirtyBit(uint dirtyBit) { }
	}

	public class NetworkTransform : NetworkBehaviour
	{
		public float sendInterval { get; set; } = 0.1f;
	}

	public sealed class NetworkServer
	{
		NetworkServer() { }
		internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		internal static readonly List<NetworkConnection> connections = new List<NetworkConnection>();
		static uint s_NextId = 1;
		static int s_NextConnectionId;

		public static bool active { get; private set; }

		internal static void Listen() { Clear(); active = true; }
		internal static NetworkConnection AddConnection()
		{
			NetworkConnection c = new NetworkConnection { connectionId = s_NextConnectionId++ };
			connections.Add(c);
			return c;
		}
		internal static void RemoveConnection(NetworkConnection conn) { DestroyPlayersForConnection(conn); connections.Remove(conn); }

		// Gives the object the next net id (from 1), registers it and starts its NetworkBehaviours.
		public static void Spawn(GameObject obj) { Spawn(obj, null, false); }
		internal static void Spawn(GameObject obj, NetworkConnection owner, bool isPlayer)
		{
			if (!active) { Debug.LogError("Spawn " + obj + ": the server is not active."); return; }
			NetworkIdentity id = obj ? obj.GetComponent<NetworkIdentity>() : null;
			if (id == null) { Debug.LogError("Spawn " + obj + ": it has no NetworkIdentity."); return; }
			if (id.spawned) return;
			NetworkInstanceId netId = new NetworkInstanceId(s_NextId++);
			id.Setup(netId, owner, isPlayer);
			objects[netId] = id;
			NetworkBehaviour[] behaviours = obj.GetComponents<NetworkBehaviour>();
			foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
			foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
			if (id.isLocalPlayer) foreach (NetworkBehaviour b in behaviours) b.OnStartLocalPlayer();
		}

		public static void Destroy(GameObject obj)
		{
			NetworkIdentity id = obj ? obj.GetComponent<NetworkIdentity>() : null;
			if (id != null && id.spawned) objects.Remove(id.netId);
			if (obj) Object.Destroy(obj);
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId) =>
			objects.TryGetValue(netId, out NetworkIdentity id) && id != null ? id.gameObject : null;

		internal static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (NetworkIdentity id in objects.Values.ToList())
				if (id != null && id.owner == conn) Destroy(id.gameObject);
		}

		// The host stops: every spawned object goes.
		internal static void Shutdown()
		{
			foreach (NetworkIdentity id in objects.Values.ToList())
				if (id != null) Object.Destroy(id.gameObject);
			Clear();
		}

		static void Clear()
		{
			objects.Clear();
			connections.Clear();
			active = false;
			s_NextId = 1;
			s_NextConnectionId = 0;
		}

		// Host hook for Engine.Reset: forgets the server, the matchmaker's matches and the manager.
		internal static void Reset()
		{
			Clear();
			NetworkMatch.Reset();
			NetworkManager.singleton = null;
			NetworkManager.networkSceneName = "";
		}
	}

	public class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public static string networkSceneName = "";
		public string matchName = "default";
		public NetworkMatch matchMaker;
		public List<MatchDesc> matches;
		public bool isNetworkActive;
		[NonSerialized] NetworkID hostedMatch = NetworkID.Invalid;

		// One manager at a time: a later copy (its scene loaded again) removes itself.
		void Awake()
		{
			if (singleton != null && !ReferenceEquals(singleton, this)) { Destroy(gameObject); return; }
			singleton = this;
			DontDestroyOnLoad(gameObject);
		}

		void OnDestroy()
		{
			if (!ReferenceEquals(singleton, this)) return;
			if (isNetworkActive) StopHost();
			singleton = null;
		}

		public void StartMatchMaker() { if (matchMaker == null) matchMaker = gameObject.AddComponent<NetworkMatch>(); }

		// Server and its own client (connection 0) in this process.
		public virtual void StartHost()
		{
			if (isNetworkActive) return;
			NetworkServer.Listen();
			isNetworkActive = true;
			HostStarted();
			ClientConnect();
		}

		public void StopHost()
		{
			if (!isNetworkActive) return;
			isNetworkActive = false;
			NetworkMatch.Remove(hostedMatch);
			hostedMatch = NetworkID.Invalid;
			NetworkServer.Shutdown();
			networkSceneName = "";
			HostStopped();
		}

		// Loads the scene on the server and (the same process) its clients; ServerSceneLoaded follows a frame later, when the clients report ready.
		public virtual void ServerChangeScene(string newSceneName)
		{
			networkSceneName = newSceneName;
			SceneManager.LoadScene(newSceneName);
			StartCoroutine(SceneLoaded(newSceneName));
		}

		IEnumerator SceneLoaded(string sceneName)
		{
			yield return null;
			if (isNetworkActive && networkSceneName == sceneName) ServerSceneLoaded(sceneName);
		}

		public virtual void OnMatchCreate(CreateMatchResponse matchInfo)
		{
			if (!matchInfo.success) return;
			hostedMatch = matchInfo.networkId;
			StartHost();
		}

		public virtual void OnMatchList(ListMatchResponse matchList) { matches = matchList.matches; }

		// Every match is hosted by this process: joining one connects one more client to this server, as a remote client's arrival does.
		public virtual void OnMatchJoined(JoinMatchResponse matchInfo)
		{
			if (!matchInfo.success) return;
			if (isNetworkActive && matchInfo.networkId == hostedMatch) ClientConnect();
			else Debug.LogWarning("Joined match " + matchInfo.networkId + " has no host in this process.");
		}

		// A client arrives; null when the server refuses it.
		internal NetworkConnection ClientConnect()
		{
			NetworkConnection conn = NetworkServer.AddConnection();
			if (!ServerConnect(conn)) { NetworkServer.RemoveConnection(conn); conn = null; }
			NetworkMatch.SetSize(hostedMatch, NetworkServer.connections.Count);
			return conn;
		}

		internal void ClientDisconnect(NetworkConnection conn)
		{
			ServerDisconnect(conn);
			NetworkServer.RemoveConnection(conn);
			NetworkMatch.SetSize(hostedMatch, NetworkServer.connections.Count);
		}

		internal virtual void HostStarted() { }
		internal virtual void HostStopped() { }
		internal virtual bool ServerConnect(NetworkConnection conn) => true;
		internal virtual void ServerDisconnect(NetworkConnection conn) { }
		internal virtual void ServerSceneLoaded(string sceneName) { }
	}

	public class NetworkLobbyManager : NetworkManager
	{
		public string lobbyScene = "";
		public string playScene = "";
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		public GameObject gamePlayerPrefab;
		public int maxPlayers = 4;
		public int minPlayers;
		[NonSerialized] public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];

		public virtual void OnLobbyClientEnter() { }
		public virtual void OnLobbyClientExit() { }
		public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(playScene); }
		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) => true;

		// All lobby players ready (and at least minPlayers): the match starts.
		public void CheckReadyToBegin()
		{
			if (networkSceneName != lobbyScene) return;
			int count = 0;
			foreach (NetworkLobbyPlayer p in lobbySlots)
			{
				if (p == null) continue;
				if (!p.readyToBegin) return;
				count++;
			}
			if (count > 0 && count >= minPlayers) OnLobbyServerPlayersReady();
		}

		public void ServerReturnToLobby()
		{
			if (!NetworkServer.active) { Debug.Log("ServerReturnToLobby called on client"); return; }
			ServerChangeScene(lobbyScene);
		}

		// A client asks its server to go back to the lobby; here the server is in the same process.
		public void SendReturnToLobby() { ServerReturnToLobby(); }

		public override void ServerChangeScene(string sceneName)
		{
			if (sceneName != lobbyScene && networkSceneName == lobbyScene) OnLobbyClientExit();
			base.ServerChangeScene(sceneName);
		}


		// Host hook: that remote player's connection drops; its lobby and game players are destroyed.
		public void HostDropRemotePlayer(NetworkLobbyPlayer player)
		{
			NetworkIdentity id = player != null ? player.myView : null;
			if (id != null && id.owner != null && id.owner.connectionId != 0 && NetworkServer.connections.Contains(id.owner)) ClientDisconnect(id.owner);
		}

		// Host hook: that remote player's client sends one of its Commands, from its game player in a match (else its
		// lobby player); it runs on the server's copy. Words convert to the Command's parameters (enum names, numbers,
		// net ids, x,y,z). False when it has no such Command.
		public bool HostRemoteCommand(NetworkLobbyPlayer player, string command, params object[] args)
		{
			NetworkConnection conn = player != null ? player.myView.owner : null;
			if (conn == null || conn.connectionId == 0) return false;
			NetworkIdentity from = NetworkServer.objects.Values.FirstOrDefault(id => id != null && id.owner == conn && id.isPlayer && !id.GetComponent<NetworkLobbyPlayer>()) ?? player.myView;
			foreach (NetworkBehaviour b in from.GetComponents<NetworkBehaviour>())
			{
				MethodInfo m = b.GetType().GetMethod(command, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (m == null || !m.IsDefined(typeof(CommandAttribute), true) || m.GetParameters().Length != args.Length) continue;
				m.Invoke(b, m.GetParameters().Select((p, i) => Word(args[i], p.ParameterType)).ToArray());
				return true;
			}
			return false;
		}

		static object Word(object arg, Type type)
		{
			if (!(arg is string w) || type == typeof(string)) return arg;
			if (type.IsEnum) return Enum.Parse(type, w, true);
			if (type == typeof(NetworkInstanceId)) return new NetworkInstanceId(uint.Parse(w, CultureInfo.InvariantCulture));
			if (type == typeof(Vector3)) { float[] v = w.Split(',').Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray(); return new Vector3(v[0], v[1], v[2]); }
			return Convert.ChangeType(w, type, CultureInfo.InvariantCulture);
		}

		internal override void HostStarted()
		{
			lobbySlots = new NetworkLobbyPlayer[maxPlayers];
			networkSceneName = lobbyScene;
		}

		internal override void HostStopped() { lobbySlots = new NetworkLobbyPlayer[0]; }

		// Clients join while the lobby is open and has a free slot; each gets a lobby player owned by its connection.
		internal override bool ServerConnect(NetworkConnection conn)
		{
			int slot = Array.FindIndex(lobbySlots, p => p == null);
			if (networkSceneName != lobbyScene || slot < 0 || lobbyPlayerPrefab == null) return false;
			if (conn.connectionId == 0) OnLobbyClientEnter();
			GameObject go = Instantiate(lobbyPlayerPrefab.gameObject);
			DontDestroyOnLoad(go);
			NetworkLobbyPlayer player = go.GetComponent<NetworkLobbyPlayer>();
			player.slot = (byte)slot;
			lobbySlots[slot] = player;
			NetworkServer.Spawn(go, conn, true);
			player.OnClientEnterLobby();
			return true;
		}

		internal override void ServerDisconnect(NetworkConnection conn)
		{
			for (int i = 0; i < lobbySlots.Length; i++)
				if (lobbySlots[i] != null && lobbySlots[i].myView.owner == conn) lobbySlots[i] = null;
		}

		internal override void ServerSceneLoaded(string sceneName)
		{
			if (sceneName == lobbyScene)
			{
				OnLobbyClientEnter();
				foreach (NetworkLobbyPlayer p in lobbySlots)
				{
					if (p == null) continue;
					p.readyToBegin = false;
					p.OnClientEnterLobby();
					p.OnClientReady(false);
				}
			}
			else if (sceneName == playScene)
			{
				foreach (NetworkLobbyPlayer p in lobbySlots) if (p != null) SceneLoadedForPlayer(p);
			}
		}

		// Each lobby player gets a game player, which replaces it as its connection's player.
		void SceneLoadedForPlayer(NetworkLobbyPlayer lobbyPlayer)
		{
			if (gamePlayerPrefab == null) { Debug.LogError("NetworkLobbyManager: no gamePlayerPrefab."); return; }
			GameObject gamePlayer = Instantiate(gamePlayerPrefab);
			if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayer.gameObject, gamePlayer)) return;
			NetworkServer.Spawn(gamePlayer, lobbyPlayer.myView.owner, true);
		}
	}

	public class NetworkLobbyPlayer : NetworkBehaviour
	{
		public byte slot { get; set; }
		public bool readyToBegin { get; set; }

		public virtual void OnClientEnterLobby() { }
		public virtual void OnClientReady(bool readyState) { }

		public void SendReadyToBeginMessage() { SendReady(true); }
		public void SendNotReadyToBeginMessage() { SendReady(false); }

		void SendReady(bool ready)
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (!isClient || lobby == null) return;
			readyToBegin = ready;
			OnClientReady(ready);
			if (ready) lobby.CheckReadyToBegin();
		}
	}
}

namespace UnityEngine.Networking.Types
{
	public enum NetworkID : ulong { Invalid = ulong.MaxValue }
}

namespace UnityEngine.Networking.Match
{
	public class MatchDesc
	{
		public NetworkID networkId { get; set; }
		public string name { get; set; }
		public int maxSize { get; set; }
		public int currentSize { get; set; }
	}

	public class Response { public bool success { get; set; } }
	public class CreateMatchResponse : Response { public NetworkID networkId { get; set; } }
	public class JoinMatchResponse : Response { public NetworkID networkId { get; set; } }
	public class ListMatchResponse : Response { public List<MatchDesc> matches { get; set; } }

	// The matchmaker service, held in this process's memory; it answers one frame later, as a web request would.
	public class NetworkMatch : MonoBehaviour
	{
		public delegate void ResponseDelegate<T>(T response);
		static readonly List<MatchDesc> s_Matches = new List<MatchDesc>();
		static ulong s_NextId = 1;

		public Coroutine CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, ResponseDelegate<CreateMatchResponse> callback)
		{
			MatchDesc m = new MatchDesc { networkId = (NetworkID)s_NextId++, name = matchName, maxSize = (int)matchSize };
			s_Matches.Add(m);
			return StartCoroutine(Answer(() => callback(new CreateMatchResponse { success = true, networkId = m.networkId })));
		}

		public Coroutine ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, ResponseDelegate<ListMatchResponse> callback)
		{
			return StartCoroutine(Answer(() => callback(new ListMatchResponse
			{
				success = true,
				matches = s_Matches.Where(m => string.IsNullOrEmpty(matchNameFilter) || m.name.Contains(matchNameFilter))
					.Skip(startPageNumber * resultPageSize).Take(resultPageSize)
					.Select(m => new MatchDesc { networkId = m.networkId, name = m.name, maxSize = m.maxSize, currentSize = m.currentSize }).ToList()
			})));
		}

		public Coroutine JoinMatch(NetworkID netId, string matchPassword, ResponseDelegate<JoinMatchResponse> callback)
		{
			return StartCoroutine(Answer(() =>
			{
				MatchDesc m = s_Matches.Find(x => x.networkId == netId);
				callback(new JoinMatchResponse { success = m != null && m.currentSize < m.maxSize, networkId = netId });
			}));
		}

		static IEnumerator Answer(Action answer) { yield return null; answer(); }

		internal static void SetSize(NetworkID netId, int size) { MatchDesc m = s_Matches.Find(x => x.networkId == netId); if (m != null) m.currentSize = size; }
		internal static void Remove(NetworkID netId) { s_Matches.RemoveAll(x => x.networkId == netId); }
		internal static void Reset() { s_Matches.Clear(); }
	}
}
