// The match scenes: the environments of StaticValues.levelInfo (floor, spawn points, pre-game areas, birth areas,
// art placeholders), the level scenes "0".."8" (GameManager and its teams, the level's pieces), the hotseat scenes
// "<id>M" (one human team per seat) and the online match's scene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public static partial class Start
{
	// The levels the hotseat lobby offers (each has a scene "<id>M").
	static readonly int[] HotseatLevels = { 2, 3, 4, 5, 6 };
	// The online match's scene (the lobby's play scene): the GameManager comes from the lobby hook, the teams from
	// the lobby players.
	public const string OnlineScene = "Online";

	const float Small = 0, Medium = 1, Large = 2;

	static void RegisterLevels()
	{
		foreach (var env in StaticValues.levelInfo.Select(l => l.environmentName).Distinct())
		{
			string name = env;
			SceneManager.Register(name, () => BuildEnvironment(name));
		}
		for (int i = 0; i < StaticValues.levelInfo.Length; i++)
		{
			int id = i;
			SceneManager.Register(id.ToString(), () => BuildLevel(id));
		}
		foreach (int i in HotseatLevels)
		{
			int id = i;
			SceneManager.Register(id + "M", () => BuildHotseatLevel(id));
		}
		// The online match needs what "Base" holds but the menu (which stays hidden there) and the match settings: the
		// lobby's were sent to the lobby players, and a new panel would send its own level and time over them.
		SceneManager.Register(OnlineScene, () => { BuildBase(); UnityEngine.Object.DestroyImmediate(GameObject.Find("HotseatSettings")); });
	}

	#region environments
	// Where the teams stand in an environment: position and facing (yaw), the first ones facing each other.
	static Pose[] Spawns(string env)
	{
		float r = env == "Bridge" ? 6 : 4.5f;
		return new[] { new Pose(new Vector3(0, 0, -r), 0), new Pose(new Vector3(0, 0, r), 180), new Pose(new Vector3(-r, 0, 0), 90), new Pose(new Vector3(r, 0, 0), 270) }
			.Take(env == "Octagon" || env == "Cellar" ? 4 : 2).ToArray();
	}

	struct Pose
	{
		public Vector3 position;
		public Quaternion rotation;
		public Pose(Vector3 p, float yaw) { position = p; rotation = Quaternion.Euler(0, yaw, 0); }
	}

	static void BuildEnvironment(string env)
	{
		var root = Obj(env, null).transform;
		var ground = Material(env + "Floor", new Color(0.45f, 0.4f, 0.35f, 1));
		// The floor a coin must stay on (the top at y = 0): a square, a long bridge or a polygon of turned squares.
		switch (env)
		{
			case "Bridge": Floor(root, ground, new Vector3(6, 1, 16), 0); break;
			case "Diamond": Floor(root, ground, new Vector3(12, 1, 12), 45); break;
			case "Octagon": Floor(root, ground, new Vector3(13, 1, 13), 0); Floor(root, ground, new Vector3(13, 1, 13), 45); break;
			case "Dodecagon": for (int i = 0; i < 3; i++) Floor(root, ground, new Vector3(12, 1, 12), i * 30); break;
			default: Floor(root, ground, new Vector3(12, 1, 12), 0); break;
		}
		var stone = Material(env + "Stone", new Color(0.5f, 0.5f, 0.55f, 1));
		if (env == "Rise") Solid("Rise", root, stone, new Vector3(0, 0.4f, 0), new Vector3(2, 0.8f, 2));
		if (env == "Cellar") { Solid("Barrel", root, stone, new Vector3(-4, 0.5f, 2), new Vector3(1, 1, 1)); Solid("Barrel2", root, stone, new Vector3(4, 0.5f, -2), new Vector3(1, 1, 1)); }
		Obj("Lights", root);
		Renderer(Obj("Backdrop", root, new Vector3(0, -3, 0), new Vector3(40, 0.1f, 40)), Material(env + "Water", new Color(0.1f, 0.2f, 0.4f, 1)));

		// Per team: a spawn point, the pre-game area its coins are placed on (on the floor) and a birth area for new
		// coins.
		var spawns = Spawns(env);
		for (int i = 0; i < spawns.Length; i++)
		{
			var spawn = SpawnPoint("SpawnPoint" + i, root, spawns[i]);
			var area = Obj("PreGameArea" + i, spawn, new Vector3(0, 0.05f, 0), new Vector3(5, 0.1f, 2), typeof(BoxCollider));
			area.tag = "PreGameArea";
			area.GetComponent<Collider>().isTrigger = true;
			Obj("Birth" + i, spawn, new Vector3(0, 0, 1.5f), new Vector3(4, 0.1f, 1.5f), typeof(MeshFilter)).tag = "Birth";
		}
	}

	static void Floor(Transform root, Material material, Vector3 size, float yaw)
	{
		var floor = Obj("Floor", root, new Vector3(0, -0.5f, 0), size, typeof(BoxCollider));
		floor.transform.localRotation = Quaternion.Euler(0, yaw, 0);
		floor.tag = "Floor";
		Renderer(floor, material);
	}

	// An obstacle standing on the floor.
	static GameObject Solid(string name, Transform parent, Material material, Vector3 pos, Vector3 size)
	{
		var go = Obj(name, parent, pos, size, typeof(BoxCollider));
		Renderer(go, material);
		return go;
	}

	static Transform SpawnPoint(string name, Transform parent, Pose pose)
	{
		var t = Obj(name, parent).transform;
		t.localPosition = pose.position;
		t.localRotation = pose.rotation;
		t.gameObject.tag = "SpawnPoint";
		return t;
	}
	#endregion

	#region levels
	// A coin spot of a team: size and place in front of the team (x to the side, z forward).
	struct Spot
	{
		public Coin.Size size;
		public float x, z;
		public Spot(float size, float x, float z) { this.size = (Coin.Size)(int)size; this.x = x; this.z = z; }
	}

	static Spot[] Row(params float[] sizes)
	{
		var spots = new Spot[sizes.Length];
		for (int i = 0; i < sizes.Length; i++) spots[i] = new Spot(sizes[i], (i - (sizes.Length - 1) / 2f) * 1.3f, (i % 2) * 0.8f);
		return spots;
	}

	// The computer's coins per level (0 and 1 are the tutorials; 7 and 8 have their own sides).
	static readonly Spot[][] EnemyCoins =
	{
		Row(Small, Medium, Small), Row(Small, Medium, Large, Small), Row(Medium, Small, Large, Medium), Row(Small, Small, Medium, Medium, Large),
		Row(Medium, Medium, Large, Large), Row(Small, Medium, Large, Large, Small), Row(Medium, Large, Large, Large),
		Row(Small, Medium, Large, Medium, Small), Row(Medium, Small),
	};

	static void BuildLevel(int id)
	{
		string env = StaticValues.levelInfo[id].environmentName;
		var spawns = Spawns(env);
		var gm = GameManagerObject(id, spawns);
		var player = Team(gm, "Guards", true, StaticValues.royalGuardColor, spawns[0], id == 0 ? Row(Large, Small, Medium, Small) : new Spot[0]);
		var ai = new EvaluationParameters();
		float aim = Mathf.Max(1, 8 - id);
		if (id == 7)
		{
			// The witness: the advisor's team (it gets the saved upgrades too) and the source the camera shows first,
			// facing the board (the camera stands behind what it follows).
			Team(gm, "Advisors", false, StaticValues.advisorColor, spawns[1], EnemyCoins[id], ai, aim);
			gm.source_Transform = Renderer(Obj("Source", null, new Vector3(0, 0.5f, 5.5f), Vector3.one), Material("Source", StaticValues.advisorColor)).transform;
			gm.source_Transform.rotation = spawns[1].rotation;
		}
		else if (id == 8)
		{
			// The source's team (one coin, the source) and two teams that breed coins in the birth areas; each of
			// those gets a shield on the source's coin.
			gm.source_TM = Team(gm, "Source", false, StaticValues.advisorColor, spawns[1], new[] { new Spot(Large, 0, 0) }, ai, aim);
			gm.source_Transform = gm.source_TM.transform;
			Team(gm, "Goo", false, StaticValues.gooColor, spawns[2], EnemyCoins[id], ai, aim);
			Team(gm, "Rebels", false, StaticValues.enemyColor, spawns[3], EnemyCoins[id], ai, aim);
			var shield = Material("Shield", Color.white);
			gm._shields = Enumerable.Range(0, 4).Select(i => (UnityEngine.Renderer)Renderer(Obj("Shield" + i, null, Vector3.zero, Vector3.one * 1.5f), shield)).ToArray();
		}
		else Team(gm, "Rebels", false, StaticValues.enemyColor, spawns[1], EnemyCoins[id], ai, aim);
		// Level 0: the player's coins wake up shut in the crate, the crack in its front; level 1: the broken crate
		// stands behind the player's side.
		if (id == 0 || id == 1) Crate(id == 0 ? spawns[0].position : spawns[0].position + new Vector3(0, 0, -4.5f), id == 0);
		// Level 6: a block that slides across the middle (stopped and put back at game over).
		if (id == 6) Set(Solid("SlidingBlock", null, Material("Stone", Color.gray), new Vector3(-3, 0.4f, 0), new Vector3(1.5f, 0.8f, 0.6f)).AddComponent<TransformAnimation>(), "moveBy", new Vector3(6, 0, 0));
	}

	static void BuildHotseatLevel(int id)
	{
		string env = StaticValues.levelInfo[id].environmentName;
		var spawns = Spawns(env);
		var gm = GameManagerObject(id, spawns);
		// Names and colours come from the seats of the lobby (MenuManager.lobbyPlayers).
		Team(gm, "Player 1", true, StaticValues.royalGuardColor, spawns[0], new Spot[0]);
		Team(gm, "Player 2", true, StaticValues.enemyColor, spawns[1], new Spot[0]);
	}

	// The match's manager (with its music) and the level's own spawn points, where the environment has them.
	static GameManager GameManagerObject(int id, Pose[] spawns)
	{
		var gm = NewGameManager();
		gm.GetComponent<AudioSource>().loop = true;
		gm.levelId = id;
		var points = Obj("SpawnPoints", null).transform;
		for (int i = 0; i < spawns.Length; i++) gm.spawnPoints.Add(SpawnPoint("SpawnPoint" + i, points, spawns[i]));
		// Networked objects of a scene are switched on for solo play by SinglePlayer.
		Obj("SinglePlayer", null).AddComponent<SinglePlayer>().netIDs = new List<NetworkIdentity> { gm.GetComponent<NetworkIdentity>() };
		return gm;
	}

	// A team under the GameManager, standing at its spawn point, with its coins' spots (CoinPlaceHolder).
	static TeamManager Team(GameManager gm, string name, bool human, Color color, Pose spawn, Spot[] spots, EvaluationParameters ai = null, float aimStdDev = 0)
	{
		var go = Obj(name, gm.transform, typeof(NetworkIdentity));
		go.transform.position = spawn.position;
		go.transform.rotation = spawn.rotation;
		var team = go.AddComponent<TeamManager>();
		team.isPlayer = human;
		team.teamColor = color;
		// The floor's grip: a full charge slides a coin across the field, a light one a coin's width.
		team.defaultFriction = 0.2f;
		if (!human)
		{
			Set(team, "evalParams", ai);
			Set(team, "aimStdDev", aimStdDev);
			Set(team, "recursionLevels", 1);
		}
		for (int i = 0; i < spots.Length; i++)
		{
			var spot = Obj("Spot" + i, go.transform, new Vector3(spots[i].x, 0, spots[i].z), Vector3.one).AddComponent<CoinPlaceHolder>();
			spot.size = spots[i].size;
		}
		return team;
	}

	// The tutorials' crate: a box around pos (front towards +z with the crack the Basics tutorial aims at, back and
	// sides), the broken front, the pieces that fly when it breaks, the scattered pieces of a broken crate and its lid.
	static void Crate(Vector3 pos, bool withCrack)
	{
		var wood = Material("Wood", new Color(0.55f, 0.4f, 0.25f, 1));
		var root = Obj("Crate", null, pos, Vector3.one);
		var front = Solid("FrontFace", root.transform, wood, new Vector3(0, 0.5f, 2.1f), new Vector3(6.4f, 1, 0.2f));
		var broken = Solid("FrontFaceBroken", root.transform, wood, new Vector3(0, 0.5f, 2.1f), new Vector3(6.4f, 1, 0.2f));
		Solid("BackFace", root.transform, wood, new Vector3(0, 0.5f, -1.1f), new Vector3(6.4f, 1, 0.2f));
		Solid("LeftFace", root.transform, wood, new Vector3(-3.1f, 0.5f, 0.5f), new Vector3(0.2f, 1, 3.2f));
		Solid("RightFace", root.transform, wood, new Vector3(3.1f, 0.5f, 0.5f), new Vector3(0.2f, 1, 3.2f));
		var steady = Obj("PiecesSteady", root.transform);
		for (int i = 0; i < 4; i++) Solid("Piece" + i, steady.transform, wood, new Vector3(-2.4f + i * 1.6f, 0.25f, 2.4f), new Vector3(0.6f, 0.4f, 0.1f));
		var scarce = Obj("PiecesScarce", root.transform);
		for (int i = 0; i < 3; i++) Renderer(Obj("Scrap" + i, scarce.transform, new Vector3(-2 + i * 2, 0.05f, 2.6f), new Vector3(0.3f, 0.05f, 0.2f)), wood);
		var lid = Renderer(Obj("Lid", root.transform, new Vector3(0, 1.05f, 0.5f), new Vector3(6.4f, 0.1f, 3.4f)), wood);
		var crate = root.AddComponent<CrateHandler>();
		Set(crate, "frontFace", front);
		Set(crate, "frontFaceBroken", broken);
		Set(crate, "piecesSteady", steady);
		Set(crate, "piecesScarce", scarce);
		Set(crate, "lid", lid.gameObject);
		Set(crate, "explosionPos", Obj("ExplosionPos", root.transform, new Vector3(0, 0.3f, 1.8f), Vector3.one).transform);
		if (!withCrack) return;
		var crack = Renderer(Obj("Crack", root.transform, new Vector3(0, 0.4f, 1.95f), new Vector3(0.8f, 0.6f, 0.02f)), Material("Crack", StaticValues.crackColor));
		crack.enabled = false;
	}
	#endregion
}
