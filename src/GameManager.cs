/*
 * Runs one match from setup to results. Start builds the teams, locally in single player or
 * through networked TeamManagers otherwise, and SrvOnPlayerReady moves the game from PreGame to
 * InGame once every human is ready. The GameLoop coroutine then gives turns to teams in playerID
 * order, each with its own countdown. Team and coin events subscribed in SrvLoadGamePhase feed
 * back into that loop: collisions extend the timer, destroyed coins update kill counts, and a lost
 * team can end the match through SrvGameOver. SrvGameOver reaches GameOver directly in single
 * player, or through a ClientRpc from the server, and GameOver scores the match, saves progress,
 * unsubscribes the handlers and sets PostGame.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using The_Helpers;
using UnityStandardAssets.Network;

public class GameManager : NetworkBehaviour
{
	/// <summary>
	/// Assigned in Awake; every static accessor and static helper below reads shared match state
	/// through this one object.
	/// </summary>
	public static GameManager instance;
	/// <summary>
	/// Whether to use the virtual logic for playing with our own player or simulate 2 players on the same computer.
	/// </summary>
	[SyncVar]
	bool _IS_SINGLE_PLAYER = true;

	/// <summary>
	/// Selects level-specific behaviour across the class: tutorials at 0 and 1, the intro sequence
	/// and achievement at 7, shields and achievement at 8, the contact achievement at 3. A value
	/// outside StaticValues.levelInfo falls back to a 120 second estimate in EvaluateVictory.
	/// </summary>
	[SyncVar]
	public int levelId;
		
	
	/// <summary>
	/// List of the current game's teams.
	/// </summary>
	[SerializeField]
	List<TeamManager> _teams = new List<TeamManager>();
	/// <summary>
	/// The team who's turn it is currently to play.
	/// </summary>
	[SerializeField]
	TeamManager _currentTeam;

	/// <summary>
	/// A game can go through several phases during its duration : 
	/// At PreGame, you will see the menu to customize your armies, and wait for other players to start the match.
	/// During InGame, you will see the map itself, and play accordingly.
	/// At PostGame, you will see the results of the game.
	/// </summary>
	public enum Phase
	{
		NoGame,
		PreGame,
		InGame,
		PostGame
	}
	/// <summary>
	/// Replicated so clients see phase changes made on the server; GameLoop polls it to leave
	/// PreGame, and TM_TeamLost checks PostGame to ignore losses reported after the match ended.
	/// </summary>
	[SyncVar]
	Phase _gamePhase;
	/// <summary>
	/// MAX_TIME_BETWEEN_TURNS is the total number of seconds DontEndTurnYet may add to the
	/// countdowns during one turn.
	/// </summary>
	public static readonly float MAX_CHARGE_TIME = 2.0f, MAX_TIME_BETWEEN_TURNS = 8.0f;
	/// <summary>
	/// Length of a turn in seconds, since GameLoop subtracts Time.deltaTime from it;
	/// SinglePlayerInitialization replaces it with the lobby choice when more than one human plays
	/// on the device.
	/// </summary>
	[SyncVar]
	int _timePerTurn = 36000;
	public static float timeBetweenTurns = 2.0f;
	
	[SyncVar]
	public string backgroundName = string.Empty;

	/// <summary>
	/// Incremented by SrvOnPlayerReady and compared with numActualPlayers;
	/// SinglePlayerInitialization also waits for it to change before readying the next local human.
	/// </summary>
	int playersReady;
	public static TeamManager winner;
	public List<Transform> spawnPoints;

	/// <summary>
	/// source_TM and source_Transform are used only by level 8 (shield parent) and the level 7
	/// intro (camera target that is moved upward).
	/// </summary>
	public TeamManager source_TM;
	public Transform source_Transform;
	/// <summary>
	/// Pool of shield renderers handed out in order, one per computer team, during level 8 setup.
	/// </summary>
	public Renderer[] _shields = new Renderer[4];
	Dictionary<TeamManager, Renderer> shields = new Dictionary<TeamManager, Renderer>();
	/// <summary>
	/// Set true at the start of a single player match and cleared by level-specific failures;
	/// EvaluateVictory unlocks the level's achievement only if it is still true.
	/// </summary>
	public static bool LEVEL_ACHIEVEMENT = false;
	/// <summary>
	/// Points of teams[0] when the match enters InGame; EvaluateVictory measures losses against it.
	/// </summary>
	int initPlayerArmySize;

	/// <summary>
	/// Advanced only when turn selection in GameLoop wraps back to teams[0].
	/// </summary>
	[SyncVar]
	public int CURRENT_ROUND;
	/// <summary>
	/// Accumulated only while a human team holds the turn, so computer turns do not count against
	/// time stars or played time.
	/// </summary>
	float timeTaken;
	/// <summary>
	/// Shared by the three countdowns in GameLoop (turn, pause, post-evaluation) and extended by
	/// DontEndTurnYet while any of them runs.
	/// </summary>
	[SyncVar]
	float timeRemaining;
	/// <summary>
	/// playerID of the team holding the turn; GameLoop finds the next team by looking for a larger
	/// ID.
	/// </summary>
	int currentPlayerID;
	/// <summary>
	/// Something changed after the passing of a round, if true that gives the turn to the next player.
	/// </summary>
	bool roundFinishEarly = false;

	/// <summary>
	/// Chance that EvaluateTurn shows a comment; at 1.0 the random check in EvaluateTurn never
	/// skips, so only an active speaker prevents the dialogue.
	/// </summary>
	static float POST_TURN_DIALOGUE_PROBABILITY = 1.0f;

	/// <summary>
	/// Seconds already added to the countdowns this turn; reset by GameLoop at the start of each
	/// turn.
	/// </summary>
	float extraTimeTaken;
	/// <summary>
	/// With no instance the game reports single player and the setter does nothing; the other
	/// static accessors follow the same pattern with their own defaults.
	/// </summary>
	public static bool IS_SINGLE_PLAYER
	{
		get
		{
			if (!instance) return true;
			return instance._IS_SINGLE_PLAYER;
		}
		set
		{
			if (instance)
				instance._IS_SINGLE_PLAYER = value;
		}
	}

	public static TeamManager currentTeam
	{
		get{ 
			if (!instance) return null;
			return instance._currentTeam;
		}
		set{ 
			if (instance)
				instance._currentTeam = value;
		}
	}

	public static List<TeamManager> teams
	{
		get{ 
			if (!instance) return null;
			return instance._teams;
		}
		set{ 
			if (instance)
				instance._teams = value;
		}
	}

	public static Phase gamePhase
	{
		get{
			if (!instance) return Phase.NoGame;
			return instance._gamePhase;
		}
		set{ 
			if (instance)
				instance._gamePhase = value;
		}
	}
		
	/// <summary>
	/// The fallback mirrors the field's default so callers see the same turn length before a
	/// GameManager exists.
	/// </summary>
	public static int timePerTurn
	{
		get
		{
			if (!instance) return 36000;
			return instance._timePerTurn;
		}
		set
		{
			if (instance)
				instance._timePerTurn = value;
		}
	}

	/// <summary>
	/// Use to go back to the lobby settings scene or into the lobby.
	/// </summary>
	internal void StopGame()
	{
		// Setting NoGame first makes the static gamePhase reflect the exit even if no LobbyManager
		// is found in the scene.
		gamePhase = Phase.NoGame;
		LobbyManager l = The_Helper.GetComponentInScene<LobbyManager>();
		if (l)
			l.GoBackButton();
	}
	// Use this for initialization
	void Awake()
	{
		// Set in Awake so the static accessors work for any Start method that runs afterwards; the
		// match starts as single player unless changed before this object's Start.
		instance = this;
		IS_SINGLE_PLAYER = true;
	}

	public static float enemyToPlayerRatio
	{
		get
		{ 
			// Inverse of teams[0]'s strength ratio; for example 10 points against 20 opponent
			// points gives 0.5, reported here as 2.0.
			return (1.0f / GetTeamRatioToOpponents(teams[0]));
		}
	}
	/// <summary>
	/// Loads the background scene additively so this scene and its teams stay loaded, then places
	/// every team on the spawn points that scene provides.
	/// </summary>
	IEnumerator LoadLevelAsync()
	{
		AsyncOperation async = SceneManager.LoadSceneAsync(backgroundName, LoadSceneMode.Additive);
		yield return async;

		// Cleared before collecting so spawn points from the serialized list or a previous load
		// are not mixed with the new scene's tagged objects.
		spawnPoints.Clear();
		foreach (GameObject gO in GameObject.FindGameObjectsWithTag("SpawnPoint"))
		{
			spawnPoints.Add(gO.transform);
		}
			
		foreach (TeamManager tM in teams)
		{			
			SetTeamPosition(tM);
		}
	}

	/// <summary>
	/// Sums the points of the team and its allies and divides by the opposing teams' points; for
	/// example 30 against 15 returns 2.0. Fewer than two teams returns 1.0, and opponents with no
	/// points return -1.
	/// </summary>
	static float GetTeamRatioToOpponents(TeamManager tM)
	{
		if (teams.Count < 2)
			return 1.0f;
		
		float teamPower = tM.currentPoints;
		foreach(TeamManager otherTeam in GetAlliedTeams(tM))
		{
			teamPower += otherTeam.currentPoints;
		}
		float opponentsPower = 0;
		foreach(TeamManager otherTeam in GetOpposingTeams(tM))
		{
			opponentsPower += otherTeam.currentPoints;
		}

		if (opponentsPower > 0)
			return (teamPower / opponentsPower);
		
		return -1;
	}
	/// <summary>
	/// Number of humans taking part; set to 0 for single player in Start and then counted from
	/// player teams in SinglePlayerInitialization.
	/// </summary>
	public static int numActualPlayers{ get; private set; }

	// Use this for initialization
	void Start()
	{
		if (teams == null)
			teams = new List<TeamManager>();
		if (IS_SINGLE_PLAYER)
			teams.ClearAndDestroy();

		// Per-match counters indexed by PowerUp, filled in TM_OnPowerUpRequested and sent to
		// analytics in GameOver.
		powerUpsUsed = new int[(int)PowerUp.NUM_POWERUPS];
		gamePhase = Phase.PreGame;
		// Removed again in GameOver and in OnDestroy.
		Lean.LeanTouch.OnFingerHeldDown += LT_OnFingerHeldDown;
		SaveHelper.Load();

		MenuManager.Toggle(false);
		playersReady = 0;
		// In single player this starts at 0; SinglePlayerInitialization counts player teams into
		// it afterwards.
		numActualPlayers = IS_SINGLE_PLAYER? 0 : LobbyManager.NUM_PLAYERS;
		winner = null;

		if (IS_SINGLE_PLAYER)
		{
			LEVEL_ACHIEVEMENT = true;
			teams.ClearAndDestroy();
			
			// Stops any coroutine already running on this component before a new GameLoop starts,
			// so two loops cannot share timeRemaining.
			StopAllCoroutines();
			StartCoroutine(GameLoop());
			StartCoroutine(SinglePlayerInitialization());
		}
		else
		{
			// Only the server runs the turn loop and the disconnect check; clients receive timer
			// updates, turn evaluations and the result through ClientRpcs.
			if (isServer)
			{
				StopAllCoroutines();
				StartCoroutine(GameLoop());
				StartCoroutine(CheckForDCs());
			}
			// Every peer loads the background scene, but only single player skips it and relies on
			// teams already placed under this object.
			StartCoroutine(LoadLevelAsync());
		}
			
	}
	/// <summary>
	/// Sets up all TeamManagers found under this object without networking, then readies the humans
	/// one by one before applying level-specific setup.
	/// </summary>
	IEnumerator SinglePlayerInitialization()
	{
		// Counts human teams first, because the naming and waiting steps below depend on whether
		// more than one human plays.
		TeamManager[] potentialTeams = transform.GetComponentsInChildren<TeamManager>();
		foreach(TeamManager team in potentialTeams)
		{
			if (team.isPlayer && IS_SINGLE_PLAYER)
				numActualPlayers++;
		}
		int _playerID = 0;
		TeamManager[] allTeams = transform.GetComponentsInChildren<TeamManager>();
		foreach (TeamManager mC in allTeams)
		{
			// With several humans, names and colours come from the lobby entry with the same
			// index, as long as the lobby has one.
			if (numActualPlayers > 1 && _playerID < MenuManager.lobbyPlayers.Count)
			{
				mC.playerID = _playerID;
				mC.name = MenuManager.lobbyPlayers[_playerID].playerName;
				mC.teamColor = MenuManager.lobbyPlayers[_playerID].playerColor;
			}
			// Only the player's team, or every team in level 7, receives the saved TeamInfo; the
			// others get a fresh TeamInfo.
			if (mC.isPlayer || levelId == 7)
			{
				mC.PreInitSetup(_playerID, mC.teamColor, mC.name, The_Helper.XmlSerializeToString(SaveHelper.teamInfo)); // Send save data only for myself
			}
			else
			{
				mC.PreInitSetup(_playerID, mC.teamColor, mC.name, The_Helper.XmlSerializeToString(new TeamInfo()));
			}
			// Called by hand because no network layer invokes it in single player.
			mC.OnStartClient();
			_playerID++;
		}
		if (numActualPlayers > 1 && LobbySettingsPanel.selectedTime > 0)
			timePerTurn = Mathf.RoundToInt(LobbySettingsPanel.selectedTime);
		TeamManager[] localPlayers = transform.GetComponentsInChildren<TeamManager>();
		foreach (TeamManager mC in localPlayers)
		{
			if (!mC.isPlayer)
				continue;
			mC.OnStartLocalPlayer();
			// Each further human waits until playersReady changes, which SrvOnPlayerReady does, so
			// humans are readied in order rather than all at once.
			if (numActualPlayers > 1)
			{
				int i = playersReady;
				while(playersReady == i)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
		// Level 0 readies the game itself and starts the basics tutorial; level 1 only starts its
		// tutorial and relies on SrvOnPlayerReady being called elsewhere.
		if (levelId == 0)
		{
			CrateHandler.ShowBroken(false);
			CrateHandler.AutoShowLid(true);
			SrvOnPlayerReady();

			TutorialManager.StartTutorial(TutorialManager.Tutorial.Basics);
		}
		else if (levelId == 1)
		{
			CrateHandler.ShowBroken(true);
			CrateHandler.AutoShowLid(false);
			TutorialManager.StartTutorial(TutorialManager.Tutorial.Intermediate);
		}
		else if (levelId == 8)
		{
			// Level 8 gives each computer team other than source_TM a shield from _shields,
			// coloured like the team and attached to source_TM's first coin when it has one;
			// TM_TeamLost destroys a team's shield when the team loses.
			shields = new Dictionary<TeamManager, Renderer>();
			foreach( TeamManager otherTeam in teams)
			{
				if (otherTeam == source_TM)
					continue;
				if (otherTeam.isPlayer)
					continue;
				if (shields.Count > 3)
					The_Helper.Log(this, "AA", LogType.Warning);
				shields.Add(otherTeam, _shields[shields.Count]);

				shields[otherTeam].material.color = otherTeam.teamColor;

				if (source_TM && source_TM.coins.Count > 0)
				{
					shields[otherTeam].transform.parent = source_TM.coins[0].transform;
					shields[otherTeam].transform.localPosition = Vector3.zero;
				}
			}
		}
	}

	/// <summary>
	/// Server-only watcher that ends the match with no winner as soon as any team in the list has
	/// been destroyed.
	/// </summary>
	IEnumerator CheckForDCs()
	{
		while (true)		
		{
			bool dc = false;
			foreach (TeamManager tM in teams)
			{
				// A destroyed TeamManager evaluates as false through Unity's object comparison, so
				// !tM detects it.
				dc |= !tM;
			}
			if (dc)
				OnClientDC();
			yield return new WaitForEndOfFrame();
		}

	}

	void OnClientDC()
	{
		SrvGameOver(null);
	}
	/// <summary>
	/// In single player, holding a finger makes the local player win, but only in unlock mode or in
	/// the editor.
	/// </summary>
	void LT_OnFingerHeldDown(Lean.LeanFinger finger)
	{
        if (!IS_SINGLE_PLAYER)
            return;
		if (StaticValues.UNLOCK_MODE || Application.isEditor)
			SrvGameOver(TeamManager.LOCAL_PLAYER);
	}
	// A match left before its end (Exit to the menu) never reaches GameOver's unsubscription.
	void OnDestroy()
	{
		Lean.LeanTouch.OnFingerHeldDown -= LT_OnFingerHeldDown;
	}

	/// <summary>
	/// Sets the TeamManager's position depending on available spawn points.
	/// </summary>
	/// <param name="teamManager">Team manager.</param>
	public void SetTeamPosition(TeamManager teamManager)
	{
		// A null team is ignored; otherwise the team is always parented here, even without spawn
		// points, which keeps it visible to the GetComponentsInChildren searches.
		if (!teamManager)
			return;
		
		teamManager.transform.parent = transform;
		if (spawnPoints == null || spawnPoints.Count == 0)
			return;

		// The modulo wraps extra teams onto existing points; with 4 spawn points, playerID 5 uses
		// spawn point 1.
		Transform t = spawnPoints[teamManager.playerID % spawnPoints.Count];
		teamManager.transform.position = t.position;
		teamManager.transform.rotation = t.rotation;
	}

	/// <summary>
	/// Moves to InGame only when the number of ready calls reaches numActualPlayers; earlier calls
	/// just count.
	/// </summary>
	public void SrvOnPlayerReady()
	{
		playersReady++;
		if (playersReady < numActualPlayers)
			return;
		
        SrvLoadGamePhase(Phase.InGame);

		// Recorded at this moment so EvaluateVictory compares the final army with the one that
		// started play.
		initPlayerArmySize = teams[0].currentPoints;
		foreach (TeamManager tM in teams)
			tM.SrvOnTeamsReady();
	}

	/// <summary>
	/// Server or single-player turn driver. It waits for InGame, optionally plays the level 7
	/// intro, then repeats forever: pick the next team, run its turn countdown, pause, evaluate the
	/// turn, and announce the team change.
	/// </summary>
	IEnumerator GameLoop()
	{
		// Team count captured at start; if a team disappears while still waiting for InGame, the
		// match ends with no winner.
		int numPlayers = teams.Count;
		while (gamePhase != Phase.InGame)
		{
			if (teams.Count < numPlayers)
				SrvGameOver(null);
			yield return new WaitForEndOfFrame();
		}

		foreach (TeamManager tM in teams)
		{
			tM.ResetTotal();
			tM.RqsToggle(false);
		}

		// Both start at -1 so the first search picks the first team whose playerID is 0 or more.
		currentPlayerID = -1;
		CURRENT_ROUND = -1;

		// Intro sequence for level 7 with one human: each timer adds Time.deltaTime once per frame
		// until it passes its limit, moving the camera, revealing the enemy coins and pushing them
		// forward before play begins.
		if (levelId == 7 && numActualPlayers == 1)
		{
			CameraManager.SetTarget(The_Helper.GetRandom(teams[0].coins).transform);
			float t = 0;
			while (t < 4.75f)
			{
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime;
			}

			float originalZoom = CameraManager.SetScale(CameraMode.ThirdPerson, 0.35f);
			CameraManager.instance.followRotX = true;
			CameraManager.SetTarget(source_Transform);

			DialogueManager.NewDialogue(DialogueManager.Personas.UnInscribed, TextManager.GetString("Dialogue.Story.8.InGame"), StaticValues.advisor_TextColor, 7.0f);

			float T = 0;
			while ( T< 3.75f)
			{
				yield return new WaitForEndOfFrame();
				T += Time.deltaTime;
			}

			foreach(CoinManager coin in TeamManager.ENEMY.coins)
				coin.ToggleVisibility(true);
			
			float tempT = 0;
			while ( tempT <= 3.0f)
			{
				// Raises the source object slowly, 0.1 units per second, for the 3 seconds the
				// enemy coins are driven forward.
				source_Transform.Translate(Vector3.up *0.1f * Time.deltaTime)  ;
				foreach(CoinManager cM in TeamManager.ENEMY.coins)
					cM.GetComponent<Rigidbody>().velocity = cM.transform.forward * 0.35f;

				yield return new WaitForEndOfFrame();
				tempT += Time.deltaTime;
			}

			foreach(CoinManager cM in teams[1].coins)
				cM.GetComponent<Rigidbody>().velocity = Vector3.zero;
			
			float T2 = 0;
			while ( T2 < 2.75f)
			{
				yield return new WaitForEndOfFrame();
				T2 += Time.deltaTime;
			}

			CameraManager.SetScale(CameraMode.ThirdPerson, originalZoom);
			CameraManager.instance.followRotX = false;
			CameraManager.SetCurrent(1);
		}

		while (true)
		{
			if (teams.Count == 0)
			{
	            The_Helper.Log(this, "Shouldn't happen..!", LogType.Error);
	            yield return new WaitForEndOfFrame();
				yield break;
			}
			// Stops every sound left from the previous turn before the next team starts.
			AudioManager.KillAll();
			currentTeam = null;
			// Picks the first team in list order with a playerID above the previous one; with IDs
			// 0, 1, 2 and currentPlayerID 1, team 2 is chosen.
			foreach (TeamManager tM in teams)
			{
				if (tM.playerID > currentPlayerID)
				{
					currentTeam = tM;
					currentPlayerID = currentTeam.playerID;
					break;
				}
			}
			// No larger ID means every team has played, so the turn wraps to teams[0], the round
			// counter advances and per-round kill statistics reset.
			if (currentTeam == null)
			{
				currentTeam = teams[0];
				currentPlayerID = currentTeam.playerID;
				CURRENT_ROUND++;

				foreach (TeamManager tM in teams)
				{
					tM.roundKills = 0;
					tM.roundDeaths = 0;
					tM.chainRoundKills = 0;
				}
			}
			// Cleared at every turn start; set by collisions or kills against enemies and read by
			// EvaluateTurn for level 3.
			contactWithEnemy = false;

			currentTeam.RqsToggle(true);
			timeRemaining = timePerTurn;
			roundFinishEarly = false;
			extraTimeTaken = 0;
			// The turn ends when the countdown passes zero or a team raises OnEndTurnEarly, which
			// sets roundFinishEarly through TM_EndTurnEarly.
			while (timeRemaining >= 0 && !roundFinishEarly)
			{
				timeRemaining -= Time.deltaTime;
				if (currentTeam.isPlayer)
					timeTaken += Time.deltaTime;
				RqsTimeUpdate(timeRemaining);
				yield return new WaitForEndOfFrame();
			}

			// Called in both cases, so a turn that simply timed out is closed through the same
			// path as an early end.
			currentTeam.RqsEndTurnEarly();
			// Pause that lets the last shot settle; collisions during it call DontEndTurnYet and
			// lengthen it, up to the per-turn cap.
			timeRemaining = timeBetweenTurns;
			while (timeRemaining >= 0)
			{
				timeRemaining -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			// The team may have been destroyed during its own turn, so evaluation and post-turn
			// handling only run if it still exists.
			if (currentTeam)
			{
				RqsEvaluateTurn(currentTeam);
				currentTeam.RqsToggle(false);
				currentTeam.RqsPostTurnHandling();
			}
			timeRemaining = 1.5f;
			while (timeRemaining >= 0)
			{
				timeRemaining -= Time.deltaTime;
				yield return new WaitForEndOfFrame();
			}
			AudioManager.PlayClip(AudioManager.AudioClips.TeamChange);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Updates the on-screen timer every frame, directly in single player or from the server to all
	/// clients; a client that is not the server sends nothing.
	/// </summary>
	void RqsTimeUpdate(float timeRemaining)
	{
		if (IS_SINGLE_PLAYER)
			InGameInput.currentTime = timeRemaining;
		else if (isServer)
			RpcTimeUpdate (timeRemaining);
	}
	[ClientRpc]
	void RpcTimeUpdate(float timeRemaining)
	{
		InGameInput.currentTime = timeRemaining;
	}

	/// <summary>
	/// Ignores a team that is already listed, so repeated initialization cannot add duplicates.
	/// </summary>
	public static void OnTeamInitialized(TeamManager tM)
	{
		if (teams.Contains(tM))
			return;
		
		teams.Add(tM);
		if (instance)
			instance.SetTeamPosition(tM);
	}

	/// <summary>
	/// Entering InGame activates the camera and, where events are authoritative, subscribes the
	/// team and coin handlers that GameOver later removes under the same condition; the phase
	/// itself is set last.
	/// </summary>
	void SrvLoadGamePhase(Phase phaseToLoad)
	{
		CameraManager.active = phaseToLoad == Phase.InGame;

        if (phaseToLoad == Phase.InGame)
		{
            if (IS_SINGLE_PLAYER || isServer)
            {
                foreach (TeamManager tM in teams)
                {
                    tM.OnEndTurnEarly += TM_EndTurnEarly;
                    tM.OnCoinDestroyed += TM_OnCoinDestroyed;
                    tM.OnTeamLost += TM_TeamLost;
                    tM.OnPowerUpRequested += TM_OnPowerUpRequested;
                    tM.RqsPreGameHandling();
                }

                // Coins are looked up in the whole scene, so only coins present at this moment get
                // the collision handler.
                foreach (CoinManager c in The_Helper.GetComponentsInScene<CoinManager>())
                    c.OnCollided += CM_OnCollided;
            }
			// A solo story match shows the level's PreGame line only when it has text; every other
			// setup shows the shared multiplayer line.
			if (IS_SINGLE_PLAYER && numActualPlayers == 1)
			{
				string content = TextManager.GetString("Dialogue.Story." + levelId + ".PreGame");
				if (content != string.Empty)
					DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, content, StaticValues.royalGuardColor);
			}
			else
			{
				DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Dialogue.Multiplayer.PreGame"), StaticValues.royalGuardColor);
			}
		}
		
		gamePhase = phaseToLoad;
	}
	[SerializeField]
	bool contactWithEnemy = false;
	/// <summary>
	/// Any coin collision extends the countdown to at least 2.5 seconds; contact is recorded only
	/// when the local player's coin hits a coin of an opposing team.
	/// </summary>
	void CM_OnCollided(CoinManager coinManager, Collider other)
	{
		CoinManager otherCoin = other.GetComponent<CoinManager>();
		
		if (coinManager.teamManager.IS_LOCAL_PLAYER && otherCoin && GetOpposingTeams(coinManager.teamManager).Contains(otherCoin.teamManager))
		{
			contactWithEnemy = true;
		}
		DontEndTurnYet(2.5f);
	}

	/// <summary>
	/// Level 0 ends in a player victory; level 1 only releases the charge and fire locks, and other
	/// levels do nothing.
	/// </summary>
	public static void TutorialComplete()
	{
		if (!instance) return;
		if (instance.levelId == 0)
		{
			instance.SrvGameOver(TeamManager.PLAYER);
		}
		else if (instance.levelId == 1)
		{
			InGameInput.ToggleChargeLock(false);
			InGameInput.ToggleFireLock(false);
		}
	}
	/// <summary>
	/// Star ratings for losses and time, their combined rating, and the change in saved points
	/// caused by the match.
	/// </summary>
	public struct MatchEvaluation
	{
		public int lossesStars;
		public int timeStars;
		public int overallStars;
		public int improvement;

		public MatchEvaluation(int lossesStars, int timeStars, int totalStars, int improvement)
		{
			this.lossesStars = lossesStars;
			this.timeStars = timeStars;
			this.overallStars = totalStars;
			this.improvement = improvement;
		}
	}

	/// <summary>
	/// Rates a win by time and losses, saves stars and points, and unlocks the level's achievement
	/// if LEVEL_ACHIEVEMENT survived. An empty team list returns an all-zero evaluation before
	/// anything is saved.
	/// </summary>
	MatchEvaluation EvaluateVictory(TeamManager _winner)
	{
		winner = _winner;
		if (teams.Count == 0)
			return default(MatchEvaluation);

		MatchEvaluation matchEval = new MatchEvaluation();
		int estimatedTime = 120;
		if (levelId < StaticValues.levelInfo.Length && levelId >= 0)
			estimatedTime = StaticValues.levelInfo[levelId].estimatedTime;
		// With the 120 second default, under 60 seconds of human turn time gives 3 stars, over 240
		// gives 1, anything between gives 2.
		if (timeTaken < estimatedTime / 2.0f)
			matchEval.timeStars = 3;
		else if (timeTaken > estimatedTime * 2)
			matchEval.timeStars = 1;
		else
			matchEval.timeStars = 2;

        The_Helper.Log(this, "Time taken : " + timeTaken.ToString("#.00") + " - estimated was " + estimatedTime.ToString("#.00"), LogType.Warning);

		matchEval.lossesStars = 1;
		// Loss is measured against teams[0]'s starting points; for example starting with 20 and
		// winning with 16 is a 0.2 loss and earns 3 stars, while 0.4 earns 2.
		float lossPercentage = 1.0f - (float)_winner.currentPoints / (float)initPlayerArmySize;
		if (lossPercentage <= 0.25f)
			matchEval.lossesStars = 3;
		else if (lossPercentage <= 0.5f)
			matchEval.lossesStars = 2;

		// Tutorial FORCE
		if (levelId == 0)
		{
			matchEval.lossesStars = 3;
			matchEval.timeStars = 3;
		}

		// Average rounded up; 3 and 2 stars give ceil(2.5) = 3 overall.
		matchEval.overallStars = Mathf.CeilToInt((matchEval.lossesStars + matchEval.timeStars) / 2f);

		SaveHelper.Load();
		int oldPoints = SaveHelper.GetCurrentPoints();

		SaveHelper.SetStarsPerItem(MenuElement.Levels, levelId, matchEval.overallStars);
		// Computer Player Victory / Could be the tutorial tho :'(
		int extraPointsMultiplier = 1;
		// A solo single player match adds the victory bonus for the stars; any other setup doubles
		// the points awarded per kill instead.
		if (IS_SINGLE_PLAYER && numActualPlayers < 2)
			SaveHelper.AddExtraPointsVictory(levelId, matchEval.overallStars);
		else
			extraPointsMultiplier = 2;
		SaveHelper.AddExtraPointsEnemiesDowned(winner.totalKills * extraPointsMultiplier);
		SaveHelper.AddExtraPointsLevelAttempted(levelId);

		// Difference of saved points before and after the awards above, shown as the match
		// improvement.
		matchEval.improvement = SaveHelper.GetCurrentPoints() - oldPoints;
		// Level Specific Report
		if (levelId != 3 && levelId != 7 && levelId != 8)
			LEVEL_ACHIEVEMENT = false;

		if (LEVEL_ACHIEVEMENT)
		{
			Achievements achievementToUnlock = Achievements.BareHanded;
			if (levelId == 3)
				achievementToUnlock = Achievements.ISeeYou;
			
			else if (levelId == 7)
				achievementToUnlock = Achievements.BareHanded;
			
			else if (levelId == 8)
				achievementToUnlock = Achievements.PopulationControl;

			// The dialogue appears only when the save helper reports the achievement as newly
			// passed.
			if (SaveHelper.PassedLevelWithAchievement(achievementToUnlock))
			{
				string dialogue2 = TextManager.GetString("Dialogue.AchievementAwarded");
				dialogue2 = dialogue2.Replace("_0_", "\n<b><i>\"" + Info.GetInfo(MenuElement.Achievements, (int)achievementToUnlock).title + "\"</i></b>");
				
				DialogueManager.NewDialogue(DialogueManager.Personas.Trophy, dialogue2, InfoStarManager.starUnlocked);
			}
		}

		return matchEval;
	}

	/// <summary>
	/// For a loss, records points from the winning team's deaths and the attempt, and reports only
	/// the change in points.
	/// </summary>
	MatchEvaluation EvaluateDefeat(TeamManager winner)
	{
		if (teams.Count == 0)
			return default(MatchEvaluation);
		
		MatchEvaluation matchEval = new MatchEvaluation();
		SaveHelper.Load();
		int oldPoints = SaveHelper.GetCurrentPoints();
		SaveHelper.AddExtraPointsEnemiesDowned(winner.totalDeaths);
		SaveHelper.AddExtraPointsLevelAttempted(levelId);
		
		matchEval.improvement = SaveHelper.GetCurrentPoints() - oldPoints;
		return matchEval;
	}

	/// <summary>
	/// Recuperates all teams which don't have the same alliance (which don't correspond to the only exception of some AI opponents).
	/// </summary>
	/// <returns>Team with different alliance.</returns>
	/// <param name="teamManager">Team manager.</param>
	public static List<TeamManager> GetOpposingTeams(TeamManager teamManager)
	{
		List<TeamManager> result = new List<TeamManager>();
		if (IS_SINGLE_PLAYER)
		{
			// If single player mode and 1 player, return all but that player
			if (numActualPlayers == 1)
			{
				if (teamManager.isPlayer)
				{
					result.AddRange(teams);
					result.Remove(teamManager);
				}
				else
				{
					result.Add(teams[0]);
				}
			}
			// If single player mode, with 0 or more than 1 player, return other players (neutrals)
			else 
			{
				result.AddRange(teams);
				result.Remove(teamManager);
			}
		}
		else
		{
			result.AddRange(teams);
			result.Remove(teamManager);
		}

		return result;
	}

	/// <summary>
	/// Recuperates all teams which have the same alliance (which don't correspond to the only exception of some AI opponents).
	/// </summary>
	/// <returns>Team with different alliance.</returns>
	/// <param name="teamManager">Team manager.</param>
	public static TeamManager[] GetAlliedTeams(TeamManager teamManager)
	{
		List<TeamManager> result = new List<TeamManager>();
		if (IS_SINGLE_PLAYER)
		{
			// With one human on the device, a computer team is allied with every other team except
			// teams[0]. In all other cases the list is empty.
			if (!teamManager.isPlayer && numActualPlayers == 1)
			{
				result.AddRange(teams);
				result.Remove(teams[0]);
				result.Remove(teamManager);
			}
		}

		return result.ToArray();
	}

	/// <summary>
	/// Raises timeRemaining to at least dT seconds while the turn's extensions stay within
	/// MAX_TIME_BETWEEN_TURNS. For example, 1.0 s left with dT 2.5 adds 1.5 s; with 6.0 s already
	/// added only 2.0 s more could be given; with 3.0 s left nothing changes.
	/// </summary>
	public static void DontEndTurnYet(float dT)
	{
		float effectiveDeltaTime = dT - instance.timeRemaining;
		float timeCanExtendFor = MAX_TIME_BETWEEN_TURNS - instance.extraTimeTaken;
		if (effectiveDeltaTime > timeCanExtendFor)
			effectiveDeltaTime = timeCanExtendFor;

		if (effectiveDeltaTime < 0)
			return;

		instance.extraTimeTaken += effectiveDeltaTime;
		instance.timeRemaining = instance.timeRemaining + effectiveDeltaTime;
	}

	void TM_TeamLost(TeamManager lostTeam)
	{
		// Arises if both the player and the computer lost at the same time (shooting two different objects whose explosive effect touched both
		if (teams == null || teams.Count == 0 || gamePhase == Phase.PostGame)
			return;
		
		// In single player the human losing ends the match at once, with the first opponent as
		// winner.
		if (IS_SINGLE_PLAYER && lostTeam.isPlayer)
		{
			List<TeamManager> opponents = GetOpposingTeams(lostTeam);
			if (opponents.Count == 0)
				return;
			
			SrvGameOver(opponents[0]);
			
		}
		else
		{
			// Level 8 removes the losing team's shield together with the team.
			if (levelId == 8 && shields.ContainsKey(lostTeam))
			{
				if (shields[lostTeam])
					Destroy(shields[lostTeam].gameObject);
				shields.Remove(lostTeam);
			}

			teams.Remove(lostTeam);
			Destroy(lostTeam.gameObject); // technically non necessary, but is it better to remove them efficiently?
			
			// One remaining team wins; none remaining is treated as a draw with a null winner.
			if (teams.Count <= 1)
			{
				TeamManager winner = null;
				if (teams.Count == 1)
					winner = teams[0];
				
				SrvGameOver(winner);
			}
		}
	}

	/// <summary>
	/// Stops GameLoop and CheckForDCs, silences every coin still existing, then runs GameOver
	/// locally in single player or on all clients via RpcGameOver from the server.
	/// </summary>
	void SrvGameOver(TeamManager winner)
	{
		StopAllCoroutines();
		foreach(TeamManager tM in teams)
		{
			if (tM != null)
			{
				foreach(CoinManager cM in tM.coins)
				{
					cM.KillAudio();
				}
			}
		}
		if (IS_SINGLE_PLAYER)
			GameOver(winner);
		else if (isServer)
		{
			if (winner)
				RpcGameOver(winner.netId);
			else
				RpcGameOver(NetworkInstanceId.Invalid);
		}
	}

	/// <summary>
	/// Resolves the winner from its network ID on each client; an invalid ID reaches GameOver as a
	/// draw or disconnection.
	/// </summary>
	[ClientRpc]
	void RpcGameOver(NetworkInstanceId winnerID)
	{
		TeamManager winner = The_Helper.GetComponentByNetID<TeamManager>(winnerID);
		GameOver(winner);
	}

	/// <summary>
	/// Shows the result for this peer, saves points and play time, removes the handlers added in
	/// SrvLoadGamePhase and Start, stops animations and input, and sets PostGame.
	/// </summary>
	void GameOver(TeamManager winner)
	{
        // Several humans on one device always see the winner's victory screen, whichever team won,
        // and the camera follows one of its coins.
        if (IS_SINGLE_PLAYER && numActualPlayers > 1)
        {
            ConfirmationManager.Display_GameOver_Won(EvaluateVictory(winner), The_Helper.AddColor(winner.name, winner.teamColor));

            if (winner.coins.Count > 0)
            {
                CameraManager.SetTarget(The_Helper.GetRandom(winner.coins).transform);
            }
            else
            {
                CameraManager.SetTarget(winner.transform);
            }
        }
        else
        {
            // Victory for this peer: a solo story match shows the level's Victory line if it has
            // text, then the match is rated with EvaluateVictory.
            if (winner && winner.IS_LOCAL_PLAYER)
            {
                if (IS_SINGLE_PLAYER && numActualPlayers == 1)
                {
                    string content = TextManager.GetString("Dialogue.Story." + levelId + ".Victory");
                    if (content != string.Empty)
                        DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, content, StaticValues.royalGuardColor, -1f);
                }
                else
                {
                    DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Dialogue.Multiplayer.Victory"), StaticValues.royalGuardColor);
                }
                ConfirmationManager.Display_GameOver_Won(EvaluateVictory(winner), The_Helper.AddColor(winner.name, winner.teamColor));

                if (teams[0].coins.Count > 0)
                {
                    CameraManager.SetTarget(The_Helper.GetRandom(teams[0].coins).transform);
                }
                else
                {
                    CameraManager.SetTarget(teams[0].transform);
                }
            }
            else if (winner)
            {
                if (!IS_SINGLE_PLAYER)
                {
                    DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Dialogue.Multiplayer.Defeat"), StaticValues.royalGuardColor);
                }
                // Defeat is recorded in the save before the defeat screen is built.
                SaveHelper.GameOverDefeat(levelId);
                ConfirmationManager.Display_GameOver_Lost(EvaluateDefeat(winner));

                if (teams.Count > 0)
                {
                    if (teams[0].coins.Count > 0)
                    {
                        CameraManager.SetTarget(The_Helper.GetRandom(teams[0].coins).transform);
                    }
                    else
                    {
                        CameraManager.SetTarget(teams[0].transform);
                    }
                }
                else
                    CameraManager.SetTarget(transform);
            }
            else // Draw or Disconnection
            {
                // Draw or disconnection only awards points for time played and the attempt.
                if (!IS_SINGLE_PLAYER)
                {
                    DialogueManager.NewDialogue(DialogueManager.Personas.Inscribed, TextManager.GetString("Dialogue.Multiplayer.Defeat"), StaticValues.royalGuardColor);
                }

                MatchEvaluation matchEval = new MatchEvaluation();
                SaveHelper.Load();
                int oldPoints = SaveHelper.GetCurrentPoints();
                SaveHelper.AddExtraPointsTimePlayed(timeTaken);
                SaveHelper.AddExtraPointsLevelAttempted(levelId);

                matchEval.improvement = SaveHelper.GetCurrentPoints() - oldPoints;

                ConfirmationManager.Display_GameOver_Disconnected(matchEval);

                CameraManager.SetTarget(transform);
            }
        }

        // Unsubscribe turn-related events
		if (IS_SINGLE_PLAYER || isServer)
		{
			// Unsubscribed under the same condition used when subscribing, so each handler added
			// in SrvLoadGamePhase is removed here.
			foreach (TeamManager tM in teams)
			{
				tM.OnEndTurnEarly -= TM_EndTurnEarly;
				tM.OnCoinDestroyed -= TM_OnCoinDestroyed;
				tM.OnTeamLost -= TM_TeamLost;
				tM.OnPowerUpRequested -= TM_OnPowerUpRequested;
			}

			foreach (CoinManager c in The_Helper.GetComponentsInScene<CoinManager>())
				c.OnCollided -= CM_OnCollided;
		}

		Lean.LeanTouch.OnFingerHeldDown -= LT_OnFingerHeldDown;

		// Analytics are sent only for levels 2 and above.
		if (levelId >= 2)
		{
			AnalyticsHelper.MatchEnded(levelId, Mathf.RoundToInt(timeTaken), CURRENT_ROUND, powerUpsUsed, winner == TeamManager.LOCAL_PLAYER);
		}
		
		// Always add time played
		SaveHelper.AddPlayTime(Mathf.RoundToInt(timeTaken));
		
		// Stops any coroutine started since SrvGameOver, then freezes scene animations in their
		// reset state.
		StopAllCoroutines();
		foreach(TransformAnimation tA in The_Helper.GetComponentsInScene<TransformAnimation>())
		{
			tA.Reset();
			tA.Pause();
		}

		PreGameInput.Toggle(false);
		InGameInput.Toggle(false);
		CameraManager.SetMode(CameraMode.ThirdPerson, 0.5f);

		TeamManager.PLAYER.ToggleEasySelection(false);

		// Set last; from here TM_TeamLost ignores further losses.
		gamePhase = Phase.PostGame;
	}

	/// <summary>
	/// Read by GameLoop's turn countdown, which ends the turn on the next frame.
	/// </summary>
	void TM_EndTurnEarly(TeamManager teamManager)
	{
		roundFinishEarly = true;
	}

	/// <summary>
	/// Applies a power-up to the team holding the turn only when it has enough energy and the team
	/// allows the toggle, then charges the cost.
	/// </summary>
	void TM_OnPowerUpRequested(PowerUp powerUp)
	{
		if (StaticValues.PowerUpCost(powerUp) > currentTeam.energy)
			return;

		if (currentTeam.CanTogglePowerUp(powerUp, true))
		{
            currentTeam.RqsTogglePoweUp(powerUp, true);
            currentTeam.energy = currentTeam.energy - StaticValues.PowerUpCost(powerUp);
			if (currentTeam.isPlayer && SaveHelper.UsedPowerUp())
			{
				string dialogue = TextManager.GetString("Dialogue.AchievementAwarded");
				dialogue = dialogue.Replace("_0_", "\n<b><i>\"" + Info.GetInfo(MenuElement.Achievements, (int)Achievements.ElementallyFavored).title + "\"</i></b>");
				DialogueManager.NewDialogue(DialogueManager.Personas.Trophy, dialogue, InfoStarManager.starUnlocked);
			}

			if (currentTeam.isPlayer && instance && instance.levelId == 7)
				LEVEL_ACHIEVEMENT = false;
		
			// Only the local player's usage is counted for analytics.
			if (currentTeam == TeamManager.LOCAL_PLAYER)
				powerUpsUsed[(int)powerUp] ++;

		} 
	}

	/// <summary>
	/// Replaced with a fresh array in Start for each match.
	/// </summary>
	int[] powerUpsUsed = new int[(int)PowerUp.NUM_POWERUPS];
	/// <summary>
	/// Credits a kill to the team holding the turn when the coin belonged to another team; the
	/// owner always records a death, so losing one's own coin counts only as a death.
	/// </summary>
	void TM_OnCoinDestroyed(TeamManager owner, CoinManager coin, CoinManager.DestroyedReason reason)
	{
		if (!owner || !coin || !currentTeam)
			return;
		
		if (owner != currentTeam)
		{
			currentTeam.AddKill(coin.VALUE);
		}
		owner.AddDeath(coin.VALUE);

		// A human destroying a computer coin may unlock achievements and counts as enemy contact
		// for level 3.
		if (!owner.isPlayer && currentTeam.isPlayer)
		{
			if (SaveHelper.PwnedEnemy())
			{
				string dialogue = TextManager.GetString("Dialogue.AchievementAwarded");
				dialogue = dialogue.Replace("_0_", "\n<b><i>\"" + Info.GetInfo(MenuElement.Achievements, (int)Achievements.ForJustice).title + "\"</i></b>");
				DialogueManager.NewDialogue(DialogueManager.Personas.Trophy, dialogue, InfoStarManager.starUnlocked);
			}
			if (currentTeam.chainRoundKills >= 2 && SaveHelper.ChainPwnedEnemies(1))
			{
				string dialogue = TextManager.GetString("Dialogue.AchievementAwarded");
				dialogue = dialogue.Replace("_0_", "\n<b><i>\"" + Info.GetInfo(MenuElement.Achievements, (int)Achievements.Relentless).title + "\"</i></b>");
				DialogueManager.NewDialogue(DialogueManager.Personas.Trophy, dialogue, InfoStarManager.starUnlocked);
			}
            contactWithEnemy = true;
		}
	}

	/// <summary>
	/// Runs the turn commentary locally in single player or on every client from the server.
	/// </summary>
	void RqsEvaluateTurn(TeamManager lastTeamToPlay)
	{
		if (IS_SINGLE_PLAYER)
			EvaluateTurn(lastTeamToPlay);
		else if (isServer && lastTeamToPlay) 
			RpcEvaluateTurn(lastTeamToPlay.netId);
	}
	[ClientRpc]
	void RpcEvaluateTurn(NetworkInstanceId lastTeamID)
	{
		TeamManager lastTeamToPlay = The_Helper.GetComponentByNetID<TeamManager>(lastTeamID);
		EvaluateTurn(lastTeamToPlay);
	}
	/// <summary>
	/// After level checks, picks a comment from the team's strength ratio and its kills versus
	/// deaths this round, spoken by the team's own reporter or sometimes by the opposing one.
	/// </summary>
	static void EvaluateTurn(TeamManager lastTeamToPlay)
	{
		if (!lastTeamToPlay)
			return;

		///// LEVEL SPECIFIC ///
		if (lastTeamToPlay.IS_LOCAL_PLAYER)
		{
			// Level 3 loses its achievement if a local turn ends without any contact with the
			// enemy.
			if (instance && instance.levelId == 3 && !instance.contactWithEnemy)
				LEVEL_ACHIEVEMENT = false;
		}

		// With fewer than two teams there is no opponent to compare against, so no commentary is
		// shown.
		if (teams.Count < 2)
			return;
		
		DialogueManager.Personas reporter = lastTeamToPlay.IS_LOCAL_PLAYER? DialogueManager.Personas.Inscribed : DialogueManager.Personas.UnInscribed;
		DialogueManager.Personas otherReporter = IS_SINGLE_PLAYER? DialogueManager.Personas.UnInscribed : DialogueManager.Personas.Inscribed;
		Color opposingHighlight = The_Helper.GetRandom(GetOpposingTeams(lastTeamToPlay)).teamColor;
		Color alliedHighlight = lastTeamToPlay.teamColor;

		// Level 7 swaps in the advisor colour and persona for whichever side is not the local
		// player.
		if (instance.levelId == 7)
		{
			if (lastTeamToPlay.IS_LOCAL_PLAYER)
			{
				otherReporter = DialogueManager.Personas.UnInscribed;
				opposingHighlight = StaticValues.advisorColor;
			}
			else
			{
				reporter = DialogueManager.Personas.UnInscribed;
				alliedHighlight = StaticValues.advisorColor;
			}
		}
		
		float teamRatio = GetTeamRatioToOpponents(lastTeamToPlay);
		// Modulo 1 keeps only the fractional part, giving a value in [0, 1); no dialogue is
		// started while another speaker is active.
		float randomNumber = UnityEngine.Random.Range(0f, 100f) % 1;
		if (randomNumber < 1f-POST_TURN_DIALOGUE_PROBABILITY || DialogueManager.ACTIVE_SPEAKER != DialogueManager.Personas.Empty)
			return;
		
		randomNumber = UnityEngine.Random.Range(0f, 100f) % 1;
		
		if (GetOpposingTeams(lastTeamToPlay).Count == 0)
			return;

		// Ratio above 1.5 means stomping. Kills beat deaths when kills exceed 1.5 times deaths,
		// for example 4 kills against 2 deaths; for a human in single player, a second random
		// value above 0.5 lets the opposing reporter speak instead.
		if (teamRatio > 1.5f) // Stomping
		{
			if (lastTeamToPlay.roundKills > lastTeamToPlay.roundDeaths * 1.5f) // We are shutting down many turtles
			{
				if (IS_SINGLE_PLAYER && lastTeamToPlay.isPlayer && randomNumber > 0.5f)
					DialogueManager.NewDialogue(otherReporter, DialogueManager.Feeling.Losing_Desperate, opposingHighlight);
				else
					DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Winning_Confident, alliedHighlight);
			}
			else if (lastTeamToPlay.roundDeaths > lastTeamToPlay.roundKills * 1.5f && lastTeamToPlay.IS_LOCAL_PLAYER) // They're shutting us down
			{ 
				DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Winning_Worried, alliedHighlight);
			}
		}
		else if (teamRatio < 1.0f/1.5f) // Overwhelmed
		{
			// Ratio below 1/1.5, about 0.67, means overwhelmed; the same kills and deaths rules
			// pick between hopeful, worried and desperate lines.
			if (lastTeamToPlay.roundKills > lastTeamToPlay.roundDeaths * 1.5f) // We are shutting down many turtles
			{
				if (IS_SINGLE_PLAYER && lastTeamToPlay.isPlayer && randomNumber > 0.5f)
					DialogueManager.NewDialogue(otherReporter, DialogueManager.Feeling.Winning_Worried, opposingHighlight);
				else
					DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Losing_Hopeful, alliedHighlight);
			}
			else if (lastTeamToPlay.roundDeaths > lastTeamToPlay.roundKills * 1.5f && lastTeamToPlay.IS_LOCAL_PLAYER) // They're shutting us down
			{ 
				DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Losing_Desperate, alliedHighlight);
			}
		}
		else // Derby
		{
			// Ratios from about 0.67 to 1.5 count as an even match; the same rules choose
			// optimistic or pessimistic lines.
			if (lastTeamToPlay.roundKills > lastTeamToPlay.roundDeaths * 1.5f) // We are shutting down many turtles
			{
				if (IS_SINGLE_PLAYER && lastTeamToPlay.isPlayer && randomNumber > 0.5f)
					DialogueManager.NewDialogue(otherReporter, DialogueManager.Feeling.Derby_Pesimistic, opposingHighlight);
				else
					DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Derby_Optimistic, alliedHighlight);
			}
			else if (lastTeamToPlay.roundDeaths > lastTeamToPlay.roundKills * 1.5f && lastTeamToPlay.IS_LOCAL_PLAYER) // They're shutting us down
			{ 
				DialogueManager.NewDialogue(reporter, DialogueManager.Feeling.Derby_Pesimistic, alliedHighlight);
			}
		}
	}
}
