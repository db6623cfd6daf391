using System.Collections.Generic;
using UnityEngine;

// The computer's choice of shot. For every own coin and enemy coin it tries a straight hit and a few angled ones,
// and works out with the coins' motion (launch speed from the charge, drag, floor friction, momentum passed on
// in the hit) which charge knocks the enemy off the floor, what that is worth and what the shooter risks.
public static class MoveEvaluator
{
	// A coin as the motion model sees it
	class Body
	{
		public CoinManager cM;
		public Vector3 pos;
		public float r, m, decel, drag, bounce, vMax;
		public int value;
		public bool own, enemy;
	}

	const float H = 0.01f;				// time step of the motion model
	const float MAX_RANGE = 30f;		// no edge looked for further than this
	const float MIN_COS = 0.5f;			// hits more glancing than 60 degrees are not tried
	const float INF = float.PositiveInfinity;
	static readonly float[] CUTS = { 0, 20, -20, 40, -40 };

	static EvaluationParameters p;
	static List<Body> bodies = new List<Body>();
	static List<Collider> floors = new List<Collider>();
	static List<float> floorHeights = new List<float>();

	public static Move GetBestMove(TeamManager self, List<TeamManager> opponents, int recursionLevels)
	{
		return GetBestMove(self, opponents, null, recursionLevels);
	}

	// Never null: with no shot worth taking, powerToUse is 0 (a pair of coins is still named, as a hint)
	public static Move GetBestMove(TeamManager self, List<TeamManager> opponents, EvaluationParameters parameters, int recursionLevels)
	{
		Move best = new Move();
		if (!self)
			return best;
		p = parameters != null ? parameters : new EvaluationParameters();
		Load(self, opponents);

		float bestScore = float.NegativeInfinity, nearest = INF;
		foreach (Body s in bodies)
		{
			if (!s.own)
				continue;
			foreach (Body t in bodies)
			{
				if (!t.enemy)
					continue;
				float dis = (t.pos - s.pos).XZ().magnitude;
				if (bestScore == float.NegativeInfinity && dis < nearest)
				{
					nearest = dis;
					best.coinToUse = s.cM;
					best.coinToTarget = t.cM;
					best.degreesToTurn = Turn(s.cM, (t.pos - s.pos).XZ().normalized);
				}
				foreach (float cut in CUTS)
				{
					float charge;
					Vector3 dir;
					float score = Evaluate(s, t, cut, recursionLevels, out charge, out dir);
					if (score <= bestScore)
						continue;
					bestScore = score;
					best.coinToUse = s.cM;
					best.coinToTarget = t.cM;
					best.powerToUse = charge;
					best.degreesToTurn = Turn(s.cM, dir);
				}
			}
		}
		// every shot would more likely cost a coin than win one: better not to shoot
		if (bestScore < 0)
			best.powerToUse = 0;
		bodies.Clear();
		floors.Clear();
		floorHeights.Clear();
		return best;
	}

	#region Scoring
	// The worth of shooting s at t so that t goes off at cut degrees from the straight line; -Infinity if impossible
	static float Evaluate(Body s, Body t, float cut, int levels, out float charge, out Vector3 dir)
	{
		charge = 0;
		Vector3 head = (t.pos - s.pos).XZ().normalized;
		Vector3 n = Quaternion.Euler(0, cut, 0) * head;		// where the target goes
		Vector3 contact = t.pos - n * (s.r + t.r);				// the shooter's centre at the hit
		Vector3 path = (contact - s.pos).XZ();
		float L = path.magnitude;
		dir = L > 1e-3f ? path / L : head;
		float cos = Vector3.Dot(dir, n);
		if (head == Vector3.zero || cos < MIN_COS || FirstBody(s.pos, dir, s.r, L, s, t, out _) < INF || WallDistance(s.pos, dir, s.r, L) < INF
			|| EdgeDistance(s.pos, dir, L, s.r) < INF)
			return float.NegativeInfinity;

		// the target's speed per unit of the shooter's speed at the hit
		float transfer = (1 + (s.bounce + t.bounce) / 2) * s.m / (s.m + t.m) * cos;
		float worth, edge;
		float vTarget = Knock(t, n, s, levels, out worth, out edge);
		float v0 = NeededSpeed(L, vTarget / transfer, s) * p.powerMargin;
		float score;
		if (v0 <= s.vMax)
		{
			charge = Mathf.Clamp(v0 / s.vMax, InGameInput.MIN_CHARGE_TO_FIRE, 1);
			score = worth;
		}
		else
		{
			// out of reach: push it as far as it goes towards the edge (or just nudge it)
			charge = 1;
			float progress = edge < INF ? Reach(SpeedAt(s.vMax, L, s) * transfer, t) / edge : 0.1f;
			score = p.pushWeight * t.value * Mathf.Clamp01(progress);
		}
		// glancing and long shots go wrong more often
		score *= (1 - p.cutPenalty * (1 - cos)) / (1 + p.distancePenalty * L);
		return score - Risk(s, t, dir, n, contact, cos, charge * s.vMax, L);
	}

	// The speed t needs when pushed along dir to be knocked off, or to knock an enemy further on off (levels > 0),
	// and what that earns; INF if it cannot. edge: how far t is from the edge on a free way, else INF
	static float Knock(Body t, Vector3 dir, Body shooter, int levels, out float worth, out float edge)
	{
		worth = 0;
		edge = EdgeDistance(t.pos, dir, MAX_RANGE, t.r);
		float reach = edge < INF ? edge : MAX_RANGE;
		Body next;
		float hit = FirstBody(t.pos, dir, t.r, reach, t, shooter, out next), wall = WallDistance(t.pos, dir, t.r, reach);
		if (hit >= INF && wall >= INF)
		{
			if (edge >= INF)
				return INF;
			worth = p.valueWeight * t.value;
			return NeededSpeed(edge, 0, t);
		}
		edge = INF;
		if (next == null || !next.enemy || levels <= 0 || wall < hit)
			return INF;
		// a chain: t runs into the next enemy and passes the push on
		Vector3 n2 = (next.pos - (t.pos + dir * hit)).XZ().normalized;
		float cos2 = Vector3.Dot(dir, n2);
		float w2, e2;
		float vNext = Knock(next, n2, t, levels - 1, out w2, out e2);
		if (cos2 < MIN_COS || vNext >= INF)
			return INF;
		worth = p.chainWeight * w2;
		return NeededSpeed(hit, vNext * (t.m + next.m) / ((1 + (t.bounce + next.bounce) / 2) * t.m * cos2), t);
	}

	// What the shooter risks: sliding off after the hit, or past the target if the shot misses
	static float Risk(Body s, Body t, Vector3 dir, Vector3 n, Vector3 contact, float cos, float v0, float L)
	{
		float risk = 0;
		float vHit = SpeedAt(v0, L, s);
		Vector3 after = dir * vHit - n * ((1 + (s.bounce + t.bounce) / 2) * vHit * cos * t.m / (s.m + t.m));
		float slide = Reach(after.magnitude, s);
		if (slide > 0 && EdgeDistance(contact, after.normalized, slide, s.r) < INF)
			risk += p.selfLossWeight * s.value;
		if (EdgeDistance(s.pos, dir, Reach(v0, s), s.r) < INF)
			risk += p.missRiskWeight * s.value;
		return risk;
	}
	#endregion

	#region Motion model
	// The launch speed that covers dist and still moves at vEnd then (drag, then floor friction, every step)
	static float NeededSpeed(float dist, float vEnd, Body b)
	{
		if (vEnd >= INF)
			return INF;
		float v = Mathf.Max(vEnd, 0.01f);
		for (int i = 0; dist > 0 && i < 100000; i++)
		{
			v = (v + b.decel * H) / Mathf.Max(1 - b.drag * H, 0.01f);
			dist -= v * H;
		}
		return v;
	}

	// The speed left after dist, 0 if it stops before
	static float SpeedAt(float v, float dist, Body b)
	{
		for (int i = 0; dist > 0 && v > 0 && i < 100000; i++)
		{
			dist -= v * H;
			v = v * (1 - b.drag * H) - b.decel * H;
		}
		return Mathf.Max(v, 0);
	}

	// How far it slides from speed v
	static float Reach(float v, Body b)
	{
		float x = 0;
		for (int i = 0; v > 0 && i < 100000; i++)
		{
			x += v * H;
			v = v * (1 - b.drag * H) - b.decel * H;
		}
		return x;
	}
	#endregion

	#region Board
	static void Load(TeamManager self, List<TeamManager> opponents)
	{
		bodies.Clear();
		floors.Clear();
		floorHeights.Clear();
		foreach (GameObject g in GameObject.FindGameObjectsWithTag("Floor"))
		{
			foreach (Collider c in g.GetComponents<Collider>())
			{
				if (!c.enabled)
					continue;
				floors.Add(c);
				floorHeights.Add(c.bounds.center.y);
			}
		}
		List<TeamManager> teams = new List<TeamManager>();
		if (GameManager.teams != null)
			teams.AddRange(GameManager.teams);
		if (opponents != null)
			teams.AddRange(opponents);
		teams.Add(self);
		HashSet<TeamManager> done = new HashSet<TeamManager>();
		foreach (TeamManager tM in teams)
		{
			if (!tM || !done.Add(tM))
				continue;
			foreach (CoinManager cM in tM.coins)
			{
				Rigidbody rb = cM.GetComponent<Rigidbody>();
				Collider c = cM.GetComponent<Collider>();
				if (!rb || !c || !c.enabled)
					continue;
				Vector3 scale = cM.transform.lossyScale;
				SphereCollider sc = c as SphereCollider;
				PhysicMaterial pm = c.sharedMaterial;
				bodies.Add(new Body
				{
					cM = cM,
					pos = cM.transform.position,
					r = sc ? sc.radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z)) : 0.5f * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.z)),
					m = rb.mass,
					drag = rb.drag,
					decel = (pm ? pm.dynamicFriction : 0.6f) * 9.81f,
					bounce = pm ? pm.bounciness : 0,
					vMax = cM.FirePower / rb.mass,
					value = cM.VALUE,
					own = tM == self,
					enemy = opponents != null && opponents.Contains(tM)
				});
			}
		}
	}

	// How far a coin of radius r moving along dir from from goes before touching another coin (not a or b)
	static float FirstBody(Vector3 from, Vector3 dir, float r, float maxD, Body a, Body b, out Body next)
	{
		next = null;
		float first = INF;
		foreach (Body k in bodies)
		{
			if (k == a || k == b)
				continue;
			Vector3 d = (k.pos - from).XZ();
			float along = Vector3.Dot(d, dir), rr = r + k.r, perp2 = d.sqrMagnitude - along * along;
			if (along <= 0 || perp2 >= rr * rr)
				continue;
			float at = Mathf.Max(0, along - Mathf.Sqrt(rr * rr - perp2));
			if (at < maxD && at < first)
			{
				first = at;
				next = k;
			}
		}
		return first;
	}

	// How far a coin of radius r moving along dir goes before running into something solid that is not a coin
	static float WallDistance(Vector3 from, Vector3 dir, float r, float maxD)
	{
		float first = INF;
		Vector3 side = Vector3.Cross(Vector3.up, dir) * r * 0.9f;
		foreach (Vector3 o in new Vector3[] { from, from + side, from - side })
		{
			foreach (RaycastHit hit in Physics.RaycastAll(new Ray(o, dir), maxD))
			{
				Collider c = hit.collider;
				if (c.isTrigger || c.CompareTag("Floor") || c.CompareTag("PreGameArea") || c.GetComponentInParent<CoinManager>())
					continue;
				first = Mathf.Min(first, hit.distance);
				break;
			}
		}
		return first;
	}

	// Where along dir (within maxD) the floor ends under a coin's centre, INF if it does not
	static float EdgeDistance(Vector3 from, Vector3 dir, float maxD, float r)
	{
		float step = Mathf.Max(r, 0.05f);
		for (float x = step; x < maxD + step; x += step)
		{
			if (!OverFloor(from + dir * Mathf.Min(x, maxD)))
				return x;
		}
		return INF;
	}

	static bool OverFloor(Vector3 x)
	{
		for (int i = 0; i < floors.Count; i++)
		{
			Vector3 c = floors[i].ClosestPoint(new Vector3(x.x, floorHeights[i], x.z));
			if ((c.x - x.x) * (c.x - x.x) + (c.z - x.z) * (c.z - x.z) < 1e-4f)
				return true;
		}
		return false;
	}

	// Degrees from the coin's forward to dir, positive to the right
	static float Turn(CoinManager cM, Vector3 dir)
	{
		return The_Helper.AngleSigned(cM.transform.forward.XZ().normalized, dir, Vector3.up);
	}
	#endregion
}
