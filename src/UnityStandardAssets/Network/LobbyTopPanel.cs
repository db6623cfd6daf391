/*
 * Keeps the top panel's whole UI hierarchy alive across scene loads, and shows or hides the panel
 * by toggling its children and its own image.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UnityStandardAssets.Network
{
	public class LobbyTopPanel : MonoBehaviour
	{
		public bool isInGame;

		protected Image panelImage;

		protected bool isDisplayed = true;

		private void Start()
		{
			// Marking the root rather than this object keeps the whole canvas hierarchy.
			Object.DontDestroyOnLoad(transform.root.gameObject);
			panelImage = GetComponent<Image>();
		}

		public void ToggleVisibility(bool visible)
		{
			isDisplayed = visible;
			// The panel object itself stays active, so this component keeps running while hidden.
			foreach (Transform item in transform)
			{
				item.gameObject.SetActive(isDisplayed);
			}
			if (panelImage != null)
			{
				panelImage.enabled = isDisplayed;
			}
		}
	}
}
