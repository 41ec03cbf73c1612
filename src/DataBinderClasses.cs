/*
 * Plain data types for JSON sent to and from a game server, with no logic of their own. Every
 * packet class derives from GamePacket and sets its own PacketType code in its constructor, so a
 * new packet carries the code that tells its type apart. Newtonsoft's JsonProperty attributes give
 * each packet property a short JSON key. RoomJoinAckPacket, GameStartPacket and GameEndPacket all
 * inherit their room fields from GameStatePacket. Nested types such as TableData and
 * GamePlayerData have no attributes, so their JSON keys are their field names.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class RoomInfo
{
    public string address;
    public long entryFee;
    public long prizeAmount;
    public long trophyWins;
    public long trophyLose;
    public long trophyTie;
	public long prizeTie;
    public long turnTimer;
    public long nextGameTimer;
}

public class Card
{
    public int id;
}

public class TableCard
{
    public Card card;
    public string userId;
}

public class TableData
{
    public Dictionary<string, int> activeUsers;
    public List<TableCard> cards;
    public string currentUserId;
    public int statIndex;
    public List<string> availableSeats;
    public long noOfRoundsPlayed;
    public List<string> loosers;
}

public class StatUpdatePacket:GamePacket
{
	public StatUpdatePacket() {
		PacketType = "SU";
	}

	[JsonProperty(PropertyName = "STI")]
    public long StatIndex { get; set; }
}

public class ChatUpdatePacket:GamePacket
{
	public ChatUpdatePacket() {
		PacketType = "CU";
	}

	[JsonProperty(PropertyName="CTI")]
	public long ChatIndex { get; set; }

	/// <summary>
	/// This uses the same UI key as JoinRoomPacket.Pid, so both packets carry the id under one JSON
	/// name.
	/// </summary>
	[JsonProperty(PropertyName="UI")]
	public string Pid { get; set; }
}

public class GamePacket
{
	/// <summary>
	/// When Newtonsoft reads into a subclass, it runs the constructor first and then replaces this
	/// code with the JSON's PT value if the JSON has one.
	/// </summary>
	[JsonProperty(PropertyName = "PT")]
	public string PacketType { get; set; }
}

public class JoinRoomPacket:GamePacket
{
	public JoinRoomPacket() {
		PacketType = "JR";
	}

	[JsonProperty(PropertyName = "UI")]
	public string Pid { get; set; }

	[JsonProperty(PropertyName = "UN")]
	public string PlayerName { get; set; }

	[JsonProperty(PropertyName = "AV")]
	public string Avatar { get; set; }

	[JsonProperty(PropertyName = "NS")]
	public int Seats { get; set; }
}

public class ClosePacket:GamePacket
{
	/// <summary>
	/// This packet has no other fields, so it serializes to just the PT key.
	/// </summary>
	public ClosePacket() {
		PacketType = "CL";
	}
}

/// <summary>
/// The room's state as the server sends it: my card is my top card, state 1 a won or new round and
/// 2 a tie or its tie breaker, timer the milliseconds left of the turn.
/// </summary>
public abstract class GameStatePacket:GamePacket
{
	[JsonProperty(PropertyName = "RI")]
	public string RoomId { get; set; }

	[JsonProperty(PropertyName = "TD")]
	public TableData TableData { get; set; }

	[JsonProperty(PropertyName = "PD")]
	public Dictionary<string, GamePlayerData> Players { get; set; }

	[JsonProperty(PropertyName = "CD")]
	public Card Card { get; set; }

	[JsonProperty(PropertyName = "ST")]
	public int State { get; set; }

	[JsonProperty(PropertyName = "TI")]
	public long Timer { get; set; }
}

public class RoomJoinAckPacket:GameStatePacket
{
	/// <summary>
	/// This packet adds nothing to the inherited fields, so only the code set here tells it apart
	/// from GameStartPacket.
	/// </summary>
	public RoomJoinAckPacket() {
		PacketType = "RJA";
	}
}

public class GameStartPacket:GameStatePacket
{
	public GameStartPacket() {
		PacketType = "GS";
	}
}

public class GameEndPacket:GameStatePacket
{
	public GameEndPacket() {
		PacketType = "GE";
	}

	/// <summary>
	/// This key is only read or written for game-end packets.
	/// </summary>
	[JsonProperty(PropertyName = "WI")]
	public List<string> WinnerIds { get; set; }

	[JsonProperty(PropertyName = "WCM")]
	public bool WonCabinetMinister { get; set; }
}

public class GamePlayerData
{
	public string FirstName;
	public long CardCount;
	public string FbId;
	public string Avatar;
	public int SeatIndex;
}

public class PlayOnlineCompleteParams
{
	public string Pid;
	public string AccessToken;
	public string PlayerName;
	public string AvatarName;
	public long Trophies;
}
