// What the start's `show` prints of a match besides the UI: whose turn it is, the player's energy gauge and the
// camera's view, then the coins a player sees on the board: where they stand, which way they face (yaw, 0 = +z),
// where they are on the screen (pixels, for a finger) and which is selected.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public static partial class Start
{
	public static IEnumerable<string> Board()
	{
		if (!GameManager.instance || GameManager.gamePhase == GameManager.Phase.NoGame) yield break;
		var inv = CultureInfo.InvariantCulture;
		var turn = GameManager.currentTeam ? GameManager.currentTeam.name : "nobody";
		var energy = TeamManager.LOCAL_PLAYER ? TeamManager.LOCAL_PLAYER.energy : 0;
		yield return string.Format(inv, "match {0}: turn of {1}, energy {2}, camera {3}", GameManager.gamePhase, turn, energy, CameraManager.instance ? CameraManager.instance.cameraMode.ToString() : "none");
		var cam = Camera.main;
		foreach (var cM in Object.FindObjectsOfType<CoinManager>().Where(c => c.teamManager).OrderBy(c => c.teamManager.name).ThenBy(c => c.name))
		{
			var r = cM.GetComponent<Renderer>();
			if (!r || !r.enabled) continue;
			var p = cM.transform.position;
			var s = cam ? cam.WorldToScreenPoint(p) : Vector3.zero;
			bool selected = cM.teamManager.isSelected && cM.teamManager.lastSelectedCoin == cM;
			yield return string.Format(inv, "coin {0} at ({1:0.00}, {2:0.00}) facing {3:0}{4}{5}", cM.name, p.x, p.z, cM.transform.eulerAngles.y,
				s.z > 0 ? string.Format(inv, ", on screen {0:0} {1:0}", s.x, s.y) : "", selected ? " (selected)" : "");
		}
	}
}
