using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One seat of the hotseat lobby (a child of the MenuManager): its name field and colour are the
/// menu's playerName1/playerColor1 or playerName2/playerColor2, and its ready button toggles the seat's
/// ready state. The menu's Play button is enabled only when every seat is ready.
/// </summary>
public class HotseatLobbyPlayer : MonoBehaviour {

	// 0 uses the menu's first name field and colour, 1 the second.
	public int seat;
	public string defaultName;
	public Button readyButton;

	public bool isReady { get; private set; }
	public string playerName { get { InputField nameField = NameField(); return nameField && nameField.text != string.Empty ? nameField.text : defaultName; } }
	public Color playerColor { get { Image image = ColorImage(); return image ? image.color : Color.white; } }

	void Awake(){
		if(readyButton)
			readyButton.onClick.AddListener(() => ChangeReadyState(!isReady));
	}

	InputField NameField(){
		return !MenuManager.instance ? null : seat == 0 ? MenuManager.instance.playerName1 : MenuManager.instance.playerName2;
	}

	Image ColorImage(){
		return !MenuManager.instance ? null : seat == 0 ? MenuManager.instance.playerColor1 : MenuManager.instance.playerColor2;
	}

	public void ResetName(){
		InputField field = NameField();
		if(field)
			field.text = defaultName;
	}

	public void ChangeReadyState(bool ready){
		isReady = ready;
		Image readyImage = readyButton ? readyButton.GetComponent<Image>() : null;
		if(readyImage)
			readyImage.color = ready ? playerColor : Color.gray;

		if(MenuManager.instance)
			MenuManager.instance.playButton.GetComponent<Button>().interactable = MenuManager.lobbyPlayers.TrueForAll(p => p && p.isReady);
	}
}
