using UnityEngine;
using UnityEngine.UI;

// A connector line of the upgrade tree, drawn locked until item id0 of element is mastered.
public class UILine : MonoBehaviour {

	public MenuElement element;
	public int id0;

	public void ToggleLock(bool locked){
		Image image = GetComponent<Image>();
		if(image)
			image.color = locked ? InfoStarManager.starLocked : InfoStarManager.starUnlocked;
	}
}
