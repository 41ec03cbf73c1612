// Stand-in for the game's server: an in-process room server that a connection reaches by the room's
// address. Each joining player gets a room of their own, with bots in the other seats; it deals,
// plays the bots, judges each round and sends the packets that the game reads, as JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GameServer : MonoBehaviour
{
	static readonly Dictionary<string, GameServer> listening = new Dictionary<string, GameServer>();
	static readonly string[] botNames = { "Asha", "Ravi", "Meera", "Kabir" };
	const float botThinkSeconds = 2;
	/// A round starts this long after nextGameTimer has passed (twice this after the join, for the
	/// deal), so the game shows its "STARTING NEW ROUND" before the turn message.
	const float roundStartSeconds = 1;

	RoomInfo settings;
	System.Random random;
	PoliticosConfig config;
	readonly List<Connection> rooms = new List<Connection>();

	/// One player's line to their room, and the room's state. What the player sends is handled at
	/// once; what the room sends arrives on a later frame.
	public class Connection
	{
		internal GameServer server;
		internal Action<string> receive;
		internal readonly Queue<string> inbox = new Queue<string>();
		internal string id, pid;
		internal TableData table;
		internal readonly Dictionary<string, GamePlayerData> players = new Dictionary<string, GamePlayerData>();
		internal readonly Dictionary<string, Queue<int>> hands = new Dictionary<string, Queue<int>>();
		internal int state = 1, choice = -1;
		internal Coroutine play;
		internal bool closed;

		public void Send(string json) => server.Handle(this, json);
	}

	/// Starts the server for a room's settings at the room's address; the seed orders the deals and
	/// the picks made for bots and for players who ran out of time.
	public static GameServer Listen(RoomInfo settings, int seed)
	{
		if (listening.TryGetValue(settings.address, out var server))
			return server;
		server = new GameObject("GameServer " + settings.address).AddComponent<GameServer>();
		server.settings = settings;
		server.random = new System.Random(seed);
		server.config = new PoliticosConfig();
		server.config.Init();
		return listening[settings.address] = server;
	}

	public static Connection Connect(string address, Action<string> receive)
	{
		if (!listening.TryGetValue(address, out var server))
			throw new InvalidOperationException("no game server at " + address);
		return new Connection { server = server, receive = receive };
	}

	/// Sends a chat from the first bot of every open room.
	public void Chat(long chatIndex)
	{
		foreach (var room in rooms)
			room.inbox.Enqueue(JsonConvert.SerializeObject(new ChatUpdatePacket { ChatIndex = chatIndex, Pid = room.table.availableSeats[1] }));
	}

	void OnDestroy() => listening.Remove(settings.address);

	void Update()
	{
		foreach (var room in rooms.ToArray())
			while (room.inbox.Count > 0 && !room.closed)
				room.receive(room.inbox.Dequeue());
	}

	void Handle(Connection room, string json)
	{
		var packet = JObject.Parse(json);
		switch ((string)packet["PT"])
		{
			case "JR":
				rooms.Add(room);
				room.play = StartCoroutine(Play(room, packet.ToObject<JoinRoomPacket>()));
				break;
			case "SU":
				var stat = (int)packet.ToObject<StatUpdatePacket>().StatIndex;
				if (room.table.currentUserId == room.pid && room.table.statIndex == -1 && stat >= 0 && stat < 4)
					room.choice = stat;
				break;
			case "CL":
				room.closed = true;
				rooms.Remove(room);
				StopCoroutine(room.play);
				break;
		}
	}

	IEnumerator Play(Connection room, JoinRoomPacket join)
	{
		room.id = Guid.NewGuid().ToString("N");
		room.pid = join.Pid;
		var seats = new List<string> { join.Pid };
		room.players[join.Pid] = new GamePlayerData { FirstName = join.PlayerName, Avatar = join.Avatar };
		for (int seat = 1; seat < join.Seats; seat++)
		{
			seats.Add("bot" + seat);
			room.players["bot" + seat] = new GamePlayerData { FirstName = botNames[seat - 1], Avatar = "avatar" + seat, SeatIndex = seat };
		}
		var deck = config.politicos.Keys.OrderBy(k => random.Next()).ToList();
		int each = deck.Count / seats.Count;
		for (int i = 0; i < seats.Count; i++)
			room.hands[seats[i]] = new Queue<int>(deck.Skip(i * each).Take(each));
		room.table = new TableData
		{
			activeUsers = Active(room, seats), cards = new List<TableCard>(), currentUserId = seats[random.Next(seats.Count)],
			statIndex = -1, availableSeats = seats, loosers = new List<string>()
		};
		Send(room, new RoomJoinAckPacket());
		yield return new WaitForSeconds(roundStartSeconds * 2);

		while (true)
		{
			var table = room.table;
			foreach (var pid in table.activeUsers.Keys)
				table.cards.Add(new TableCard { userId = pid, card = new Card { id = room.hands[pid].Peek() } });
			table.statIndex = room.choice = -1;
			Send(room, new GameStartPacket());

			float wait = table.currentUserId == room.pid ? settings.turnTimer / 1000f : botThinkSeconds;
			for (float t = 0; t < wait && room.choice == -1; t += Time.deltaTime)
				yield return null;
			table.statIndex = room.choice != -1 ? room.choice : random.Next(4);

			var round = table.activeUsers.Keys.ToList();
			var values = round.ToDictionary(pid => pid, pid => Value(config.politicos[room.hands[pid].Peek()], table.statIndex));
			var winners = round.Where(pid => values[pid] == values.Values.Max()).ToList();
			room.state = winners.Count == 1 ? 1 : 2;
			table.noOfRoundsPlayed++;

			// The game moves the round's cards on its side, so the counts go out before they move,
			// with the players whom the move leaves without cards.
			int after(string pid) => room.hands[pid].Count - (round.Contains(pid) ? 1 : 0) + (room.state == 1 && winners[0] == pid ? table.cards.Count : 0);
			table.loosers.AddRange(seats.Where(pid => after(pid) == 0 && !table.loosers.Contains(pid)));
			Send(room, new GameEndPacket { WinnerIds = winners, WonCabinetMinister = room.state == 1 && config.politicos[room.hands[winners[0]].Peek()].cabinetMinister == "Yes" });

			foreach (var pid in round)
				room.hands[pid].Dequeue();
			if (room.state == 1)
			{
				// The winner takes their own card first, then the others' and the tie pile.
				foreach (var card in table.cards.OrderBy(c => c.userId != winners[0]))
					room.hands[winners[0]].Enqueue(card.card.id);
				table.cards.Clear();
			}
			var playing = seats.Where(pid => room.hands[pid].Count > 0).ToList();
			if (table.loosers.Contains(room.pid) || playing.Count < 2)
				yield break;

			// A tie is broken among the tied who still hold cards, or among all who do.
			var next = room.state == 2 && winners.Count(playing.Contains) > 1 ? winners.Where(playing.Contains).ToList() : playing;
			table.activeUsers = Active(room, next);
			table.currentUserId = room.state == 1 ? winners[0] : next.Contains(table.currentUserId) ? table.currentUserId : next[0];
			yield return new WaitForSeconds(settings.nextGameTimer / 1000f + roundStartSeconds);
		}
	}

	static Dictionary<string, int> Active(Connection room, List<string> pids) => pids.ToDictionary(pid => pid, pid => room.players[pid].SeatIndex);

	/// A stat's value on a card: higher wins; "N/A" attendance and a negative debates count are trumps.
	static double Value(PoliticosConfig.Politico politico, int stat)
	{
		switch (stat)
		{
			case 0: return politico.attendance == "N/A" ? double.MaxValue : Number(politico.attendance);
			case 1: return Number(politico.yearsOfService);
			case 2: return Number(politico.netWorth);
			default: return politico.debates < 0 ? double.MaxValue : politico.debates;
		}
	}

	static double Number(string text) => double.Parse(Regex.Match(text, @"\d+(\.\d+)?").Value, CultureInfo.InvariantCulture);

	void Send(Connection room, GameStatePacket packet)
	{
		foreach (var player in room.players)
			player.Value.CardCount = room.hands[player.Key].Count;
		packet.RoomId = room.id;
		packet.TableData = room.table;
		packet.Players = room.players;
		packet.Card = room.hands[room.pid].Count > 0 ? new Card { id = room.hands[room.pid].Peek() } : null;
		packet.State = room.state;
		packet.Timer = settings.turnTimer;
		room.inbox.Enqueue(JsonConvert.SerializeObject(packet));
	}
}
