/*
 * On the server, runs once for each player whose game scene has loaded. A GameManager is looked up
 * in the scene and, if none exists, loaded from resources, configured for multiplayer from the
 * lobby player's settings and network-spawned. Each player's TeamManager is then parented under
 * it, added to the static team list and pre-initialized with a sequential index, color, name and
 * serialized info.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityStandardAssets.Network;

public class CustomLobbyHook : LobbyHook
{
    public static int NUM_BOTS = 5;
    public static string[] DUMMY_NAMES = {"Big Dawg", "The Dude", "Holy Mama", "El Poyo Loco", "Sen Pai" };

    private int connectedPlayers = 0;


    public GameObject playerPrefab;

    private GameObject[] dummies;

    private GameManager gameManager;

    void Start() { }

    //Called by LobbyManger.ServerSceneLoadedForPlayer() which was inherited from NetworkLobbyManger virtual function - after lobby player
    //is transformed into game manager player
    public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager, GameObject lobbyPlayer_GO, GameObject gamePlayer_GO)
    {
        LobbyPlayer lobbyPlayer = lobbyPlayer_GO.GetComponent<LobbyPlayer>();

        gameManager = The_Helper.GetComponentInScene<GameManager>(false);
        // Only the first player to arrive normally creates the manager; later calls find it in the
        // scene.
        if (gameManager == null)
        {
            GameObject gM = The_Helper.ResourceInstantiate<GameObject>("GameManager");
            gameManager = gM.GetComponent<GameManager>();
            gameManager.levelId = 9;
            GameManager.IS_SINGLE_PLAYER = false;

            // Background and turn time are copied only when the lobby player has a non-empty
            // background name; otherwise the manager keeps its own values.
            if(lobbyPlayer.levelName_Background.CompareTo(string.Empty) != 0)
            {
                gameManager.backgroundName = lobbyPlayer.levelName_Background;
                GameManager.timePerTurn = lobbyPlayer.timePerTurn;
            }

            NetworkServer.Spawn(gameManager.gameObject);
        }

        TeamManager gamePlayer = gamePlayer_GO.GetComponent<TeamManager>();

        //tell GameManager about the new player
        gamePlayer.transform.parent = gameManager.transform;

        GameManager.teams.Add(gamePlayer);

        // Players are indexed in arrival order starting at 0, so the third player to load receives
        // index 2.
        gamePlayer.PreInitSetup(connectedPlayers, lobbyPlayer.playerColor, lobbyPlayer.playerName, lobbyPlayer.serializedLocalInfo);
        connectedPlayers++;
    }
}
