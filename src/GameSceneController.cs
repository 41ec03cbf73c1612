/*
 * Connects the game to a room and mirrors the room's state. Join closes any earlier connection,
 * connects to the room's address and sends the join. Each incoming packet is told apart by its PT
 * field; state packets are copied into the public fields before they are broadcast on the app, so
 * listeners read fields that already match the packet. PostConstructor reads tableData.cards, so
 * it needs a packet to have arrived first.
 */
using System.Collections.Generic;
using Karma;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The game's side of a room: joins it at the room's address, sends the player's moves, and fills
/// its fields from each packet before it tells the app what came.
/// </summary>
public class GameSceneController
{
	public GameScenePresenter presenter;
	public bool pvpGame;
	public RoomInfo roomInfo;
	public TableData tableData;
	public Card card;
	public Dictionary<string, GamePlayerData> gamePlayerData;
	public int state;
	public long timer;
	public string roomId;

	private readonly MVCPresenter app;
	private readonly UserConfiguration userConfiguration;
	private Constants.GAME_CATEGORY category;
	private GameServer.Connection connection;
	private int cardsInTie;

	public GameSceneController(ICApp app, UserConfiguration userConfiguration)
	{
		// The cast gives access to BroadcastOn; it throws if the ICApp given is not an
		// MVCPresenter.
		this.app = (MVCPresenter)app;
		this.userConfiguration = userConfiguration;
	}

	public void PostConstructor(GameScenePresenter presenter)
	{
		this.presenter = presenter;
		// A scene that opens during a tie never dealt the tied cards already on the table.
		cardsInTie = tableData.cards.Count;
	}

	public void Join(RoomInfo room, Constants.GAME_CATEGORY category, int seats)
	{
		SendClose();
		roomInfo = room;
		this.category = category;
		pvpGame = category != Constants.GAME_CATEGORY.TEST;
		connection = GameServer.Connect(room.address, OnPacket);
		Send(new JoinRoomPacket {
			Pid = userConfiguration.playerId,
			PlayerName = userConfiguration.playerName,
			Avatar = userConfiguration.selectedAvatar,
			Seats = seats
		});
	}

	public void SendStatUpdate(int statIndex)
	{
		Send(new StatUpdatePacket { StatIndex = statIndex });
	}

	public void SendClose()
	{
		if (connection == null)
			return;
		Send(new ClosePacket());
		// With the connection cleared, a second SendClose returns at once instead of sending
		// another close.
		connection = null;
	}

	public Constants.GAME_CATEGORY GetGameCategory()
	{
		return category;
	}

	public int GetCardsInTie()
	{
		return cardsInTie;
	}

	private void Send(GamePacket packet)
	{
		connection.Send(JsonConvert.SerializeObject(packet));
	}

	private void OnPacket(string json)
	{
		// A packet type not listed here is dropped without effect.
		switch ((string)JObject.Parse(json)["PT"])
		{
			case "RJA":
				Fill(JsonConvert.DeserializeObject<RoomJoinAckPacket>(json), "roomJoinAck");
				break;
			case "GS":
				Fill(JsonConvert.DeserializeObject<GameStartPacket>(json), "gameStart");
				break;
			case "GE":
				Fill(JsonConvert.DeserializeObject<GameEndPacket>(json), "gameEnd");
				break;
			case "CU":
				app.BroadcastOn(app, "chatUpdated", JsonConvert.DeserializeObject<ChatUpdatePacket>(json));
				break;
		}
	}

	private void Fill(GameStatePacket packet, string eventName)
	{
		roomId = packet.RoomId;
		tableData = packet.TableData;
		gamePlayerData = packet.Players;
		card = packet.Card;
		state = packet.State;
		timer = packet.Timer;
		// The server sends the previous round's outcome as state, so a start after an outright win
		// (state 1) has no tie pile; after a tie (state 2) the count is kept.
		if (packet is GameStartPacket && state == 1)
			cardsInTie = 0;
		app.BroadcastOn(app, eventName, packet);
	}
}
