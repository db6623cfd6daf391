using UnityEngine;
using UnityEngine.UI;

// One seat of the hotseat lobby (a child of the MenuManager): seat 0 uses the menu's playerName1 and playerColor1,
// seat 1 playerName2 and playerColor2. Its ready toggle (in the scene) calls ChangeReadyState; the menu's Play
// button is enabled only when every seat is ready.
public class HotseatLobbyPlayer : MonoBehaviour {

	public int seat;
	public string defaultName;

	public bool isReady { get; private set; }
	// An empty name field plays under the seat's default name.
	public string playerName { get { InputField nameField = NameField(); return nameField && nameField.text != string.Empty ? nameField.text : defaultName; } }
	public Color playerColor { get { Image image = ColorImage(); return image ? image.color : Color.white; } }

	InputField NameField(){
		return !MenuManager.instance ? null : seat == 0 ? MenuManager.instance.playerName1 : MenuManager.instance.playerName2;
	}

	Image ColorImage(){
		return !MenuManager.instance ? null : seat == 0 ? MenuManager.instance.playerColor1 : MenuManager.instance.playerColor2;
	}

	public void ResetName(){
		InputField nameField = NameField();
		if(nameField)
			nameField.text = defaultName;
	}

	public void ChangeReadyState(bool ready){
		isReady = ready;
		// A ready seat's name is locked.
		InputField nameField = NameField();
		if(nameField)
			nameField.interactable = !ready;

		if(MenuManager.instance)
			MenuManager.instance.playButton.GetComponent<Button>().interactable = MenuManager.lobbyPlayers.TrueForAll(p => p && p.isReady);
	}
}
