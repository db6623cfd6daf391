/*
 * Runs one team of a coin game, offline or networked. It owns its coins as child objects and
 * spawns them. It tracks kills, points and energy, and handles selection and per-turn power-ups.
 * For a non-player team it plays whole turns from a coroutine. Almost every action goes through an
 * Rqs method: offline it calls the local implementation directly, while in multiplayer a Command
 * from the owner or a ClientRpc from the server makes each copy run that same implementation.
 * Initialize must run before anything reads multipliers or physicMaterial, because both are
 * created there, and Toggle opens and closes each turn.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;

[System.Serializable]
public class TeamManager : NetworkBehaviour
{
	public delegate void OnPowerUpRequestedHandler(PowerUp pU);

	public delegate void OnTurnEndedHandler(TeamManager teamManager);

	public delegate void OnTeamLostHandler(TeamManager teamManager);

	public delegate void OnChargeUpdatedHandler(InGameInput.FiringState state, float currentCharge);

	public delegate void OnCoinDestroyedHandler(TeamManager owner, CoinManager coinDown, CoinManager.DestroyedReason reason);

	public delegate void OnCoinSelectedHandler(CoinManager selectedCoin);

	/// <summary>
	/// Emission level of unselected coins; CrossFadeEmission dips the selected material down to
	/// this level and back up to DEFAULT_EMISSION_LEVEL_SELECTED after every selection.
	/// </summary>
	[HideInInspector]
	public const float DEFAULT_EMISSION_LEVEL_IDLE = 0.125f;

	[HideInInspector]
	public const float DEFAULT_EMISSION_LEVEL_SELECTED = 0.45f;

	/// <summary>
	/// Initialize sets PLAYER to the last initialized team with isPlayer and ENEMY to the last one
	/// without it; Initialize_LP sets LOCAL_PLAYER. If several teams share a role, only the most
	/// recent one is kept.
	/// </summary>
	public static TeamManager PLAYER;
	public static TeamManager LOCAL_PLAYER;
	public static TeamManager ENEMY;

	public static bool grabbedCamera;

	/// <summary>
	/// Chooses between the CoinInscribed and CoinSimple material resources when the team materials
	/// are built; multiplayer always forces it on.
	/// </summary>
	public bool useInscribed = false;
	[SyncVar]
	public float defaultFriction;

	[SyncVar]
	public Color teamColor;
	[SyncVar]
	private string teamName = string.Empty;
	[SerializeField]
	private Color _emissionColor = Color.white;

	#region UI Stuffs
	[SyncVar]
	public int totalKills = 0;
	[SyncVar]
	public int totalDeaths = 0;
	[SyncVar]
	public int roundKills = 0;
	[SyncVar]
	public int roundDeaths = 0;
	[SyncVar]
	public int chainRoundKills = 0;
	#endregion

	#region Currencies
	/// <summary>
	/// Placement budget computed in Initialize; currentPoints is the amount spent, and the pre-game
	/// UI shows the difference between them.
	/// </summary>
	[SyncVar]
	public int availablePoints;
	[SerializeField]
	private bool overrideEmissionColor = false;
	/// <summary>
	/// Clamped to 0..18 whenever it grows; while selected, the local team copies it into
	/// InGameInput.currentEnergy every frame.
	/// </summary>
	[SyncVar]
	public int energy = 0;
	/// <summary>
	/// Sum of VALUE over the live coins, kept by OnCoinInitialized and CM_OnCoinDestroyed on the
	/// server and written only through the currentPoints setter.
	/// </summary>
	[SyncVar]
	private int _currentPoints = 0;
	#endregion

	/// <summary>
	/// NUM_POWERUPS means none chosen: PlayTurnAI draws a random power-up while it holds this
	/// value, and on level 7 TogglePowerUp resets it once a power-up turns on.
	/// </summary>
	PowerUp nextPuToRequest = PowerUp.NUM_POWERUPS;

	public float degreesPerSecond = 0;
	[SyncVar]
	public bool isPlayer = false;

	/// <summary>
	/// XML of the team's TeamInfo, set by PreInitSetup and deserialized in Initialize to build
	/// multipliers.
	/// </summary>
	[SyncVar]
	private string serializedTeamInfo;
	[SyncVar]
	public int playerID;


	/// <summary>
	/// Passed with the chosen turn angle to The_Helper.RandomGaussianValue to add noise to the AI's
	/// aim.
	/// </summary>
	[SerializeField]
	private float aimStdDev = 0;
	/// <summary>
	/// Search depth and weights handed to MoveEvaluator.GetBestMove when the AI picks its move.
	/// </summary>
	[SerializeField]
	private int recursionLevels = 0;
	[SerializeField]
	private EvaluationParameters evalParams = null;

	private float currentCharge = 0;
	private int numFired = 0;
	/// <summary>
	/// Set by Select and cleared by CrossFadeEmission after one dim-and-restore cycle.
	/// </summary>
	private bool CROSS_FADE_EMISSION_TRIGGER = false;
	private Material _teamMaterialIdle = null;
	private Material _teamMaterialSelected = null;
	/// <summary>
	/// Indexed by the PowerUp value cast to int; NUM_POWERUPS gives the length and is never a valid
	/// index.
	/// </summary>
	private bool[] powerUpEnabled = new bool[(int)PowerUp.NUM_POWERUPS];
	/// <summary>
	/// Shots allowed before the turn ends by itself. Initialize raises it for the player (9000 on
	/// level 0) and for the level 7 opponent; every other team keeps one.
	/// </summary>
	private int MAX_FIRE_PER_TURN = 1;	public event OnTurnEndedHandler OnEndTurnEarly;
	public event OnTeamLostHandler OnTeamLost;
	public event OnChargeUpdatedHandler OnChargeUpdated;
	public event OnPowerUpRequestedHandler OnPowerUpRequested;
	public event OnCoinDestroyedHandler OnCoinDestroyed;
	public event OnCoinSelectedHandler OnCoinSelected;
	#region helpers
	private bool IS_SINGLE_PLAYER
	{
		get
		{
			return GameManager.IS_SINGLE_PLAYER;
		}
	}

	private bool IS_SERVER
	{
		get
		{
			return IS_SINGLE_PLAYER || isServer;
		}
	}

	/// <summary>
	/// True for the human-controlled team: offline, the team flagged isPlayer; in multiplayer, the
	/// team this client owns.
	/// </summary>
	public bool IS_LOCAL_PLAYER
	{
		get
		{
			return (IS_SINGLE_PLAYER && isPlayer) || (!IS_SINGLE_PLAYER && isLocalPlayer);
		}
	}
	#endregion helpers

	#region Stats Related
	/// <summary>
	/// The stats methods change SyncVars only on the server or offline, so the values replicate
	/// from there; calls made on a client are ignored.
	/// </summary>
	public void ResetTotal()
	{
		if (!IS_SERVER)
			return;
		totalKills = 0;
		totalDeaths = 0;
	}

	public void ResetRound()
	{
		if (!IS_SERVER)
			return;
		roundKills = 0;
		roundDeaths = 0;
		chainRoundKills = 0;
	}

	/// <summary>
	/// The kill counts grow by points, but chainRoundKills counts calls, so AddKill(3) adds three
	/// kills and one to the chain.
	/// </summary>
	public void AddKill(int points)
	{
		if (!IS_SERVER)
			return;
		totalKills += points;
		roundKills += points;
		chainRoundKills += 1;
	}

	public void AddDeath(int points)
	{
		if (!IS_SERVER)
			return;
		totalDeaths += points;
		roundDeaths += points;
	}
	#endregion

	public Color emissionColor
	{
		get
		{
			return overrideEmissionColor ? _emissionColor : teamColor;
		}
	}

	/// <summary>
	/// Writes go through RqsOnCurrentPointsUpdated, which stores the value only offline or on the
	/// server; a write on a multiplayer client changes nothing.
	/// </summary>
	public int currentPoints
	{
		get
		{
			return _currentPoints;
		}
		set
		{
			RqsOnCurrentPointsUpdated(value);
		}
	}


	public PhysicMaterial physicMaterial { get; private set; }

	[SerializeField]
	TeamInfo teamInfo
	{
		set // This getter is unused intentionally as we want the deserialized TeamInfo to be lost forever due to LAZINESS :D
		{
			multipliers = new Multipliers(value);
		}
	}

	/// <summary>
	/// Null until Initialize assigns teamInfo. Energy, friction, power and fire limits all read it,
	/// so those paths need Initialize to have run.
	/// </summary>
	public Multipliers multipliers { get; private set; }

	/// <summary>
	/// Fills the synced identity fields before the team starts; in multiplayer every team is
	/// treated as a player with inscribed coins.
	/// </summary>
	internal void PreInitSetup(int playerID, Color playerColor, string playerName, string serializedInfo)
	{
		teamColor = playerColor;
		teamName = playerName;
		this.playerID = playerID;
		serializedTeamInfo = serializedInfo;
		if (!IS_SINGLE_PLAYER)
		{
			isPlayer = true;
			useInscribed = true;
		}
	}

	#region turn stuffs
	/// <summary>
	/// isSelected is the turn flag that Toggle sets, and it gates Update and Select; isWithinTurn
	/// also drops as soon as the turn ends early, which stops clicks and charge commands.
	/// </summary>
	public bool isSelected { get; private set; }
	public bool isWithinTurn { get; private set; }
	#endregion

	/// <summary>
	/// Rebuilt from the child CoinManager components on every access, so it includes coins just
	/// added or destroyed; each loop step that reads it queries the hierarchy again.
	/// </summary>
	public List<CoinManager> coins
	{
		get
		{
			if (!transform)
				return new List<CoinManager>();
			return transform.GetComponentsInChildren<CoinManager>().ToList();
		}
	}

	public CoinManager lastSelectedCoin { get; private set; }

	#region handling coin materials
	/// <summary>
	/// Creates the material copy on first use. It re-tints the copy whenever its color differs from
	/// teamColor, which also covers a team color that arrives by sync after the first access.
	/// </summary>
	public Material teamMaterialIdle
	{
		get
		{
			if (!_teamMaterialIdle)
			{
				_teamMaterialIdle = Object.Instantiate(The_Helper.ResourceLoad<Material>("Coin" +
				(useInscribed ? "Inscribed" : "Simple")));
			}
			if (_teamMaterialIdle.color != teamColor)
			{
				_teamMaterialIdle.color = teamColor;
				The_Helper.SetEmissionColor(_teamMaterialIdle, emissionColor, DEFAULT_EMISSION_LEVEL_IDLE);
			}
			return _teamMaterialIdle;
		}
	}

	public Material teamMaterialSelected
	{
		get
		{
			if (!_teamMaterialSelected)
			{
				_teamMaterialSelected = Object.Instantiate(The_Helper.ResourceLoad<Material>("Coin" + (useInscribed ? "Inscribed" : "Simple")));
			}
			if (_teamMaterialSelected.color != teamColor)
			{
				_teamMaterialSelected.color = teamColor;
				The_Helper.SetEmissionColor(_teamMaterialSelected, emissionColor, DEFAULT_EMISSION_LEVEL_SELECTED);
			}
			return _teamMaterialSelected;
		}
	}
	#endregion

	/// <summary>
	/// Clearing the cache makes the next read of teamMaterialSelected load the inscribed material;
	/// only the selected coin switches, and idle coins keep theirs until
	/// Tutorial1_InscribeIdleCoins runs.
	/// </summary>
	public void Tutorial0_InscribeActiveCoin()
	{
		useInscribed = true;
		_teamMaterialSelected = null;
		lastSelectedCoin.GetComponent<Renderer>().sharedMaterial = teamMaterialSelected;
	}

	public void Tutorial1_InscribeIdleCoins()
	{
		useInscribed = true;
		_teamMaterialIdle = null;
		foreach (var coin in coins)
		{
			if (coin != lastSelectedCoin)
				coin.GetComponent<Renderer>().sharedMaterial = teamMaterialIdle;
		}
	}

	#region Unity methods	
	public override void OnStartClient()
	{
		base.OnStartClient();
		Initialize();
	}

	public override void OnStartLocalPlayer()
	{
		base.OnStartLocalPlayer();
		Initialize_LP();
	}
	#endregion

	#region Event Handlers
	void IGI_OnPowerUpRequested(PowerUp pU)
	{
		RqsPowerUpRequested(pU);
	}
	#endregion

	#region PowerUp Requests
	/// <summary>
	/// Offline the event is raised at once; in multiplayer it becomes a Command, so
	/// OnPowerUpRequested fires on the server's copy.
	/// </summary>
	void RqsPowerUpRequested(PowerUp pU)
	{
		if (IS_SINGLE_PLAYER)
		{
			PowerUpRequested(pU);
		}
		else
		{
			CmdPowerUpRequested(pU);
		}
	}

	[Command]
	void CmdPowerUpRequested(PowerUp pU)
	{
		PowerUpRequested(pU);
	}

	#endregion

	void PowerUpRequested(PowerUp pU)
	{
		if (OnPowerUpRequested != null)
			OnPowerUpRequested(pU);
	}

	/// <summary>
	/// Builds the team on each copy. It restores multipliers from XML, computes the budget, makes a
	/// per-team physic material, turns the CoinPlaceHolder children into coins, switches the turn
	/// off and reports to GameManager.
	/// </summary>
	void Initialize()
	{
		name = teamName;
		teamInfo = The_Helper.XmlDeserializeFromString<TeamInfo>(serializedTeamInfo);

		The_Helper.Genocide(transform);

		if (!IS_SINGLE_PLAYER)
		{ // behaviour in networked environment
			isPlayer = true;
			useInscribed = true;
		}

		energy = 0;
		// Example: a base of 20 with a commander multiplier of 0.25 gives ceil(20 × 1.25) = 25.
		availablePoints = Mathf.CeilToInt(StaticValues.BASE_STARTING_POINTS * (1 + multipliers.COMMANDER_POINTS_MULTIPLIER));


		if (isPlayer)
		{
			PLAYER = this;
		}
		else
		{
			ENEMY = this;
		}

		#region physic materials handling
		// A per-team copy, so the friction changes made in Toggle and PostTurnHandling stay on
		// this team's material.
		physicMaterial = Object.Instantiate(The_Helper.ResourceLoad<PhysicMaterial>("Coin"));
		physicMaterial.dynamicFriction = defaultFriction;
		physicMaterial.staticFriction = defaultFriction;
		#endregion

		#region Teammaterials
		_teamMaterialIdle = teamMaterialIdle;
		_teamMaterialSelected = teamMaterialSelected;
		#endregion
		// assign coins to player locations
		for (int i = 0; i < transform.childCount; i++)
		{
			var spot = transform.GetChild(i).GetComponent<CoinPlaceHolder>();
			if (!spot)
				continue;

			// Commander placeholders depend on the budget. At 28 or less, neither gets a coin.
			// From 29 to 32, only Commander2 does; for example, 30 skips Commander1 through the
			// third test. Above 32, both do. Every other placeholder gets a coin.
			if (availablePoints <= 24 && (spot.name.CompareTo("Commander1") == 0 || spot.name.CompareTo("Commander2") == 0))
			{
				// don't add commander coins if the availablePoints don't match
			}
			else if (availablePoints <= 28 && spot.name.CompareTo("Commander2") == 0)
			{


			}
			else if (availablePoints <= 32 && spot.name.CompareTo("Commander1") == 0)
			{
				// don't add commander coins if the availablePoints don't match
			}
			else
			{
				// SrvAddCoin returns null off the server, so clients only remove the placeholders
				// and get their coins through network spawning.
				var newCoin = SrvAddCoin(spot.size, spot.transform.position);
				if (newCoin)
					newCoin.GetComponent<Rigidbody>().MoveRotation(spot.transform.rotation);
			}
			// The placeholder is destroyed on every copy, whether or not it was filled.
			Destroy(spot.gameObject); // destroy the placeholders
		}
		if (isPlayer)
		{
			// Outside level 0 the limit is one shot plus the aggressive bonus; for example, a
			// bonus of 1 allows two shots per turn.
			MAX_FIRE_PER_TURN = GameManager.instance.levelId == 0 ? 9000 : 1 + multipliers.AGGRESSIVE_TURNS_BONUS;
		}
		else if (GameManager.instance.levelId == 7)
		{
			MAX_FIRE_PER_TURN = 1 + multipliers.AGGRESSIVE_TURNS_BONUS;
		}
		Toggle(false);
		GameManager.OnTeamInitialized(this);
	}

	/// <summary>
	/// Prepares the owning client for placement: pre-game input on, in-game input off, overview
	/// camera, easy selection, and subscriptions to the in-game input's charge and power-up events.
	/// </summary>
	public void Initialize_LP()
	{
		PreGameInput.instance.enabled = true;
		PreGameInput.Toggle(true);
		PreGameInput.Initialize(this);
		InGameInput.Toggle(false);
		InGameInput.instance.enabled = false;

		CameraManager.SetMode(CameraMode.Overview, 1); // Overview will never change anyways.
		ToggleEasySelection(true);
		CameraManager.instance.scaleOverview = 0.3f;

		PreGameInput.UpdateRemainingPoints(availablePoints, 0);


		InGameInput.instance.OnChargeUpdated += IGI_OnChargeUpdated;
		InGameInput.instance.OnPowerUpRequested += IGI_OnPowerUpRequested;
		if (!grabbedCamera)
		{
			CameraManager.instance.transform.position = transform.position - transform.forward - transform.right;
			CameraManager.instance.transform.rotation = transform.rotation;
			grabbedCamera = true;
		}

		CameraManager.SetTarget(transform);
		CameraManager.isLocked = true; // It's locked on at start therefore the camera follows its target rotationwise

		LOCAL_PLAYER = this;

		// This will Auto correct Loss of sync between players every 5 seconds - probably best not to go any MORE than this
		StartCoroutine(AutoDirtyBits());
	}

	/// <summary>
	/// Every five seconds of frame time, marks every SyncVar dirty so the whole state is sent again
	/// even if nothing changed.
	/// </summary>
	IEnumerator AutoDirtyBits()
	{
		while (true)
		{
			float t = 0;
			while (t < 5)
			{
				yield return new WaitForEndOfFrame();
				t += Time.deltaTime;
			}
			SetDirtyBit(uint.MaxValue);
		}
	}

	/// <summary>
	/// Used during placement. On the server, CmdAddCoin rejects the request outside the pre-game
	/// phase; offline, this path does no phase check.
	/// </summary>
	public void RqsAddCoin(Coin.Size size, Vector3 spawnPos)
	{
		if (IS_SINGLE_PLAYER)
			SrvAddCoin(size, spawnPos);
		else if (IS_LOCAL_PLAYER)
			CmdAddCoin(size, spawnPos);
	}

	[Command]
	void CmdAddCoin(Coin.Size size, Vector3 spawnPos)
	{
		if (GameManager.gamePhase != GameManager.Phase.PreGame)
			return;
		SrvAddCoin(size, spawnPos);
	}

	/// <summary>
	/// Every copy runs the emission cross-fade; non-player teams also start the AI loop, which
	/// idles until isWithinTurn is set.
	/// </summary>
	void Start()
	{
		StartCoroutine(CrossFadeEmission());
		if (!isPlayer)
		{
			StartCoroutine(PlayTurnAI());
		}
	}

	#region CurrentPoints Updates
	/// <summary>
	/// Multiplayer clients do nothing here; the server stores the value and tells the clients, so
	/// the owner's placement UI refreshes.
	/// </summary>
	void RqsOnCurrentPointsUpdated(int newCurrentPoints)
	{
		if (IS_SINGLE_PLAYER)
		{
			_currentPoints = newCurrentPoints;
			OnCurrentPointsUpdated(newCurrentPoints);
		}
		else if (isServer)
		{
			_currentPoints = newCurrentPoints;
			RpcOnCurrentPointsUpdated(newCurrentPoints);
		}
	}

	[ClientRpc]
	void RpcOnCurrentPointsUpdated(int newCurrentPoints)
	{
		OnCurrentPointsUpdated(newCurrentPoints);
	}

	/// <summary>
	/// Example: 30 available and 12 spent shows 18 remaining and 12 spent.
	/// </summary>
	void OnCurrentPointsUpdated(int newCurrentPoints)
	{
		if (IS_LOCAL_PLAYER && GameManager.gamePhase == GameManager.Phase.PreGame)
			PreGameInput.UpdateRemainingPoints(availablePoints - newCurrentPoints, newCurrentPoints);
	}
	#endregion

	#region Toggling
	public void RqsToggle(bool on)
	{
		if (IS_SINGLE_PLAYER)
			Toggle(on);
		else if (isServer)		// This will never be called by Clients... hopefully
			RpcToggle(on);
	}

	[ClientRpc]
	void RpcToggle(bool on)
	{
		Toggle(on);
	}

	/// <summary>
	/// Opening a turn selects a coin and clears power-ups and the shot count. It also adds energy
	/// (through the owner, or directly for the level 7 AI), restores default friction and, on level
	/// 3 after the first round, removes the opponent's mirage. Closing a turn only disables player
	/// input and isWithinTurn.
	/// </summary>
	void Toggle(bool on)
	{
		// Name the coins coud differently
		for (int i = 0; i < coins.Count; i++)
			coins[i].name = name + i;

		grabbedCamera = false;
		InGameInput.PowerUpButtonsHide();
		isSelected = on;
		degreesPerSecond = 0;
		if (on)
		{
			if (IS_SINGLE_PLAYER || isLocalPlayer)
			{
				#region Selection
				// With a camera target, the nearest coin replaces the previous selection; without
				// one, the previous selection stays, and a random coin is used only if there is
				// none.
				float closestDis = float.PositiveInfinity;
				if (CameraManager.instance.target)
				{
					foreach (var c in coins)
					{
						float dis = Vector3.Distance(c.transform.position, CameraManager.instance.target.position);
						if (dis < closestDis)
						{
							lastSelectedCoin = c;
							closestDis = dis;
						}
					}
				}
				if (!lastSelectedCoin)
					lastSelectedCoin = coins.GetRandom();
				RqsSelect(lastSelectedCoin, false);
				#endregion
			}

			TurnOffAllPowerUps();

			numFired = 0;
			CameraManager.isLocked = false;

			if (IS_LOCAL_PLAYER)
			{
				#region energy calcualtion
				// The gain is requested rather than applied, so in multiplayer the server can
				// clamp it in CmdEnergyGain.
				int energyToGain = StaticValues.BASE_ENERGY_PER_TURN + multipliers.ZEN_MASTER_ENERGY_BONUS; // Gain energy 
				RqsEnergyGain(energyToGain);

				if (TutorialManager.CURRENT_TUTORIAL == TutorialManager.Tutorial.None)
				{
					InGameInput.ClearRestrictions();
				}
				#endregion

				InGameInput.TogglePlayerTurn(true);

				InGameInput.ToggleCycleArrowsLock(coins.Count < 2);
			}
			else if (GameManager.instance.levelId == 7)
			{
				int energyToGain = StaticValues.BASE_ENERGY_PER_TURN + multipliers.ZEN_MASTER_ENERGY_BONUS;
				// The level 7 opponent gains energy directly, with the same 0..18 clamp as
				// EnergyGain.
				energy = Mathf.Clamp(energy + energyToGain, 0, 18);
			}

			isWithinTurn = true;

			// Friction returns to default for the team's own turn; PostTurnHandling raises it
			// again afterwards.
			physicMaterial.dynamicFriction = defaultFriction;
			physicMaterial.staticFriction = defaultFriction;

			if (GameManager.instance.levelId == 3 && !IS_LOCAL_PLAYER && GameManager.instance.CURRENT_ROUND > 0)
			{
				Mirage(false);
			}
		}
		else
		{
			if (IS_LOCAL_PLAYER)
			{
				InGameInput.TogglePlayerTurn(false);
			}
			isWithinTurn = false;
		}
	}

	#region Energy Gain
	void RqsEnergyGain(int energyToGain)
	{
		if (IS_SINGLE_PLAYER)
			EnergyGain(energyToGain);
		else if (IS_LOCAL_PLAYER)
			CmdEnergyGain(energyToGain);
	}

	[Command]
	void CmdEnergyGain(int energyToGain)
	{
		// Caps a client's request at one turn's allowance; for example, a request of 50 with base
		// 3 and bonus 1 adds only 4.
		EnergyGain(Mathf.Clamp(energyToGain, 0, StaticValues.BASE_ENERGY_PER_TURN + multipliers.ZEN_MASTER_ENERGY_BONUS));
	}

	void EnergyGain(int energyToGain)
	{
		// Example: energy 16 plus a gain of 4 clamps to 18.
		energy = Mathf.Clamp(energy + energyToGain, 0, 18);
	}
	#endregion

	#endregion

	/// <summary>
	/// Only the selected local team copies live input into degreesPerSecond and currentCharge; AI
	/// teams set these from PlayTurnAI.
	/// </summary>
	void Update()
	{
		if (!isSelected)
			return;

		#region AI
		if (IS_LOCAL_PLAYER)
		{
			InGameInput.currentEnergy = energy;
			InputUpdate(InGameInput.strafeLeftRight * SaveHelper.SENSITIVITY, InGameInput.currentCharge);
		}
		#endregion
	}

	void InputUpdate(float degreesPerSecond, float currentCharge)
	{
		this.degreesPerSecond = degreesPerSecond;
		this.currentCharge = currentCharge;
	}

	#region Teams are ready - start the show
	public void SrvOnTeamsReady()
	{
		if (IS_SINGLE_PLAYER)
			GamePhase();
		else if (isServer)
			RpcGamePhase();
	}

	[ClientRpc]
	void RpcGamePhase()
	{
		GamePhase();
	}

	/// <summary>
	/// Makes every coin physical. It shows each coin, except offline on level 7, where visibility
	/// is left alone. It enables the collider, and makes the coin non-kinematic only if the
	/// collider is convex. It then switches the owner's input and camera to play mode.
	/// </summary>
	void GamePhase()
	{
		foreach (var coin in coins)
		{
			if (GameManager.instance.levelId != 7 || !IS_SINGLE_PLAYER)
				coin.ToggleVisibility(true);
			if (!IS_SINGLE_PLAYER)
				coin.GetComponent<NetworkTransform>().sendInterval = 6f / 174;
			coin.GetComponent<Collider>().enabled = true;
			if (The_Helper.IsConvex(coin.GetComponent<Collider>()))
			{
				coin.GetComponent<Rigidbody>().isKinematic = false;
			}
			else
			{
				The_Helper.Log(coin, "Non Convex & Non Kinematic");
			}
		}

		if (IS_LOCAL_PLAYER)
		{
			InGameInput.instance.enabled = true;
			InGameInput.Toggle(true);
			PreGameInput.Toggle(false);
			PreGameInput.instance.enabled = false;

			CameraManager.SetMode(CameraMode.ThirdPerson, 0.5f);

			CameraManager.instance.scaleOverview = 1f;
		}
	}
	#endregion

	#region Player Reasy Events
	public void RqsOnPlayerReady()
	{
		if (IS_SINGLE_PLAYER)
		{
			GameManager.instance.SrvOnPlayerReady();
		}
		else if (IS_LOCAL_PLAYER)
		{
			CmdOnPlayerReady();
		}
	}

	[Command]
	void CmdOnPlayerReady()
	{
		GameManager.instance.SrvOnPlayerReady();
	}
	#endregion

	#region Move Coin
	/// <summary>
	/// The owner applies the move at once and sends it; the server relays it to all clients, and
	/// RpcMoveCoin skips the owner so the move is not applied twice.
	/// </summary>
	public void RqsMoveCoin(CoinManager cM, Vector3 pos, bool visibilityOn, bool colliderOn)
	{
		if (!cM)
			return;
		if (IS_SINGLE_PLAYER)
		{

			MoveCoin(cM, pos, visibilityOn, colliderOn);
		}
		else if (isLocalPlayer)
		{
			MoveCoin(cM, pos, visibilityOn, colliderOn);
			CmdMoveCoin(cM.netId, pos, visibilityOn, colliderOn);
		}
	}

	[Command]
	void CmdMoveCoin(NetworkInstanceId cM_ID, Vector3 pos, bool visibilityOn, bool colliderOn)
	{

		if (cM_ID == NetworkInstanceId.Invalid)
			return;

		RpcMoveCoin(cM_ID, pos, visibilityOn, colliderOn);
	}

	[ClientRpc]
	void RpcMoveCoin(NetworkInstanceId cM_ID, Vector3 pos, bool visibilityOn, bool colliderOn)
	{
		if (cM_ID == NetworkInstanceId.Invalid)
			return;
		var cM = The_Helper.GetComponentByNetID<CoinManager>(cM_ID);
		if (!cM)
			return;
		if (isLocalPlayer)
			return;

		MoveCoin(cM, pos, visibilityOn, colliderOn);
	}
	[Command]	// we want sClient to send this to the server, since noone else is authorized to do so
	public void CmdSyncRot(NetworkInstanceId cM_ID, float rotY)
	{
		if (cM_ID == NetworkInstanceId.Invalid)
			return;

		var cM = The_Helper.GetComponentByNetID<CoinManager>(cM_ID);
		if (!cM)
			return;

		cM.RpcSyncRot(rotY);
	}

	/// <summary>
	/// Moves count only during placement; the collider flag also sets isKinematic to its opposite,
	/// so a coin without collision is never simulated.
	/// </summary>
	void MoveCoin(CoinManager cM, Vector3 pos, bool visibilityOn, bool colliderOn)
	{
		if (GameManager.gamePhase != GameManager.Phase.PreGame)
			return;

		if (!cM)
			return;

		cM.MoveTo(pos);
		cM.ToggleVisibility(visibilityOn);

		cM.GetComponent<Collider>().enabled = colliderOn;
		cM.GetComponent<Rigidbody>().isKinematic = !colliderOn;
	}
	#endregion

	#region Destruction
	public void RqsDestroyCoin(CoinManager cM)
	{
		if (!cM)
			return;
		if (IS_SINGLE_PLAYER)
		{
			cM.RqsDestroy(CoinManager.DestroyedReason.Unkown);
		}
		else if (IS_LOCAL_PLAYER)
			CmdDestroyCoin(cM.netId);
	}

	/// <summary>
	/// The server accepts only coins that belong to this team.
	/// </summary>
	[Command]
	void CmdDestroyCoin(NetworkInstanceId cM_NetID)
	{
		var cM = The_Helper.GetComponentByNetID<CoinManager>(cM_NetID);
		if (!cM || !coins.Contains(cM))
			return;
		cM.RqsDestroy(CoinManager.DestroyedReason.Unkown);
	}
	#endregion

	#region Cross Fade Emission
	/// <summary>
	/// Waits for a selection, fades the selected material's emission from the selected level to
	/// idle over 0.175 seconds, fades it back up, then clears the trigger. A selection made during
	/// a cycle does not restart it; it is absorbed when the trigger is cleared.
	/// </summary>
	IEnumerator CrossFadeEmission()
	{
		while (true)
		{
			while (!CROSS_FADE_EMISSION_TRIGGER)
				yield return new WaitForEndOfFrame();
			float dt = 0.175f;
			{
				float t = 0;
				while (t < dt)
				{
					// t / dt runs from 0 to just under 1; at t = 0.0875 the level is halfway
					// between 0.45 and 0.125, about 0.29.
					The_Helper.SetEmissionColor(teamMaterialSelected, emissionColor, Mathf.Lerp(DEFAULT_EMISSION_LEVEL_SELECTED,
					DEFAULT_EMISSION_LEVEL_IDLE, t / dt));
					yield return new WaitForEndOfFrame();
					t += Time.deltaTime;
				}
			}
			The_Helper.SetEmissionColor(teamMaterialSelected, emissionColor, DEFAULT_EMISSION_LEVEL_IDLE);
			{
				float t = 0;
				while (t < dt)
				{
					The_Helper.SetEmissionColor(teamMaterialSelected, emissionColor, Mathf.Lerp(DEFAULT_EMISSION_LEVEL_IDLE,
					DEFAULT_EMISSION_LEVEL_SELECTED, t / dt));
					yield return new WaitForEndOfFrame();
					t += Time.deltaTime;
				}
			}
			The_Helper.SetEmissionColor(teamMaterialSelected, emissionColor, DEFAULT_EMISSION_LEVEL_SELECTED);

			CROSS_FADE_EMISSION_TRIGGER = false;
			yield return new WaitForEndOfFrame();
		}
	}
	#endregion

	#region AI
	/// <summary>
	/// Waits for isWithinTurn, applies the level effects and asks MoveEvaluator for the best move.
	/// It idles through random selections, then turns, charges and fires through the same
	/// RqsUpdateCharge path the human uses. With no usable move it ends the turn early.
	/// </summary>
	IEnumerator PlayTurnAI()
	{
		while (true)
		{
			while (!isWithinTurn)
				yield return new WaitForEndOfFrame();

			// An empty team loops one frame at a time while still within its turn, until the loss
			// path ends it.
			if (coins.Count == 0)
			{
				yield return new WaitForEndOfFrame();
				continue; // wait for all the coins to be Destroyed
			}
			// randomize time to bonus
			float allocatedTime = Random.Range(1f, 2f);
			// The loop ensures a real power-up even if the sentinel is drawn.
			while (nextPuToRequest == PowerUp.NUM_POWERUPS)
				nextPuToRequest = The_Helper.EnumGetRandom<PowerUp>();
			if (GameManager.instance.levelId == 7)
				RqsPowerUpRequested(nextPuToRequest);

			switch (GameManager.instance.levelId)
			{
				case 3:
					{
						foreach (var cM in coins)
							cM.ToggleVisibility(true);
					}
					break;
				// On level 8, unless this is GameManager's source team, the AI waits 2 to 2.5
				// seconds and spawns an extra coin. The wait comes out of allocatedTime, which can
				// go negative and then skips the idle selections below.
				case 8:
					{
						if (GameManager.instance && this == GameManager.instance.source_TM)
							break;
						float hydraTime = Random.Range(2f, 2.5f);
						allocatedTime -= hydraTime;
						yield return new WaitForSeconds(hydraTime);
						{
							// Reducing modulo NUM_SIZES gives a size index from 0 to NUM_SIZES −
							// 1; for example, 7 % 3 = 1.
							int newCoinSize = Random.Range(0, 10000) % (int)Coin.Size.NUM_SIZES;
							SrvHydra((Coin.Size)newCoinSize);
							yield return new WaitForEndOfFrame();
						}
					}
					break;
				default:
					break;
			}


			// The move is computed before the pauses that follow, so coins that move during them
			// are not reconsidered.
			Move toExecute = MoveEvaluator.GetBestMove(this, GameManager.GetOpposingTeams(this), evalParams, recursionLevels);

			if (!lastSelectedCoin)
				RqsSelect(coins.GetRandom(), true);

			yield return new WaitForSeconds(1.5f);

			// A move runs only with positive power, a shooter and a target; otherwise the charge
			// is reset to idle and the turn is handed back.
			if (!(toExecute != null && toExecute.powerToUse > 0 && toExecute.coinToUse && toExecute.coinToTarget))
			{
				RqsUpdateCharge(InGameInput.FiringState.Idle, 0);
				RqsEndTurnEarly();
			}
			else
			{
				if (coins.Count > 1)
				{
					// Uses up the allotted time with random reselections, each followed by a wait
					// between 2 seconds and the time left, and stops once less than 1.5 seconds
					// remain.
					while (allocatedTime >= 1.5f)
					{
						// While we still have time - Keep selecting a random coin
						RqsSelect(coins.GetRandom(), true);
						float t = Random.Range(2f, allocatedTime);
						yield return new WaitForSeconds(t);
						allocatedTime -= t;
					}
				}

				CoinManager cM = toExecute.coinToUse;
				float power = toExecute.powerToUse;
				float degreesToTurn = The_Helper.RandomGaussianValue(toExecute.degreesToTurn, aimStdDev);

				// Brings the noisy angle into −180..180 so the coin turns the short way; 370
				// becomes 10 and −200 becomes 160.
				while (degreesToTurn > 180)
					degreesToTurn -= 360;

				while (degreesToTurn < -180)
					degreesToTurn += 360;


				RqsSelect(cM, true);
				yield return new WaitForSeconds(1.5f);

				#region Aiming
				// The integer Random.Range gives 55 to 74 degrees per second in the angle's
				// direction. The wait is angle over speed: 90 degrees at 60 takes 1.5 seconds,
				// then LookAt snaps to the exact direction.
				degreesPerSecond = Mathf.Sign(degreesToTurn) * Random.Range(55, 75);

				Vector3 directionToFire = cM.transform.rotation * Quaternion.Euler(Vector3.up * degreesToTurn) * Vector3.forward;
				// start turning - in movint the coin, we will see the lean - it's fine as is

				yield return new WaitForSeconds(Mathf.Abs(degreesToTurn / degreesPerSecond));
				degreesPerSecond = 0;

				cM.transform.LookAt(cM.transform.position + directionToFire, cM.transform.up);
				#endregion

				currentCharge = 0;
				// Charges at the player's rate, one full charge per MAX_CHARGE_TIME seconds. It
				// stops before a step would pass power, then sets power exactly; power 0.5 with
				// MAX_CHARGE_TIME 2 at 60 fps takes about 60 frames.
				float deltaCharge = Time.deltaTime / GameManager.MAX_CHARGE_TIME; // Inverse of MAX_CHARGE_TIME
				while (currentCharge + deltaCharge < power)
				{ // This will charge at a rate of a charge of 1 (one) - 100% - in GameManager.MAX_CHARGE_TIME Duration
					currentCharge += deltaCharge;
					RqsUpdateCharge(InGameInput.FiringState.Charging, currentCharge);

					yield return new WaitForEndOfFrame();
					deltaCharge = Time.deltaTime / GameManager.MAX_CHARGE_TIME;
				}

				currentCharge = power;
				// Reporting Fired makes UpdateCharge call RqsFire on the selected coin with this
				// charge.
				RqsUpdateCharge(InGameInput.FiringState.Fired, currentCharge);

				// Execute chargin of the coin to the currentCharge
				yield return new WaitForSeconds(2);

				// Then power Down at a reasoable rate, you know until the commander gets there lol
				deltaCharge = Time.deltaTime * InGameInput.POWERING_DOWN_SPEED; // Rate at which we ignore strafe input
				// Winds the charge down at POWERING_DOWN_SPEED per second, reporting PoweringDown
				// every frame, before the loop goes back to waiting for a turn.
				while (currentCharge - deltaCharge > 0)
				{
					currentCharge -= deltaCharge;
					RqsUpdateCharge(InGameInput.FiringState.PoweringDown, currentCharge);

					yield return new WaitForEndOfFrame();
					deltaCharge = Time.deltaTime * InGameInput.POWERING_DOWN_SPEED;
				}

			}
		}
	}
	#endregion

	#region Cursor
	#region Easy Eelection
	public void ToggleEasySelection(bool on)
	{
		foreach (var cM in coins)
			cM.ToggleEasySelection(on);
	}

	/// <summary>
	/// Offline, easy selection turns off at once; in multiplayer the server tells the clients, and
	/// only the owner turns it off.
	/// </summary>
	public void RqsPreGameHandling()
	{
		if (IS_SINGLE_PLAYER)
		{
			ToggleEasySelection(false);
		}
		else if (isServer)
		{
			RpcPreGameHandling();
		}
	}

	[ClientRpc]
	void RpcPreGameHandling()
	{
		if (IS_LOCAL_PLAYER)
		{
			ToggleEasySelection(false);
		}
	}
	#endregion
	#endregion

	#region PowerUps
	/// <summary>
	/// False for the sentinel, or when the power-up is already in the requested state, so a
	/// repeated on or off is refused.
	/// </summary>
	public bool CanTogglePowerUp(PowerUp pU, bool on)
	{
		if (pU == PowerUp.NUM_POWERUPS)
			return false;
		if (powerUpEnabled[(int)pU] == on)
			return false;

		return true;
	}

	#region Circular Request
	/// <summary>
	/// Power-up toggles are broadcast by the server, so multiplayer clients cannot start one from
	/// here.
	/// </summary>
	public void RqsTogglePoweUp(PowerUp pU, bool on)
	{
		if (IS_SINGLE_PLAYER)
		{
			TogglePowerUp(pU, on);
		}
		else if (isServer)
		{
			RpcTogglePowerUp(pU, on);
		}
	}

	[ClientRpc]
	void RpcTogglePowerUp(PowerUp pU, bool on)
	{
		TogglePowerUp(pU, on);
	}
	#endregion

	/// This method needs to be called from both User Input and AI
	void TogglePowerUp(PowerUp pU, bool on)
	{
		// Each guard returns before the flag changes, so outside play or with no selected coin the
		// stored state stays as it was; TurnOffAllPowerUps and PostTurnHandling pass through the
		// same checks.
		if (pU == PowerUp.NUM_POWERUPS)
			return;

		if (GameManager.gamePhase != GameManager.Phase.InGame)
			return;

		if (!lastSelectedCoin)
			return;

		if (on && GameManager.instance.levelId == 7)
			nextPuToRequest = PowerUp.NUM_POWERUPS;

		// Set before the switch, because the Fellowship branch's CmdCoinBirth refuses to spawn
		// unless this flag already reads on.
		powerUpEnabled[(int)pU] = on; // Update event
		switch (pU)
		{
			case PowerUp.Strength:
				lastSelectedCoin.TogglePowerUp(PowerUp.Strength, on);
				if (on)
					AudioManager.PlayClipAtPoint(AudioManager.AudioClips.LightningOn, lastSelectedCoin.transform.position,
					multipliers.LIGHTNING_POWER_MULTIPLIER);
				if (isPlayer)
					InGameInput.PowerUpFireButton(on);
				break;
			// Return records every coin's position and rotation when it turns on; PostTurnHandling
			// later applies Return to all coins.
			case PowerUp.Return:
				if (on)
				{
					AudioManager.PlayClipAtPoint(AudioManager.AudioClips.EarthOn, lastSelectedCoin.transform.position,
					multipliers.LIGHTNING_POWER_MULTIPLIER);
					LogCoinPositionsAndRotations();
				}
				break;
			// Fellowship spawns one coin of NATURE_COIN_SIZE at a random Birth object;
			// OnCoinInitialized then runs the birth sequence and turns Fellowship off after 4.5
			// seconds.
			case PowerUp.Fellowship:
				foreach (CoinManager cM in coins)
				{
					cM.TogglePowerUp(PowerUp.Fellowship, on); // Execute power effect
				}
				if (on)
				{
					#region Coin Scale Matters
					if (IS_SINGLE_PLAYER)
					{
						SrvCoinBirth(multipliers.NATURE_COIN_SIZE, "Birth");
					}
					else if (IS_LOCAL_PLAYER)
					{
						CmdCoinBirth(multipliers.NATURE_COIN_SIZE, "Birth");
					}
					#endregion
				}
				break;
			case PowerUp.Darkening:
				lastSelectedCoin.TogglePowerUp(PowerUp.Darkening, on);
				break;
		}
	}

	public void TurnOffAllPowerUps()
	{
		for (int i = 0; i < (int)PowerUp.NUM_POWERUPS; i++)
		{
			TogglePowerUp((PowerUp)i, false);
		}
	}

	public bool IsPowerUpActive(PowerUp pU)
	{
		return powerUpEnabled[(int)pU];
	}
	#endregion

	#region Post Turn Handling
	public void RqsPostTurnHandling()
	{
		if (IS_SINGLE_PLAYER)
		{
			PostTurnHandling();
		}
		else if (isServer)
		{
			RpcPostTurnHandling();
		}
	}

	[ClientRpc]
	void RpcPostTurnHandling()
	{
		PostTurnHandling();
	}

	/// <summary>
	/// Runs on every copy after a turn. It raises friction for the player or the level 7 opponent,
	/// applies Return if active and turns all power-ups off. It then schedules each coin's Return,
	/// restores the idle glow and, on level 3, hides the AI team behind its mirage.
	/// </summary>
	void PostTurnHandling()
	{
		if (isPlayer || GameManager.instance.levelId == 7)
		{
			// Example: default friction 0.4 with a multiplier of 0.5 gives 0.6, until the next
			// Toggle(true) restores 0.4.
			physicMaterial.dynamicFriction = defaultFriction * (1 + multipliers.IMMOVABLE_FRICTION_MULTIPLIER);
			physicMaterial.staticFriction = defaultFriction * (1 + multipliers.IMMOVABLE_FRICTION_MULTIPLIER);
		}

		#region Return
		if (IsPowerUpActive(PowerUp.Return))
		{
			foreach (CoinManager cM in coins)
				cM.TogglePowerUp(PowerUp.Return, true);
		}
		#endregion

		// Includes NUM_POWERUPS if EnumGetValues returns it, which TogglePowerUp ignores.
		foreach (PowerUp pU in The_Helper.EnumGetValues<PowerUp>())
			TogglePowerUp(pU, false);

		foreach (var cM in coins)
		{
			// Cancelling first keeps a single pending Return per coin if this runs twice within
			// 1.5 seconds.
			cM.CancelInvoke("Return");
			cM.Invoke("Return", 1.5f);
		}
		The_Helper.SetEmissionColor(teamMaterialSelected, emissionColor, DEFAULT_EMISSION_LEVEL_IDLE);
		if (GameManager.instance.levelId == 3 && !isPlayer)
		{
			Mirage(true);
		}
	}
	#endregion

	#region Level functionality
	#region Level 3 {Mirage}
	void Mirage(bool on)
	{
		AudioManager.PlayClip(AudioManager.AudioClips.Poof, 1);
		foreach (var cM in coins)
		{
			cM.Mirage(on, false);
		}
		LogCoinPositionsAndRotations();
	}
	#endregion

	#region Level 7 {The Witness}
	/// <summary>
	/// The server allows a client's birth request only during play, within this team's turn, and
	/// with Fellowship already on.
	/// </summary>
	[Command]
	void CmdCoinBirth(Coin.Size size, string validAreaTag)
	{
		if (GameManager.gamePhase != GameManager.Phase.InGame || !isWithinTurn || !IsPowerUpActive(PowerUp.Fellowship))
			return;
		SrvCoinBirth(size, validAreaTag);
	}

	/// <summary>
	/// Creates a throwaway coin of the given size to measure its collider. It asks a random object
	/// tagged validAreaTag for a free spot inside its mesh. It then destroys the throwaway and
	/// spawns the real coin there through SrvAddCoin.
	/// </summary>
	public CoinManager SrvCoinBirth(Coin.Size size, string validAreaTag)
	{
		if (!IS_SINGLE_PLAYER && !isServer)
			return null;

		var hydraCoin = ResourceManager.InstantiatePrefabAsChild(gameObject, ResourceManager.Prefabs.CoinModel, size);
		The_Helper.AddComponentIfNotExists<MeshCollider>(hydraCoin);
		MeshFilter validArea = The_Helper.TryGetComponent<MeshFilter>(GameObject.FindGameObjectsWithTag(validAreaTag).GetRandom());
		if (!validArea)
			return null;

		// Valid Area for Obstacles
		Vector3 newCoinPos = validArea.GetValidPositionInsideConvex(hydraCoin.GetComponent<Collider>(), (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("Coin")), "Floor");

		// the y is gone, number on class is tweaked to make this look right - we pass the real thing with the Y
		newCoinPos = newCoinPos.XZ() + Vector3.up * (hydraCoin.transform.lossyScale.y / 10f + validArea.transform.position.y);

		// The CoinManager is removed immediately because Destroy takes effect only at frame end;
		// until then the throwaway would still appear in coins.
		Object.DestroyImmediate(hydraCoin.GetComponent<CoinManager>());
		Object.Destroy(hydraCoin);

		return SrvAddCoin(size, newCoinPos);
	}

	/// <summary>
	/// Spawns a coin at a Birth area and selects it silently, then puffs it after 0.5 seconds and
	/// shows it after 1 second; the timers first check that the coin still exists.
	/// </summary>
	void SrvHydra(Coin.Size size)
	{
		if (!IS_SINGLE_PLAYER && !isServer)
			return;

		CoinManager newCoinCM = SrvCoinBirth(size, "Birth");
		if (!newCoinCM)
			return;
		RqsSelect(newCoinCM, false);


		#region Ettin's Hydra Constrant 
		// Clears the level achievement once the player's opponents together hold more than five
		// coins.
		if (GameManager.instance.levelId == 8)
		{
			int count = 0;
			foreach (var tm in GameManager.GetOpposingTeams(PLAYER))
				count += tm.coins.Count;
			if (count > 5)
				GameManager.LEVEL_ACHIEVEMENT = false;
		}
		#endregion

		The_Helper.StartTimer(0.5f, (success) =>
		{
			if (newCoinCM)
				newCoinCM.Puff(true);
		});
		The_Helper.StartTimer(1f, (success) =>
		{
			if (newCoinCM)
				newCoinCM.ToggleVisibility(true);
		});
	}
	#endregion
	#endregion

	#region Coin Initialized or Spawned
	/// <summary>
	/// Only the server or offline play creates coins; in multiplayer the coin is then spawned to
	/// all clients. On level 0, the player's first coin becomes the tutorial's main coin.
	/// </summary>
	CoinManager SrvAddCoin(Coin.Size size, Vector3 spawnPos)
	{
		if (!IS_SINGLE_PLAYER && !isServer)
			return null;
		var newCoin = ResourceManager.InstantiatePrefabAsChild(gameObject, ResourceManager.Prefabs.CoinModel, size);
		CoinManager cM = newCoin.GetComponent<CoinManager>();

		if (isPlayer && GameManager.instance.levelId == 0 && TutorialManager.instance.mainCoin == null)
			TutorialManager.instance.mainCoin = cM;


		cM.SrvPreInitialize(this, size, spawnPos);

		if (!IS_SINGLE_PLAYER && isServer)
			NetworkServer.Spawn(newCoin);

		return cM;
	}

	public void OnCoinInitialized(CoinManager newCoin)
	{
		if (IS_LOCAL_PLAYER)
		{
			if (newCoin && GameManager.gamePhase == GameManager.Phase.PreGame)
				PreGameInput.CoinSpawned(newCoin.gameObject);
			if (GameManager.gamePhase == GameManager.Phase.InGame)
				InGameInput.ToggleCycleArrowsLock(false);

			// Only the owner listens for clicks; fire events are hooked offline or on the owner,
			// so numFired counts shots only there.
			newCoin.OnClicked += CM_OnCoinClicked;
		}

		#region Server Side
		if (IS_SERVER)
		{
			// The server adds the coin's value, and CM_OnCoinDestroyed takes it off again, so
			// currentPoints tracks the live coins.
			currentPoints += newCoin.VALUE;
		}
		newCoin.OnDestroyed += CM_OnCoinDestroyed;
		#endregion

		#region In Game Only
		if (IS_SINGLE_PLAYER || IS_LOCAL_PLAYER)
		{
			newCoin.OnFired += CM_OnCoinFired;
		}
		// Birth sequence: selects the new coin, freezes the owner's input and has the other coins
		// channel toward the spawn point. After 4.5 seconds it makes the coin visible and
		// physical, restores input and turns Fellowship off.
		if (GameManager.gamePhase == GameManager.Phase.InGame && IsPowerUpActive(PowerUp.Fellowship))
		{
			The_Helper.Toggle_On_Play_Toggle_Off(newCoin.fellowshipBirth_PS);
			RqsSelect(newCoin, false);


			if (IS_LOCAL_PLAYER)
			{
				newCoin.ToggleEasySelection(false);
				InGameInput.ToggleInterractable(false);
				InGameInput.ALLOW_COIN_SELECTION = false;
			}

			foreach (CoinManager cM in coins)
			{
				if (cM != newCoin)
					cM.ChannelTowards(newCoin.spawnPos);
			}

			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.NatureBirth, newCoin.transform.position, newCoin.transform.lossyScale.x);
			The_Helper.StartTimer(4.5f, (success) =>
			{
				if (newCoin)
				{
					newCoin.ToggleVisibility(true);
					newCoin.GetComponent<Collider>().enabled = true;
					if (The_Helper.IsConvex(newCoin.GetComponent<Collider>()))
					{
						newCoin.GetComponent<Rigidbody>().isKinematic = false;
					}
					else
					{
						The_Helper.Log(newCoin, "Non Convex & Non Kinematic");
					}

					if (IsPowerUpActive(PowerUp.Return))
						newCoin.LogPositionAndRotation();
				}
				if (IS_LOCAL_PLAYER)
				{
					InGameInput.ToggleInterractable(true);
					InGameInput.ALLOW_COIN_SELECTION = true;
				}
				TogglePowerUp(PowerUp.Fellowship, false);
			});
		}
		#endregion
	}
	#endregion

	#region Selection
	/// <summary>
	/// Offline, Select runs directly; in multiplayer only the owner sends it, and the server relays
	/// it so every copy runs Select. Calls from any other copy are ignored.
	/// </summary>
	public void RqsSelect(CoinManager cM, bool playAudio = true)
	{
		if (!cM)
			return;
		if (IS_SINGLE_PLAYER)
		{
			Select(cM, playAudio);
		}
		else if (isLocalPlayer)
		{
			CmdSelect(cM.netId, playAudio);
		}
	}

	[Command]
	void CmdSelect(NetworkInstanceId coinID, bool playAudio)
	{
		RpcSelect(coinID, playAudio);
	}

	[ClientRpc]
	void RpcSelect(NetworkInstanceId coinID, bool playAudio)
	{
		var cM = The_Helper.GetComponentByNetID<CoinManager>(coinID);
		Select(cM, playAudio);
	}

	/// <summary>
	/// Ignored unless it is this team's turn. The chosen coin is moved to the end of a copied list
	/// before materials are applied, and Strength and Darkening effects follow the selection.
	/// </summary>
	void Select(CoinManager cM, bool playAudio)
	{
		if (!cM)
			return;

		if (!isSelected || !cM)
			return;

		// Move selected CoinManager to the end of list - This will make it rendered last, over all others - Prevents clipping
		List<CoinManager> newList = new List<CoinManager>(coins);
		newList.Remove(cM);
		newList.Add(cM);

		foreach (CoinManager coin in newList)
		{
			if (!coin)
				continue;

			coin.Toggle(coin == cM);
			coin.GetComponent<Renderer>().sharedMaterial = (coin == cM ? teamMaterialSelected : teamMaterialIdle);
			coin.TogglePowerUp(PowerUp.Strength, coin == cM && powerUpEnabled[(int)PowerUp.Strength]);
			coin.TogglePowerUp(PowerUp.Darkening, coin == cM && powerUpEnabled[(int)PowerUp.Darkening]);
		}

		// The select sound plays only when the selection actually changes, and it is scaled by
		// coin size.
		if (playAudio && lastSelectedCoin != cM)
			AudioManager.PlayClip(AudioManager.AudioClips.Select, cM.transform.lossyScale.x);
		lastSelectedCoin = cM;
		if (OnCoinSelected != null)
			OnCoinSelected(cM);


		CROSS_FADE_EMISSION_TRIGGER = true; // for cross fade emission
	}
	#endregion

	#region Cycling
	/// <summary>
	/// Finds the selected coin's index (0 if absent), adds dir, and reduces the result with
	/// The_Helper.NegMod against the count before selecting; with 4 coins at index 2, dir 1 selects
	/// index 3.
	/// </summary>
	public void CycleCoin(int dir)
	{
		if (coins.Count == 0)
			return;
		int i = 0;
		for (int j = 0; j < coins.Count; j++)
		{
			if (coins[j] == lastSelectedCoin)
				i = j;
		}
		i += dir;
		i = The_Helper.NegMod(i, coins.Count);

		if (isSelected)
			RqsSelect(coins[i], true);
	}
	#endregion

	#region Methods

	#region create new logs every-time anything changes: position / rotation
	public void LogCoinPositionsAndRotations()
	{
		foreach (var cM in coins)
			cM.LogPositionAndRotation();
	}
	#endregion

	#region Events
	#region InGameInput Event Handlers
	/// <summary>
	/// !this catches a destroyed team that is still subscribed to the shared input; input charge
	/// counts only while the team is selected.
	/// </summary>
	void IGI_OnChargeUpdated(InGameInput.FiringState state, float charge)
	{
		if (!this || !isSelected)
			return;
		RqsUpdateCharge(state, charge);
	}

	void RqsUpdateCharge(InGameInput.FiringState state, float charge)
	{
		if (IS_SINGLE_PLAYER)
			UpdateCharge(state, charge);
		else if (IS_LOCAL_PLAYER)
			CmdUpdateCharge(state, charge);
	}

	/// <summary>
	/// The server ignores charge outside the turn and clamps it to 0..1 before broadcasting; 1.3
	/// becomes 1.
	/// </summary>
	[Command]
	void CmdUpdateCharge(InGameInput.FiringState state, float charge)
	{
		if (!isWithinTurn)
			return;
		RpcUpdateCharge(state, Mathf.Clamp01(charge));
	}

	[ClientRpc]
	void RpcUpdateCharge(InGameInput.FiringState state, float charge)
	{
		UpdateCharge(state, charge);
	}

	/// <summary>
	/// Every copy raises OnChargeUpdated, and on Fired each copy tells its selected coin to fire
	/// with that charge.
	/// </summary>
	void UpdateCharge(InGameInput.FiringState state, float charge)
	{
		if (OnChargeUpdated != null)
			OnChargeUpdated(state, charge);

		if (state == InGameInput.FiringState.Fired && lastSelectedCoin)
		{
			lastSelectedCoin.RqsFire(charge);
		}
	}
	#endregion

	#region CoinManager Event Handlers

	/// <summary>
	/// On the server the coin's value comes off currentPoints. After currentCharge ×
	/// POWERING_DOWN_SPEED seconds (0.5 × 2 gives 1), the team reports a loss if no coins remain,
	/// or picks a random coin if the destroyed one was selected.
	/// </summary>
	void CM_OnCoinDestroyed(CoinManager cM, CoinManager.DestroyedReason reason)
	{
		#region Update CurrentPoints on Server
		if (IS_SERVER)
			currentPoints -= cM.VALUE;
		#endregion

		#region passing on events
		if (OnCoinDestroyed != null)
			OnCoinDestroyed(this, cM, reason);
		#endregion

		if (IS_LOCAL_PLAYER && GameManager.gamePhase == GameManager.Phase.InGame)
		{
			InGameInput.PowerDown(0);
			if (coins.Count <= 2)
			{
				InGameInput.ToggleCycleArrowsLock(true);
			}
		}

		The_Helper.StartTimer(currentCharge * InGameInput.POWERING_DOWN_SPEED, (success) =>
		{
			if (!this)
				return;
			if (coins.Count == 0)
				RqsTeamLost();
			else if (lastSelectedCoin == cM)
				RqsSelect(coins.GetRandom(), true);
		});
	}

	/// <summary>
	/// Ends the turn on the shot that reaches the limit; with a limit of 2, that is the second
	/// shot.
	/// </summary>
	void CM_OnCoinFired(CoinManager manager)
	{
		numFired++;
		if (numFired >= MAX_FIRE_PER_TURN)
		{
			RqsEndTurnEarly();
		}
	}
	#endregion

	#region Cursor Event Handlers
	/// <summary>
	/// A click counts only during the turn, while not charging or fired, and on a visible coin.
	/// Clicking the selected coin toggles the player's power-up buttons; clicking any other coin
	/// selects it if selection is allowed.
	/// </summary>
	void CM_OnCoinClicked(CoinManager cM)
	{
		if (!isWithinTurn)
			return;

		if (InGameInput.instance.state != InGameInput.FiringState.PoweringDown && InGameInput.instance.state != InGameInput.FiringState.Idle)
			return;

		if (!cM.GetComponent<Renderer>().enabled)
			return;

		if (cM == lastSelectedCoin && isPlayer)
		{
			InGameInput.PowerUpButtonsToggle();
		}
		else if (InGameInput.ALLOW_COIN_SELECTION)
		{
			RqsSelect(cM, true);
		}
	}
	#endregion
	#endregion
	#endregion

	#region Page Properties
	/// <summary>
	/// Starts at 1 and adds the underdog bonus for the player or the level 7 opponent. With
	/// Strength on it adds the lightning bonus for those teams, or 0.5 for others; underdog 0.2
	/// plus lightning 0.5 gives 1.7.
	/// </summary>
	public float POWER_MULTIPLIER
	{
		get
		{
			float powerMultiplier = 1;

			#region player specific
			if (isPlayer || GameManager.instance.levelId == 7)
				powerMultiplier += multipliers.UNDERDOG_POWER_MULTIPLIER;
			#endregion

			if (IsPowerUpActive(PowerUp.Strength))
			{
				if (isPlayer || GameManager.instance.levelId == 7)
					powerMultiplier += multipliers.LIGHTNING_POWER_MULTIPLIER;
				else
					powerMultiplier += 0.5f;
			}
			return powerMultiplier;
		}
	}

	/// <summary>
	/// One plus the bodybuilder bonus; a bonus of 0.25 gives 1.25.
	/// </summary>
	public float SCALE_MULTIPLIER
	{
		get
		{
			float scaleMultiplier = 1;
			scaleMultiplier += multipliers.BODYBUILDER_SCALE_MULTIPLIER;
			return scaleMultiplier;
		}
	}
	#endregion

	#region Ending Turn and Ending TeamManager
	/// <summary>	/// This method is the start to ending a team's turn	/// </summary>
	public void RqsEndTurnEarly()
	{
		// isWithinTurn drops at once on the calling copy, so clicks and charge commands stop;
		// OnEndTurnEarly itself fires offline or on the server.
		if (isPlayer)
			InGameInput.TogglePlayerTurn(false);
		isWithinTurn = false;

		if (IS_SINGLE_PLAYER)
			EndTurnEarly();
		else if (IS_LOCAL_PLAYER)
			CmdEndTurnEarly();
	}

	[Command]
	void CmdEndTurnEarly()
	{
		EndTurnEarly();
	}

	void EndTurnEarly()
	{
		if (OnEndTurnEarly != null)
			OnEndTurnEarly(this);
	}

	/// <summary>This complicated funtion is the start and finish of losing a gae</summary>
	void RqsTeamLost()
	{
		// Reached from the coin-destroyed timer once no coins remain; OnTeamLost fires offline or
		// on the server's copy.
		if (IS_SINGLE_PLAYER)
			TeamLost();
		else if (IS_LOCAL_PLAYER)
			CmdTeamLost();
	}

	[Command]
	void CmdTeamLost()
	{
		TeamLost();
	}

	void TeamLost()
	{
		if (OnTeamLost != null)
			OnTeamLost(this);
	}
	#endregion
}
