// The engine's part, on a console: it makes the app, steps frames in simulated time, reads typed
// lines as the player's taps and keys, and prints what the screen shows.
using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

static class Program
{
	static CApp app;
	static GameServer server;
	/// <summary>
	/// Seed from the first argument, or 1 when none is given; Listen gets it, so the same seed
	/// repeats the same deals and bot picks.
	/// </summary>
	static int seed;

	static void Main(string[] args)
	{
		seed = args.Length > 0 ? int.Parse(args[0]) : 1;
		new GameObject("Main Camera").AddComponent<Camera>();
		app = new GameObject("app").AddComponent<CApp>();
		// One frame lets the camera and app made above start before any command is read.
		Engine.Frame();
		Console.WriteLine("commands: cards | scroll <0..1> | join <name> <seats 2-5> | test <name> | tap <stat 0-3> | chat <0-3> | escape | wait <seconds> | show | quit");
		// Reads until input ends, so a piped script needs no closing quit.
		for (string line; (line = Console.ReadLine()) != null;)
		{
			var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				continue;
			if (words[0] == "quit")
				break;
			// A failing command, such as tap with no number, prints its base exception and the
			// loop reads on.
			try
			{
				Run(words);
			}
			catch (Exception e)
			{
				Console.WriteLine("error: " + e.GetBaseException());
			}
		}
	}

	static void Run(string[] words)
	{
		switch (words[0])
		{
			case "cards":
				app.ShowCards();
				Engine.Run(0.2f);
				break;
			case "scroll":
				// 0 shows the gallery's left end and 1 its right end; the invariant culture reads
				// "0.5" the same in any locale.
				Object.FindObjectsOfType<ScrollRect>().First().horizontalNormalizedPosition = float.Parse(words[1], CultureInfo.InvariantCulture);
				break;
			case "join":
			case "test":
				var category = words[0] == "test" ? Constants.GAME_CATEGORY.TEST : Constants.GAME_CATEGORY.ONLINE;
				// A server must be listening at the room's address before the join, since Connect
				// throws when none is; for a second join Listen returns the one already there.
				server = GameServer.Listen(app.GetRoomInfo(category), seed);
				// test always seats two, the player and one bot; join takes the seat count from
				// the third word.
				app.JoinRoom(words[1], words[0] == "test" ? 2 : int.Parse(words[2]), category);
				Engine.Run(0.5f);
				break;
			case "tap":
				Tap(int.Parse(words[1]));
				Engine.Run(0.2f);
				break;
			case "chat":
				server.Chat(long.Parse(words[1]));
				Engine.Run(0.2f);
				break;
			case "escape":
				Input.Press(KeyCode.Escape);
				Engine.Frame();
				break;
			case "wait":
				Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
				break;
			case "show":
				break;
			default:
				Console.WriteLine("unknown command");
				return;
		}
		Show();
	}

	/// Taps a stat button on the player's card, which sits at seat 0; a hidden button takes no tap.
	static void Tap(int stat)
	{
		// The player's card is the last GameCard under seat 0's centre spot; Single throws unless
		// exactly one game scene exists.
		var card = Object.FindObjectsOfType<GameScenePresenter>().Single().centerCards[0].GetComponentsInChildren<GameCard>().LastOrDefault();
		if (card == null || !card.defaulT[stat].activeInHierarchy)
		{
			Console.WriteLine("(no button there)");
			return;
		}
		// Stats run 0 attendance, 1 years served, 2 net worth, 3 debates, the order the server
		// judges them in.
		new Action[] { card.OnAttendanceSelected, card.OnYearsServedSelected, card.OnNetWorthSelected, card.OnDebatesSelected }[stat]();
	}

	static void Show()
	{
		Console.WriteLine($"-- {Time.time:0.0}s");
		foreach (Transform child in app.transform)
			Show(child, "");
		foreach (var sound in Object.FindObjectsOfType<AudioSource>().Where(s => s.isPlaying))
			Console.WriteLine("sound: " + sound.clip.name);
	}

	/// Prints each shown text and marker; a gallery card shows in full only while it is full size.
	static void Show(Transform t, string path)
	{
		var go = t.gameObject;
		if (!go.activeInHierarchy)
			return;
		path += (path == "" ? "" : "/") + go.name;
		var text = go.GetComponent<TextMeshProUGUI>();
		var image = go.GetComponent<Image>();
		if (text != null && text.text != "")
			Console.WriteLine($"{path}: {text.text}");
		else if (go.name == "timer" && image.fillAmount > 0)
			Console.WriteLine($"{path}: {image.fillAmount:0.00} {Colour(image.color)}");
		else if (go.name is "front" or "back" or "won" or "lost" or "tied" || go.name.StartsWith("defaulT") || go.name.StartsWith("win") || go.name.StartsWith("loose") || go.name.StartsWith("tie"))
			Console.WriteLine(path);
		else if (go.name == "levelSummaryPopup" || go.GetComponent<CameraShake>()?.shakeDuration > 0)
			Console.WriteLine(path + (go.name == "avatar" ? ": shaking" : ":"));
		// A gallery card prints its name and scale; below scale 1 its children are skipped, so
		// only the full-size card shows its stats.
		if (go.GetComponent<GameCardLobby>() is GameCardLobby lobby)
		{
			Console.WriteLine($"{path}: {lobby.politicoName.text} scale {t.localScale.x:0.00}");
			if (t.localScale.x < 1)
				return;
		}
		foreach (Transform child in t)
			Show(child, path);
	}

	static string Colour(Color c)
	{
		var scene = Object.FindObjectsOfType<GameScenePresenter>().Single();
		// Matches exactly against the scene's three timer colours; any other colour prints
		// nothing.
		return c == scene.yellow ? "yellow" : c == scene.orange ? "orange" : c == scene.red ? "red" : "";
	}
}
