// The host: does what Unity's player does for the game. Loads "Base", runs frames at a fixed step and reads one
// command a line from standard input (see README). What is shown is printed by the stand-in as it changes.
using System;
using System.Globalization;
using System.Linq;
using Lean;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Program
{
	const float Step = 1f / 30f, BetweenCommands = 0.2f;
	static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	static void Main()
	{
		Start.Register();
		SceneManager.LoadScene("Base");
		Engine.Run(BetweenCommands, Step);
		string line;
		while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#")) continue;
			Engine.Print("> " + line);
			try { Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)); }
			catch (Exception e) { Engine.Report(e is System.Reflection.TargetInvocationException t ? t.InnerException : e); }
			if (!Engine.QuitRequested) Engine.Run(BetweenCommands, Step);
		}
		if (!Engine.QuitRequested) Engine.Quit();
	}

	static void Command(string[] w)
	{
		string arg = w.Length > 1 ? w[1] : "";
		switch (w[0])
		{
			case "click":
				var button = Shown<Button>(arg);
				var toggle = Shown<Toggle>(arg);
				if (!button && !toggle) Engine.Print("no shown button " + arg);
				else if (!(button ? button.Click() : toggle.Click())) Engine.Print("button " + arg + " is disabled");
				break;
			case "key":
				if (Enum.TryParse(arg, true, out KeyCode key)) Input.PressKey(key);
				else Engine.Print("no key " + arg);
				break;
			case "button":
				try { Input.SetButton(arg, w.Length > 2 && w[2] == "down"); }
				catch (ArgumentException e) { Engine.Print(e.Message); }
				break;
			case "finger":
				Finger(w);
				break;
			case "type":
				var field = Shown<InputField>(arg);
				if (field) field.text = string.Join(" ", w.Skip(2));
				else Engine.Print("no shown input field " + arg);
				break;
			case "pick":
				var dropdown = Shown<Dropdown>(arg);
				var slider = Shown<Slider>(arg);
				if (dropdown) dropdown.value = int.Parse(w[2], Inv);
				else if (slider) slider.value = float.Parse(w[2], Inv);
				else Engine.Print("no shown dropdown or slider " + arg);
				break;
			case "remote":
				Remote(w);
				break;
			case "wait":
				Engine.Run(float.Parse(arg, Inv), Step);
				break;
			case "show":
				foreach (var shown in Engine.Describe()) Engine.Print(shown);
				foreach (var coin in Start.Board()) Engine.Print(coin);
				break;
			case "quit":
				Engine.Quit();
				break;
			default:
				Engine.Print("unknown command " + w[0]);
				break;
		}
	}

	// finger down X Y [ID], finger move X Y [ID], finger up [ID]: a finger on the screen, in pixels (id 0 unless given).
	static void Finger(string[] w)
	{
		string what = w.Length > 1 ? w[1] : "";
		if (what == "up")
		{
			LeanTouch.HostUp(w.Length > 2 ? int.Parse(w[2], Inv) : 0);
			return;
		}
		if (w.Length < 4) { Engine.Print("finger " + what + " needs X Y"); return; }
		var pos = new Vector2(float.Parse(w[2], Inv), float.Parse(w[3], Inv));
		int id = w.Length > 4 ? int.Parse(w[4], Inv) : 0;
		Input.SetMousePosition(pos);
		if (what == "down") LeanTouch.HostDown(id, pos);
		else if (what == "move") LeanTouch.HostMove(id, pos);
		else Engine.Print("finger down|move|up");
	}

	// remote ready|leave|COMMAND [ARG...]: the player who joined last from another client (the join button) readies in
	// the lobby, leaves, or sends one of its Commands (e.g. CmdOnPlayerReady, CmdAddCoin Small 0,0,4.5).
	static void Remote(string[] w)
	{
		var lobby = NetworkManager.singleton as NetworkLobbyManager;
		var player = lobby ? lobby.lobbySlots.LastOrDefault(p => p && !p.isLocalPlayer) : null;
		string what = w.Length > 1 ? w[1] : "";
		if (!player) Engine.Print("no remote player");
		else if (what == "ready") player.SendReadyToBeginMessage();
		else if (what == "leave") lobby.HostDropRemotePlayer(player);
		else if (!lobby.HostRemoteCommand(player, what, w.Skip(2).ToArray<object>())) Engine.Print("no command " + what + " with " + (w.Length - 2) + " arguments");
	}

	// The component on the shown object of that name.
	static T Shown<T>(string name) where T : Component
	{
		return Engine.AllGameObjects().Where(g => g.name == name && Engine.IsShown(g)).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c);
	}
}
