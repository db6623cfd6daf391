using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityStandardAssets.Network;

// One player in the online lobby. In the global namespace, because LobbySettingsPanel names it
// without the lobby's namespace. It carries the player's name, colour and saved upgrades into the
// match, the host's level and turn time, and the chat.
public class LobbyPlayer : NetworkLobbyPlayer
{
	// A new player takes the first colour nobody has; the colour button moves on to the next free one.
	private static readonly Color[] COLORS = new Color[]
	{
		StaticValues.royalGuardColor,
		StaticValues.enemyColor,
		StaticValues.advisorColor,
		StaticValues.gooColor,
		Color.magenta,
		Color.red
	};

	public InputField nameInput;
	public Button colorButton;
	public Button readyButton;
	public CanvasGroup readyIcon;

	[SyncVar]
	public string playerName = string.Empty;
	[SyncVar]
	public Color playerColor = Color.white;
	// XML of the owner's TeamInfo (its saved upgrades); a fresh one until the owner sends its own.
	[SyncVar]
	public string serializedLocalInfo = string.Empty;
	// Environment scene the host picked; empty until set.
	[SyncVar]
	public string levelName_Background = string.Empty;
	[SyncVar]
	public int timePerTurn;

	private bool chatConnected;

	#region Network callbacks
	public override void OnStartServer()
	{
		base.OnStartServer();
		playerName = CustomLobbyHook.DUMMY_NAMES[slot % CustomLobbyHook.DUMMY_NAMES.Length];
		playerColor = FreeColor(0);
		serializedLocalInfo = The_Helper.XmlSerializeToString(new TeamInfo());
	}

	public override void OnStartLocalPlayer()
	{
		base.OnStartLocalPlayer();
		// The owner's own save goes to the server, so its team gets its upgrades.
		CmdSetLocalInfo(The_Helper.XmlSerializeToString(SaveHelper.teamInfo));
		LobbySettingsPanel.SetHost(isServer);
		if (colorButton != null)
		{
			colorButton.onClick.AddListener(CmdColorChange);
		}
		if (readyButton != null)
		{
			readyButton.onClick.AddListener(OnReadyClicked);
		}
		ChatPanel chat = ChatPanel.instance;
		if (chat)
		{
			chat.chatInputField.interactable = true;
			chat.sendButton.onClick.AddListener(SendChat);
			chatConnected = true;
		}
	}

	public override void OnClientEnterLobby()
	{
		base.OnClientEnterLobby();
		if (LobbyPlayerList.instance)
		{
			LobbyPlayerList.instance.AddPlayer(this);
		}
		// A newcomer gets the host's current level and turn time.
		if (isServer)
		{
			LobbySettingsPanel.Refresh();
		}
		RefreshUI();
	}

	public override void OnClientReady(bool readyState)
	{
		base.OnClientReady(readyState);
		RefreshUI();
	}
	#endregion

	private void Update()
	{
		// Submit opens the chat input, and sends what was typed while it is open.
		if (!isLocalPlayer || !chatConnected || EventSystem.current == null || !Input.GetButtonDown("Submit"))
		{
			return;
		}
		if (ChatPanel.IS_TYPING)
		{
			SendChat();
			ChatPanel.Focus(false);
		}
		else
		{
			ChatPanel.Focus(true);
		}
	}

	private void OnDestroy()
	{
		// The chat's send button must not call a player that is gone.
		ChatPanel chat = ChatPanel.instance;
		if (chatConnected && chat)
		{
			chat.sendButton.onClick.RemoveListener(SendChat);
			chat.chatInputField.interactable = false;
		}
	}

	private void OnReadyClicked()
	{
		if (readyToBegin)
		{
			SendNotReadyToBeginMessage();
			return;
		}
		if (nameInput != null && nameInput.text != string.Empty && nameInput.text != playerName)
		{
			CmdNameChanged(nameInput.text);
		}
		SendReadyToBeginMessage();
	}

	private void RefreshUI()
	{
		bool editable = isLocalPlayer && !readyToBegin;
		if (nameInput != null)
		{
			// The owner's typing is kept until it is sent.
			if (!isLocalPlayer || nameInput.text == string.Empty)
			{
				nameInput.text = playerName;
			}
			nameInput.interactable = editable;
		}
		if (colorButton != null)
		{
			Image image = colorButton.GetComponent<Image>();
			if (image != null)
			{
				image.color = playerColor;
			}
			colorButton.interactable = editable;
		}
		if (readyButton != null)
		{
			readyButton.interactable = isLocalPlayer;
		}
		The_Helper.Toggle(readyIcon, readyToBegin);
	}

	private Color FreeColor(int start)
	{
		LobbyPlayer[] players = The_Helper.GetComponentsInScene<LobbyPlayer>(false);
		for (int i = 0; i < COLORS.Length; i++)
		{
			Color c = COLORS[(start + i) % COLORS.Length];
			bool taken = false;
			foreach (LobbyPlayer p in players)
			{
				taken |= p != this && p.playerColor == c;
			}
			if (!taken)
			{
				return c;
			}
		}
		return playerColor;
	}

	#region Chat
	private void SendChat()
	{
		InputField field = ChatPanel.instance.chatInputField;
		string message = field.text.Trim();
		field.text = string.Empty;
		if (message != string.Empty)
		{
			CmdSendChat(message);
		}
	}

	[Command]
	public void CmdSendChat(string message)
	{
		RpcChat(The_Helper.AddColor(playerName, playerColor) + ": " + message);
	}

	// Runs on every player's copy of this lobby player, so the line shows in every player's chat.
	[ClientRpc]
	private void RpcChat(string line)
	{
		if (ChatPanel.instance)
		{
			ChatPanel.instance.AddChatMessage(line);
		}
	}
	#endregion

	#region Commands
	[Command]
	private void CmdSetLocalInfo(string info)
	{
		serializedLocalInfo = info;
	}

	[Command]
	public void CmdNameChanged(string name)
	{
		playerName = name;
		RefreshUI();
	}

	[Command]
	public void CmdColorChange()
	{
		playerColor = FreeColor(System.Array.IndexOf(COLORS, playerColor) + 1);
		RefreshUI();
	}
	#endregion

	#region Settings
	// Sent by the host to every lobby player; the non-hosts' labels show what it picked.
	[ClientRpc]
	public void RpcChangeLevel(string environmentName)
	{
		levelName_Background = environmentName;
		if (!isServer)
		{
			LobbySettingsPanel.SetLevel(TextManager.GetString("LevelNames." + environmentName));
		}
	}

	[ClientRpc]
	public void RpcChangeTime(float seconds)
	{
		timePerTurn = Mathf.RoundToInt(seconds);
		if (!isServer)
		{
			LobbySettingsPanel.SetTime(seconds);
		}
	}
	#endregion
}
