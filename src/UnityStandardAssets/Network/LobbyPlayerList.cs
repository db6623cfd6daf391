/*
 * Holds the lobby's player rows under one content transform and can show a warning object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	public class LobbyPlayerList : Singleton<LobbyPlayerList>
	{
		public RectTransform playerListContentTransform;
		public GameObject warningDirectPlayServer;

		public void DisplayDirectServerWarning(bool on)
		{
			if (warningDirectPlayServer != null)
			{
				warningDirectPlayServer.SetActive(on);
			}
		}

		/// <summary>
		/// Switches the layout group's child alignment between UpperCenter and UpperLeft every
		/// frame, depending on whether the frame count is even or odd.
		/// </summary>
		private void Update()
		{
			VerticalLayoutGroup component = playerListContentTransform.GetComponent<VerticalLayoutGroup>();
			if (component)
			{
				component.childAlignment = ((Time.frameCount % 2 == 0) ? TextAnchor.UpperCenter : TextAnchor.UpperLeft);
			}
		}

		public void AddPlayer(LobbyPlayer player)
		{
			// Passing false keeps local values, so the row takes its place from the layout rather
			// than its old world position.
			player.transform.SetParent(playerListContentTransform, false);
		}
	}
}
