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
		// Each packet type sets its own PacketType tag in the constructor, so "SU" must stay
		// distinct from every other GamePacket tag or the two message kinds cannot be told apart.
		PacketType = "SU";
	}

	/// <summary>
	/// The JSON key is "STI", not the property name, so renaming StatIndex is safe but changing
	/// this key breaks the wire format.
	/// </summary>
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
	/// Pid travels under the key "UI".
	/// </summary>
	[JsonProperty(PropertyName="UI")]
	public string Pid { get; set; }
}
