using UnityEngine;
using UnityEngine.Networking;
using Lean;

// One coin: its team, size and worth, being placed before the match, aimed and fired in it, its power-ups,
// and its loss when it leaves the floor or is destroyed.
public class CoinManager : NetworkBehaviour
{
	public enum DestroyedReason
	{
		Unkown,
		FellOff,	// no floor under it any more
		Darkening	// touched by an enemy's death aura
	}

	public delegate void OnClickedHandler(CoinManager cM);

	public delegate void OnDestroyedHandler(CoinManager cM, DestroyedReason reason);

	public delegate void OnFiredHandler(CoinManager cM);

	public delegate void OnCollidedHandler(CoinManager cM, Collider other);

	public event OnClickedHandler OnClicked;
	public event OnDestroyedHandler OnDestroyed;
	public event OnFiredHandler OnFired;
	public event OnCollidedHandler OnCollided;

	public ParticleSystem fellowshipBirth_PS;

	[SyncVar]
	public Vector3 spawnPos;
	[SyncVar]
	Coin.Size size = Coin.Size.NUM_SIZES;
	[SyncVar]
	NetworkInstanceId teamNetId;

	public TeamManager teamManager { get; private set; }

	Rigidbody rb;
	Collider col;
	Renderer rend;
	BlobShadowHandlerSimple shadow;
	bool initialized, destroyed, selected, returnPending, logged, tutorialListening;
	Vector3 loggedPos;
	Quaternion loggedRot;
	GameObject deathTrigger, channel;
	AudioSource chargeLoop, deathLoop, channelLoop;
	LeanFinger pressed;
	float lastRotSync;

	#region helpers
	bool IS_SERVER
	{
		get
		{
			return GameManager.IS_SINGLE_PLAYER || isServer;
		}
	}

	// What the coin is: the source of level 8 is worth more than a plain coin of its size
	internal Coin coin
	{
		get
		{
			if (teamManager && GameManager.instance && teamManager == GameManager.instance.source_TM)
				return Coin.coinSource;
			return Coin.GetCoinOfSize(size);
		}
	}

	public int VALUE
	{
		get
		{
			return coin.value;
		}
	}

	// The impulse of a full charge
	internal float FirePower
	{
		get
		{
			return coin.GetPower(rb.mass) * (teamManager ? teamManager.POWER_MULTIPLIER : 1);
		}
	}

	void Cache()
	{
		if (!rb)
			rb = GetComponent<Rigidbody>();
		if (!col)
			col = GetComponent<Collider>();
		if (!rend)
			rend = GetComponent<Renderer>();
		if (!shadow)
			shadow = GetComponentInChildren<BlobShadowHandlerSimple>(true);
	}
	#endregion

	#region Initialization
	// Only looks up its parts: a coin made just to measure a spot is destroyed again uninitialised
	void Awake()
	{
		Cache();
	}

	public void SrvPreInitialize(TeamManager team, Coin.Size size, Vector3 spawnPos)
	{
		Cache();
		this.size = size;
		this.spawnPos = spawnPos;
		teamManager = team;
		teamNetId = team.netId;
		Setup();
		MoveTo(spawnPos);
		if (GameManager.IS_SINGLE_PLAYER)
			Initialize();
	}

	// Networked: every peer puts the spawned coin under its team, then initializes it
	public override void OnStartClient()
	{
		base.OnStartClient();
		if (GameManager.IS_SINGLE_PLAYER || initialized)
			return;
		Cache();
		if (!teamManager)
		{
			teamManager = The_Helper.GetComponentByNetID<TeamManager>(teamNetId);
			if (!teamManager)
				return;
			transform.SetParent(teamManager.transform, true);
			Setup();
		}
		Initialize();
	}

	// Size, mass and the team's materials; hidden and kinematic until it is dropped
	void Setup()
	{
		transform.localScale *= teamManager.SCALE_MULTIPLIER;
		rb.mass = coin.GetMass(transform.lossyScale);
		rend.sharedMaterial = teamManager.teamMaterialIdle;
		col.sharedMaterial = teamManager.physicMaterial;
		ToggleVisibility(false);
		col.enabled = false;
		rb.isKinematic = true;
	}

	void Initialize()
	{
		initialized = true;
		if (!shadow)
		{
			GameObject s = SpawnEffect(ResourceManager.Prefabs.BlobShadow, true);
			if (s)
			{
				shadow = The_Helper.AddComponentIfNotExists<BlobShadowHandlerSimple>(s);
				shadow.target = transform;
			}
		}
		if (!fellowshipBirth_PS)
		{
			GameObject birth = SpawnEffect(ResourceManager.Prefabs.OnNatureBirth, true);
			if (!birth)
			{
				birth = new GameObject("FellowshipBirth");
				birth.transform.SetParent(transform, false);
			}
			fellowshipBirth_PS = birth.GetComponent<ParticleSystem>();
			if (!fellowshipBirth_PS)
				fellowshipBirth_PS = birth.AddComponent<ParticleSystem>();
			birth.SetActive(false);
		}

		LeanTouch.OnFingerDown += LT_OnFingerDown;
		LeanTouch.OnFingerUp += LT_OnFingerUp;
		teamManager.OnChargeUpdated += TM_OnChargeUpdated;
		// Basics tutorial: the other coins of the player follow the scripted charge and fire
		if (teamManager.isPlayer && GameManager.instance && GameManager.instance.levelId == 0 && TutorialManager.instance)
		{
			TutorialManager.instance.OnChargeUpdated += TuM_OnChargeUpdated;
			tutorialListening = true;
		}

		teamManager.OnCoinInitialized(this);
	}

	void OnDestroy()
	{
		LeanTouch.OnFingerDown -= LT_OnFingerDown;
		LeanTouch.OnFingerUp -= LT_OnFingerUp;
		if (teamManager)
			teamManager.OnChargeUpdated -= TM_OnChargeUpdated;
		if (tutorialListening && TutorialManager.instance)
			TutorialManager.instance.OnChargeUpdated -= TuM_OnChargeUpdated;
		// the shadow and the channel left the coin's hierarchy
		if (shadow)
			Destroy(shadow.gameObject);
		if (channel)
			Destroy(channel);
	}
	#endregion

	#region Placing and showing
	// Onto the surface under a point (pre-game drag and drop), resting on it
	public void MoveTo(Vector3 pos)
	{
		float reach = transform.lossyScale.magnitude;
		foreach (RaycastHit hit in Physics.RaycastAll(new Ray(pos + Vector3.up * reach, Vector3.down), reach * 2))
		{
			if (hit.collider.isTrigger || hit.collider.GetComponentInParent<CoinManager>())
				continue;
			pos = hit.point;
			break;
		}
		transform.position = pos + Vector3.up * transform.lossyScale.y / 10f;
	}

	public void ToggleVisibility(bool on)
	{
		Cache();
		if (rend)
			rend.enabled = on;
		if (shadow)
		{
			foreach (Renderer r in shadow.GetComponentsInChildren<Renderer>(true))
				r.enabled = on;
		}
		// A coin shown during the match (a newborn) takes part in the physics from then on
		if (on && initialized && GameManager.gamePhase == GameManager.Phase.InGame)
		{
			col.enabled = true;
			if (The_Helper.IsConvex(col))
				rb.isKinematic = false;
		}
	}

	// The enlarged tap target; its object stays active
	public void ToggleEasySelection(bool on)
	{
		EasierSelection eS = GetComponentInChildren<EasierSelection>(true);
		if (!eS)
			return;
		eS.enabled = on;
		Collider c = eS.GetComponent<Collider>();
		if (c)
			c.enabled = on;
	}

	// Level 3: the computer's coins hide between its turns
	public void Mirage(bool on, bool withEffect)
	{
		ToggleVisibility(!on);
		if (withEffect)
			Puff(true);
	}

	public void Puff(bool withAudio)
	{
		SpawnEffect(ResourceManager.Prefabs.EarthPuff, false);
		if (withAudio)
			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.Poof, transform.position, transform.lossyScale.x);
	}
	#endregion

	#region Selection, aiming and firing
	public void Toggle(bool on)
	{
		selected = on;
		if (on)
			CameraManager.SetTarget(transform);
		else
			Loop(ref chargeLoop, AudioManager.AudioClips.ChargeLoop, false);
	}

	// The selected coin turns as its team strafes
	void Update()
	{
		if (!initialized || !selected || destroyed || !teamManager || teamManager.degreesPerSecond == 0)
			return;
		if (!GameManager.IS_SINGLE_PLAYER && !teamManager.IS_LOCAL_PLAYER)
			return;
		transform.rotation = Quaternion.Euler(0, teamManager.degreesPerSecond * Time.deltaTime, 0) * transform.rotation;
		if (!GameManager.IS_SINGLE_PLAYER && Time.time - lastRotSync > 0.1f)
		{
			lastRotSync = Time.time;
			teamManager.CmdSyncRot(netId, transform.eulerAngles.y);
		}
	}

	[ClientRpc]
	public void RpcSyncRot(float rotY)
	{
		if (teamManager && teamManager.IS_LOCAL_PLAYER)
			return;
		Vector3 e = transform.eulerAngles;
		e.y = rotY;
		transform.eulerAngles = e;
	}

	void TM_OnChargeUpdated(InGameInput.FiringState state, float charge)
	{
		if (selected)
			ShowCharge(state, charge);
	}

	void TuM_OnChargeUpdated(InGameInput.FiringState state, float charge)
	{
		if (!this || destroyed || TutorialManager.instance.mainCoin == this)
			return;
		ShowCharge(state, charge);
		if (state == InGameInput.FiringState.Fired)
			RqsFire(charge);
	}

	void ShowCharge(InGameInput.FiringState state, float charge)
	{
		Loop(ref chargeLoop, AudioManager.AudioClips.ChargeLoop, state == InGameInput.FiringState.Charging);
		if (chargeLoop)
			chargeLoop.volume = AudioManager.GetVolume(AudioManager.AudioClips.ChargeLoop) * charge;
	}

	// Launches the coin along its forward, as hard as the charge (0..1) says; physics only where it is run
	public void RqsFire(float charge)
	{
		if (!initialized || destroyed)
			return;
		Loop(ref chargeLoop, AudioManager.AudioClips.ChargeLoop, false);
		if (IS_SERVER)
		{
			Vector3 dir = transform.forward;
			dir.y = 0;
			rb.AddForce(dir.normalized * charge * FirePower, ForceMode.Impulse);
		}
		AudioManager.PlayClipAtPoint(AudioManager.AudioClips.Fire, transform.position, Mathf.Clamp01(0.25f + charge));
		if (OnFired != null)
			OnFired(this);
	}

	void OnCollisionEnter(Collision collision)
	{
		if (!initialized || destroyed)
			return;
		if (OnCollided != null)
			OnCollided(this, collision.collider);
		CoinManager other = collision.collider.GetComponent<CoinManager>();
		if (other && GetInstanceID() < other.GetInstanceID()) // one sound per pair
			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.Crash, transform.position, Mathf.Clamp01(collision.relativeVelocity.magnitude / 5f));
	}
	#endregion

	#region Taps
	// Pre-game: a finger down on the coin picks it, lifting the finger drops the picked coin. In game: a tap on it
	void LT_OnFingerDown(LeanFinger finger)
	{
		pressed = null;
		if (!this || destroyed)
			return;
		bool onMe = CoinUnder(finger.ScreenPosition) == this;
		if (GameManager.gamePhase == GameManager.Phase.PreGame)
		{
			if (!PreGameInput.instance || PreGameInput.instance.currentTeam != teamManager)
				return;
			if (onMe)
				PreGameInput.Select(gameObject);
			if (PreGameInput.instance.currentCoin == gameObject)
				pressed = finger;
		}
		else if (onMe)
			pressed = finger;
	}

	void LT_OnFingerUp(LeanFinger finger)
	{
		if (pressed != finger)
			return;
		pressed = null;
		if (!this || destroyed)
			return;
		if (GameManager.gamePhase == GameManager.Phase.PreGame)
		{
			if (PreGameInput.instance && PreGameInput.instance.currentCoin == gameObject)
				PreGameInput._DropCurrent();
		}
		else if (GameManager.gamePhase == GameManager.Phase.InGame && CoinUnder(finger.ScreenPosition) == this && OnClicked != null)
			OnClicked(this);
	}

	// The coin nearest under a screen point: hit on its own collider or on its enabled EasierSelection
	static CoinManager CoinUnder(Vector2 screenPos)
	{
		foreach (RaycastHit hit in ((Vector3)screenPos).ScreenRaycastAll())
		{
			CoinManager cM = hit.collider.GetComponent<CoinManager>();
			EasierSelection eS = hit.collider.GetComponent<EasierSelection>();
			if (!cM && eS)
				cM = eS.coin;
			if (cM)
				return cM;
		}
		return null;
	}
	#endregion

	#region Leaving the floor
	void FixedUpdate()
	{
		if (!initialized || destroyed || !IS_SERVER || rb.isKinematic || !col.enabled || GameManager.gamePhase != GameManager.Phase.InGame)
			return;
		if (!IsOverFloor(transform.position, transform.lossyScale.magnitude))
			RqsDestroy(DestroyedReason.FellOff);
	}

	// Whether a "Floor"-tagged collider lies under the point (looking down from reach above it to reach below)
	static bool IsOverFloor(Vector3 pos, float reach)
	{
		foreach (RaycastHit hit in Physics.RaycastAll(new Ray(pos + Vector3.up * reach, Vector3.down), reach * 2))
		{
			if (hit.collider.CompareTag("Floor"))
				return true;
		}
		return false;
	}
	#endregion

	#region Destruction
	public void RqsDestroy(DestroyedReason reason)
	{
		if (destroyed)
			return;
		if (GameManager.IS_SINGLE_PLAYER)
		{
			Destroyed(reason);
			Destroy(gameObject);
		}
		else if (isServer)
		{
			RpcDestroyed(reason);
			NetworkServer.Destroy(gameObject);
		}
	}

	[ClientRpc]
	void RpcDestroyed(DestroyedReason reason)
	{
		Destroyed(reason);
	}

	void Destroyed(DestroyedReason reason)
	{
		if (destroyed)
			return;
		destroyed = true;
		KillAudio();
		if (reason == DestroyedReason.FellOff)
			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.CoinInWater, transform.position, transform.lossyScale.x);
		else if (reason == DestroyedReason.Darkening)
		{
			SpawnEffect(ResourceManager.Prefabs.OnDeath, false);
			AudioManager.PlayClipAtPoint(AudioManager.AudioClips.OnDeath, transform.position);
		}
		if (OnDestroyed != null)
			OnDestroyed(this, reason);
		// no longer one of the team's coins, even before the end of the frame
		transform.SetParent(null, true);
	}
	#endregion

	#region PowerUps
	// Strength needs nothing here: its force comes from the team's POWER_MULTIPLIER
	public void TogglePowerUp(PowerUp pU, bool on)
	{
		switch (pU)
		{
			case PowerUp.Return:
				returnPending = on;
				break;
			case PowerUp.Fellowship:
				if (!on)
					StopChannel();
				break;
			case PowerUp.Darkening:
				ToggleDarkening(on);
				break;
		}
	}

	#region Return
	public void LogPositionAndRotation()
	{
		loggedPos = transform.position;
		loggedRot = transform.rotation;
		logged = true;
	}

	// Invoked by name after every turn: back to the logged pose if Return was on
	public void Return()
	{
		if (!returnPending || destroyed)
			return;
		returnPending = false;
		if (!logged)
			return;
		SpawnEffect(ResourceManager.Prefabs.EarthPuff, false);
		if (!rb.isKinematic)
		{
			rb.velocity = Vector3.zero;
			rb.angularVelocity = Vector3.zero;
		}
		transform.position = loggedPos;
		transform.rotation = loggedRot;
		AudioManager.PlayClipAtPoint(AudioManager.AudioClips.Return, loggedPos, transform.lossyScale.x);
	}
	#endregion

	#region Fellowship
	// The birth window of a new coin: this coin channels its life towards the newborn's spot
	public void ChannelTowards(Vector3 target)
	{
		StopChannel();
		channel = SpawnEffect(ResourceManager.Prefabs.NatureChannel, false);
		if (channel)
			channel.transform.LookAt(target);
		Loop(ref channelLoop, AudioManager.AudioClips.NatureChannel, true);
		Invoke("StopChannel", 4.5f);
	}

	void StopChannel()
	{
		CancelInvoke("StopChannel");
		if (channel)
			Destroy(channel);
		channel = null;
		Loop(ref channelLoop, AudioManager.AudioClips.NatureChannel, false);
	}
	#endregion

	#region Darkening
	// A death aura of DEATH_RANGE_MULTIPLIER coin widths around the coin; enemy coins entering it are destroyed
	void ToggleDarkening(bool on)
	{
		Loop(ref deathLoop, AudioManager.AudioClips.DeathLoop, on);
		if (on == (bool)deathTrigger)
			return;
		if (!on)
		{
			Destroy(deathTrigger);
			deathTrigger = null;
			return;
		}
		deathTrigger = SpawnEffect(ResourceManager.Prefabs.DeathTrigger, true);
		if (!deathTrigger)
		{
			deathTrigger = new GameObject("DeathTrigger");
			deathTrigger.transform.SetParent(transform, false);
		}
		deathTrigger.layer = LayerMask.NameToLayer("Ignore Raycast");
		deathTrigger.transform.localScale = Vector3.one * 2 * teamManager.multipliers.DEATH_RANGE_MULTIPLIER;
		Collider c = deathTrigger.GetComponent<Collider>();
		if (!c)
			c = deathTrigger.AddComponent<SphereCollider>();
		c.isTrigger = true;
		The_Helper.AddComponentIfNotExists<TriggerCheck>(deathTrigger).TC_OnTriggerEnter += DeathTrigger_OnTriggerEnter;
	}

	void DeathTrigger_OnTriggerEnter(Collider other)
	{
		if (!this || !deathTrigger || destroyed || !IS_SERVER || !other)
			return;
		CoinManager victim = other.GetComponent<CoinManager>();
		if (victim && !victim.destroyed && victim.teamManager && GameManager.GetOpposingTeams(teamManager).Contains(victim.teamManager))
			victim.RqsDestroy(DestroyedReason.Darkening);
	}
	#endregion
	#endregion

	#region Effects and audio
	// One of the coin's effects at the coin: kept on it, or left where it is for a few seconds
	GameObject SpawnEffect(ResourceManager.Prefabs prefab, bool attached)
	{
		ResourceManager rM = ResourceManager.instance;
		if (!rM || rM.prefabs == null || rM.prefabs.Length == 0 || !ResourceManager.GetPrefabReference(prefab, size))
			return null;
		GameObject effect = ResourceManager.InstantiatePrefabAsChild(gameObject, prefab, size);
		if (!effect)
			return null;
		effect.transform.localPosition = Vector3.zero;
		if (!attached)
		{
			effect.transform.SetParent(null, true);
			Destroy(effect, 5f);
		}
		return effect;
	}

	// Starts or stops one of the coin's looping sounds
	void Loop(ref AudioSource aS, AudioManager.AudioClips clip, bool on)
	{
		if (on && !aS)
		{
			aS = gameObject.AddComponent<AudioSource>();
			aS.clip = AudioManager.GetAudioClip(clip);
			aS.loop = true;
			aS.playOnAwake = false;
			aS.spatialBlend = 1;
			aS.volume = AudioManager.GetVolume(clip);
			aS.outputAudioMixerGroup = AudioManager.SFX_AudioMixerGroup;
		}
		if (!aS)
			return;
		if (on && !aS.isPlaying)
			aS.Play();
		else if (!on && aS.isPlaying)
			aS.Stop();
	}

	public void KillAudio()
	{
		foreach (AudioSource aS in GetComponents<AudioSource>())
			aS.Stop();
	}
	#endregion
}
