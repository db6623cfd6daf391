using UnityEngine;
using UnityEngine.UI;

// A row of star images: the first stars of maxStars are lit. Used on the menu's preview
// and on the victory dialog.
public class InfoStarManager : MonoBehaviour {

	public Image[] starImages;

	// The menu's scene colours are the source; the defaults serve scenes without a menu.
	public static Color starUnlocked { get { return MenuManager.instance ? MenuManager.instance.starUnlocked : new Color(1f, 0.8f, 0.2f); } }
	public static Color starLocked { get { return MenuManager.instance ? MenuManager.instance.starLocked : Color.gray; } }

	// A negative star count is a locked item: every star shows locked. Uncoloured stars (items that
	// are not Levels or Improvements) light in white.
	public void Refresh(int stars, int maxStars = 3, bool colored = true){

		for(int i = 0; i < starImages.Length; i++){
			starImages[i].enabled = i < maxStars;
			starImages[i].color = i < stars ? (colored ? starUnlocked : Color.white) : starLocked;
		}
	}
}
