// The assets the game loads by name (Resources.Load): sounds, coin materials, the coin's physic material and the
// prefabs (coins of each size, their effects, the lobby's GameManager). Blank placeholders for the art.
using System;
using UnityEngine;
using UnityEngine.Networking;

public static partial class Start
{
	const int CoinLayer = 8, CoinSelectLayer = 9, IgnoreRaycastLayer = 2;

	static void RegisterAssets()
	{
		// AudioManager loads its clips by their enum names, and CoinInWater0, 1... until one is missing.
		foreach (AudioManager.AudioClips c in Enum.GetValues(typeof(AudioManager.AudioClips)))
			if (c != AudioManager.AudioClips.NUM_CLIPS) Asset(Clip(c.ToString(), c == AudioManager.AudioClips.ChargeLoop || c == AudioManager.AudioClips.DeathLoop || c == AudioManager.AudioClips.NatureChannel ? 2f : 0.5f));
		Asset(Clip("CoinInWater0", 0.8f));
		Asset(Clip("CoinInWater1", 0.8f));
		// The scenes' music.
		Asset(Clip("MenuMusic", 6));
		Asset(Clip("VictoryMusic", 4));
		Asset(Clip("LevelMusic", 8));

		// A team's coins: plain, or inscribed (the tutorial's and networked players' coins).
		Asset(Material("CoinSimple", Color.white));
		Asset(Material("CoinInscribed", Color.white));
		Asset(new PhysicMaterial("Coin") { dynamicFriction = 0.6f, staticFriction = 0.6f, bounciness = 0.6f });

		// ResourceManager.Prefabs: the coin and its effects per size (CoinModelSmall...), the others once.
		float[] diameter = { 0.5f, 0.65f, 0.8f };
		for (int i = 0; i < (int)Coin.Size.NUM_SIZES; i++)
		{
			var size = ((Coin.Size)i).ToString();
			float d = diameter[i];
			Prefab("CoinModel" + size, () => CoinPrefab("CoinModel" + size, d));
			Prefab("EarthPuff" + size, () => Effect("EarthPuff" + size, d));
			Prefab("OnDeath" + size, () => Effect("OnDeath" + size, d));
			Prefab("NatureChannel" + size, () => Effect("NatureChannel" + size, d));
			Prefab("OnNatureBirth" + size, () => Effect("OnNatureBirth" + size, d));
		}
		Prefab("BlobShadow", () =>
		{
			var go = Obj("BlobShadow", null, Vector3.zero, new Vector3(1.2f, 0.01f, 1.2f), typeof(BlobShadowHandlerSimple));
			Renderer(go, Material("BlobShadow", new Color(0, 0, 0, 0.5f)));
			return go;
		});
		Prefab("DeathTrigger", () =>
		{
			var go = Obj("DeathTrigger", null, typeof(SphereCollider), typeof(TriggerCheck));
			go.layer = IgnoreRaycastLayer;
			go.GetComponent<Collider>().isTrigger = true;
			return go;
		});
		// The online match's manager, made by the lobby hook.
		Prefab("GameManager", () => NewGameManager().gameObject);
	}

	// A match's manager with its music (the level's music, not yet looping) and no spawn points yet.
	static GameManager NewGameManager()
	{
		var go = Obj("GameManager", null, typeof(NetworkIdentity), typeof(AudioSource));
		go.GetComponent<AudioSource>().clip = Resources.Load<AudioClip>("LevelMusic");
		var gm = go.AddComponent<GameManager>();
		gm.spawnPoints = new System.Collections.Generic.List<Transform>();
		return gm;
	}

	static void Asset(UnityEngine.Object asset) { Resources.Register(asset.name, asset); }

	static void Prefab(string name, Func<GameObject> build) { Resources.Register(name, Engine.BuildAsset(build)); }

	// A coin: a flat disc (tag and layer "Coin") with its body, collider, picture and network parts; a larger tap
	// target on "CoinSelect" (a trigger, so it touches nothing) and its shadow.
	static GameObject CoinPrefab(string name, float diameter)
	{
		var go = Obj(name, null, Vector3.zero, new Vector3(diameter, 0.15f, diameter), typeof(Rigidbody), typeof(SphereCollider), typeof(NetworkIdentity), typeof(NetworkTransform));
		go.tag = "Coin";
		go.layer = CoinLayer;
		Renderer(go, Resources.Load<Material>("CoinSimple"));
		var select = Obj("EasierSelection", go.transform, Vector3.zero, new Vector3(1.6f, 1, 1.6f), typeof(SphereCollider), typeof(EasierSelection));
		select.layer = CoinSelectLayer;
		select.GetComponent<Collider>().isTrigger = true;
		var shadow = Obj("Shadow", go.transform, new Vector3(0, -0.45f, 0), new Vector3(1.2f, 0.05f, 1.2f), typeof(BlobShadowHandlerSimple));
		Renderer(shadow, Material("BlobShadow", new Color(0, 0, 0, 0.5f)));
		shadow.GetComponent<BlobShadowHandlerSimple>().target = go.transform;
		go.AddComponent<CoinManager>();
		return go;
	}

	// A short particle effect.
	static GameObject Effect(string name, float scale)
	{
		var go = Obj(name, null, Vector3.zero, Vector3.one * scale);
		go.AddComponent<ParticleSystem>();
		return go;
	}
}
