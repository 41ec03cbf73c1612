/*
 * Plays whole matches against a GameServer that deals from a fixed seed, so every name, count and
 * winner expected here holds only for that seed. World.Join starts the server with the room info,
 * joins as Neha and runs half a second. Tests then advance the engine clock and read the
 * GameScenePresenter's messages, timers, piles and markers, or resolve controller and player
 * services from the app's container. Joins in the ONLINE category count toward onlineGamesPlayed,
 * while TEST joins do not.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static Constants.GAME_CATEGORY;

public class MatchTests
{
	static string Message(GameScenePresenter scene) => scene.gameMessages.GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
	/// <summary>
	/// Passing true includes inactive cards, and Last takes the most recently added card at that
	/// seat, which is the one being played.
	/// </summary>
	static GameCard CardAt(GameScenePresenter scene, int seat) => scene.centerCards[seat].GetComponentsInChildren<GameCard>(true).Last();
	static bool Playing(string clip) => Object.FindObjectsOfType<AudioSource>().Any(s => s.clip.name == clip && s.isPlaying);

	static OnlineLevelSummaryPopup PlayToTheEnd(CApp app, int seed)
	{
		World.Join(app, ONLINE, 3, seed);
		var popup = World.Scene.levelSummaryPopup;
		// Ten-second steps capped at 100 (1000 s of game time), so a match that never ends returns
		// the hidden popup and fails in the assertions instead of looping.
		for (int i = 0; i < 100 && !popup.gameObject.activeSelf; i++)
			Engine.Run(10);
		return popup;
	}

	static StringWriter Log()
	{
		var log = new StringWriter();
		// Console.SetError swaps the process-wide error writer, so later output goes to this
		// writer. Calling Log again before a new world leaves only that run's lines to search.
		System.Console.SetError(log);
		return log;
	}

	[Fact]
	public void JoiningSeatsThePlayersAndDeals()
	{
		var app = World.Start();
		World.Join(app, ONLINE, 3, 1);
		var scene = World.Scene;
		Assert.Equal(new[] { "NEHA", "ASHA", "RAVI" }, scene.plyerNames.Take(3).Select(n => n.text));
		Assert.Equal("4", scene.cardsLeft[2].text);
		Assert.False(scene.players[3].activeSelf);
		Assert.Equal("avatar1", scene.profileFills[1].sprite.name);
		var hud = scene.GetComponentInChildren<HudPlayNow>();
		Assert.Equal(new[] { "300", "0", "0" }, new[] { hud.prize.text, hud.coins.text, hud.trophies.text });
		// The ONLINE join counts one game; the TEST join below expects the count to stay at 0.
		Assert.Equal(1, World.Resolve<UserConfiguration>(app).onlineGamesPlayed);
		Engine.Run(1);
		Assert.True(scene.deckCards.Take(3).All(d => d.transform.GetChild(0).gameObject.activeSelf));

		app = World.Start();
		World.Join(app, TEST, 2, 1);
		scene = World.Scene;
		// With two seats, the second player sits at the object named seat4 and seat1 is hidden, so
		// the seat layout depends on the seat count.
		Assert.Equal("seat4", scene.players[1].name);
		Assert.Equal("ASHA", scene.plyerNames[1].text);
		Assert.False(scene.transform.Find("seat1").gameObject.activeSelf);
		Assert.Equal(0, World.Resolve<UserConfiguration>(app).onlineGamesPlayed);
	}

	[Fact]
	public void RoundStartShowsTheTurnMyCardAndTheTimer()
	{
		World.Join(World.Start(), TEST, 2, 1);
		Engine.Run(2);
		var scene = World.Scene;
		Assert.Equal("YOUR TURN", Message(scene));
		var mine = CardAt(scene, 0);
		Assert.True(mine.front.activeSelf && mine.defaulT.All(b => b.activeSelf));
		Assert.Equal("Imran Siddiqui", mine.politicoName.text);
		Assert.False(CardAt(scene, 1).front.activeSelf);
		Assert.True(scene.timers[0].color == scene.yellow && scene.timers[0].fillAmount > 0.8f);
		Engine.Run(5.5f);
		// The timer turns orange by 5.5 s after the round starts and red by 8 s.
		Assert.True(scene.timers[0].color == scene.orange);
		Engine.Run(2.5f);
		Assert.True(scene.timers[0].color == scene.red);
	}

	[Fact]
	public void TappingAStatSendsItOnlyOnMyTurnAndOnce()
	{
		var log = Log();
		var app = World.Start();
		World.Join(app, TEST, 2, 1);
		Engine.Run(2);
		var mine = CardAt(World.Scene, 0);
		mine.OnNetWorthSelected();
		Engine.Run(0.1f);
		// Net worth is stat index 2, and the second tap logs no second stat_selected.
		Assert.Equal(2, World.Resolve<GameSceneController>(app).tableData.statIndex);
		mine.OnDebatesSelected();
		Assert.Single(log.ToString().Split("\n"), l => l.Contains("stat_selected"));

		log = Log();
		app = World.Start();
		World.Join(app, TEST, 2, 3);
		Engine.Run(2);
		// Seed 3 gives the first turn to Asha, so my card is disabled and tapping it sends
		// nothing.
		Assert.Equal("ASHA'S TURN", Message(World.Scene));
		Assert.True(CardAt(World.Scene, 0).disabled.All(b => b.activeSelf));
		CardAt(World.Scene, 0).OnAttendanceSelected();
		Assert.DoesNotContain("stat_selected", log.ToString());
	}

	[Fact]
	public void RoundEndRevealsMarksAndMovesTheCards()
	{
		World.Join(World.Start(), TEST, 2, 1);
		Engine.Run(2);
		var scene = World.Scene;
		CardAt(scene, 0).OnNetWorthSelected();
		Engine.Run(0.1f);
		Assert.Equal("YOU CHOSE <#71CCD6>'NET WORTH'</color>", Message(scene));
		Engine.Run(1.2f);
		Assert.Equal("Sunita Pillai", CardAt(scene, 1).politicoName.text);
		Engine.Run(1.5f);
		Assert.Equal("YOU WON!", Message(scene));
		Assert.True(scene.roundResultWin[0].activeSelf && scene.roundResultLose[1].activeSelf);
		Assert.True(CardAt(scene, 1).loose[2].activeSelf);
		Engine.Run(3.5f);
		Assert.Equal("STARTING NEW ROUND", Message(scene));
		// The won card moves to the winner's pile, giving 7 and 5.
		Assert.Equal(new[] { "7", "5" }, scene.cardsLeft.Take(2).Select(c => c.text));
	}

	[Fact]
	public void TieGoesToATieBreakerWhoseWinnerTakesThePile()
	{
		var app = World.Start();
		// Seed 158 deals the two players equal years served.
		World.Join(app, TEST, 2, 158);
		Engine.Run(2);
		var scene = World.Scene;
		CardAt(scene, 0).OnYearsServedSelected();
		Engine.Run(2.8f);
		Assert.Equal("NEHA AND ASHA ARE TIED!", Message(scene));
		Assert.True(scene.roundResultTie[0].activeSelf && scene.roundResultTie[1].activeSelf);
		Engine.Run(3.5f);
		Assert.Equal("TIE BREAKER", Message(scene));
		// Both piles stay at 5 because the tied cards remain on the table.
		Assert.Equal(new[] { "5", "5" }, scene.cardsLeft.Take(2).Select(c => c.text));

		Engine.Run(1);
		var controller = World.Resolve<GameSceneController>(app);
		Assert.Equal(4, controller.tableData.cards.Count);
		Assert.Equal(0, controller.GetCardsInTie());
		CardAt(scene, 0).OnNetWorthSelected();
		Engine.Run(8);
		// Each player plays one more card, leaving both at 4 with four cards on the table. The
		// winner takes all four to reach 8. The counts are sorted because the test does not fix
		// which seat wins.
		Assert.Equal(new[] { 4, 8 }, scene.cardsLeft.Take(2).Select(c => int.Parse(c.text)).OrderBy(n => n));
	}

	[Fact]
	public void ChatFromAnotherSeatPlaysItsSoundAndShakesThatSeat()
	{
		var server = World.Join(World.Start(), ONLINE, 3, 1);
		// Chat index 0 comes from another seat. Only that seat's CameraShake starts, and seat 2's
		// stays at zero.
		server.Chat(0);
		Engine.Run(0.1f);
		Assert.True(Playing("chat_wah_wah"));
		Assert.True(World.Scene.players[1].GetComponentInChildren<CameraShake>().shakeDuration > 0);
		Assert.Equal(0, World.Scene.players[2].GetComponentInChildren<CameraShake>().shakeDuration);
	}

	[Fact]
	public void EscapeClosesTheRoomAndLeavesTheScene()
	{
		var log = Log();
		var app = World.Start();
		World.Join(app, TEST, 2, 1);
		Engine.Run(2);
		Assert.True(Playing("clock_countdown_2"));
		Input.Press(KeyCode.Escape);
		Engine.Frame();
		Assert.Null(World.Scene);
		Assert.False(Playing("clock_countdown_2"));
		Assert.Contains("back_pressed", log.ToString());
		// After the room closes, a broadcast chat plays no sound and the timer picks no stat, so
		// statIndex keeps -1.
		app.BroadcastOn(app, "chatUpdated", new ChatUpdatePacket { ChatIndex = 0, Pid = "bot1" });
		Assert.False(Playing("chat_wah_wah"));
		// Past the turn timer: an open room would have picked a stat for me.
		Engine.Run(12);
		Assert.Equal(-1, World.Resolve<GameSceneController>(app).tableData.statIndex);
	}

	[Fact]
	public void WinningTheGameShowsTheSummaryAndGrantsThePrize()
	{
		var app = World.Start();
		var popup = PlayToTheEnd(app, 5);
		Assert.Equal(new[] { "30", "300" }, new[] { popup.trophies.text, popup.coins.text });
		var player = World.Resolve<PlayerService>(app).GetPlayer();
		var playerServer = World.Resolve<PlayerServerSao>(app);
		Assert.Equal(new[] { 300L, 30L, 300L, 30L }, new[] { player.coins, player.trophies, playerServer.coins, playerServer.trophies });
		Assert.Equal(1, playerServer.gamesCompleted);
	}

	[Fact]
	public void OutFirstRanksLastAndLosesTrophies()
	{
		var app = World.Start();
		var popup = PlayToTheEnd(app, 1);
		Assert.Equal(World.Resolve<PlayerService>(app).GetPlayer().Pid, World.Resolve<GameSceneController>(app).tableData.loosers[0]);
		Assert.Equal(new[] { "-10", "0" }, new[] { popup.trophies.text, popup.coins.text });
		Assert.Equal(-10, World.Resolve<PlayerServerSao>(app).trophies);
	}

	[Fact]
	public void RoomJoinAckInTheSceneReloadsIt()
	{
		var app = World.Start();
		World.Join(app, ONLINE, 3, 1);
		var first = World.Scene;
		// A second join while in the scene loads a new scene with four seats. The same deck then
		// gives each seat 3 cards.
		app.JoinRoom("Neha", 4, ONLINE);
		Engine.Run(0.5f);
		Assert.NotSame(first, World.Scene);
		Assert.Equal("MEERA", World.Scene.plyerNames[3].text);
		Assert.Equal("3", World.Scene.cardsLeft[0].text);
	}

	[Fact]
	public void PacketsCarryDistinctTagsAndShortKeys()
	{
		var packets = new GamePacket[] { new JoinRoomPacket(), new ClosePacket(), new RoomJoinAckPacket(), new GameStartPacket(), new GameEndPacket(), new StatUpdatePacket(), new ChatUpdatePacket() };
		Assert.Equal(packets.Length, packets.Select(p => p.PacketType).Distinct().Count());
		// StatUpdatePacket serializes with the short keys PT and STI only.
		Assert.Equal(JObject.Parse("{'PT':'SU','STI':2}"), JObject.Parse(JsonConvert.SerializeObject(new StatUpdatePacket { StatIndex = 2 })));
		var end = JObject.Parse(JsonConvert.SerializeObject(new GameEndPacket { WinnerIds = new System.Collections.Generic.List<string> { "a" }, WonCabinetMinister = true }));
		Assert.Equal("GE", (string)end["PT"]);
		Assert.Equal("a", (string)end["WI"][0]);
		Assert.True((bool)end["WCM"]);
	}
}
