using UnityEngine;
using UnityEngine.UI;

// An item's icon in a menu window (a level, an upgrade, an achievement or an info page). A click
// opens the item in the menu's preview.
[RequireComponent(typeof(Button))]
public class InfoIconManager : MonoBehaviour {

	public MenuElement element;
	public int id;

	void Awake(){
		GetComponent<Button>().onClick.AddListener(() => MenuManager.IconClicked(element, id));
	}

	// Draws the star state; a negative star count (SaveHelper's locked item) greys the icon out.
	public void Refresh(int stars, int maxStars){

		// A refreshed icon is clickable again: the menu tutorial locks the icons until the menu next refreshes them.
		GetComponent<Button>().interactable = true;

		InfoStarManager starManager = GetComponentInChildren<InfoStarManager>(true);
		if(starManager)
			starManager.Refresh(stars, maxStars, element == MenuElement.Improvements || element == MenuElement.Levels);

		Image image = GetComponent<Image>();
		if(image)
			image.color = stars < 0 ? InfoStarManager.starLocked : Color.white;
	}
}
