using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A connector line of the upgrade tree, drawn locked until item <c>id0</c> of <c>element</c> is
/// mastered.
/// </summary>
public class UILine : MonoBehaviour {

	public MenuElement element;
	public int id0;

	public void ToggleLock(bool locked){
		Image image = GetComponent<Image>();
		if(image)
			image.color = locked ? InfoStarManager.starLocked : InfoStarManager.starUnlocked;
	}
}
