// Stand-ins for the online services that the game calls: analytics (FirebaseSao), sign-in
// (FacebookSao, and the Facebook.Unity namespace), ads (AdManager) and the player server
// (PlayerServerSao). None of them reaches a network.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
}

/// Analytics stand-in: each stat goes to the log.
public class FirebaseSao
{
	public void LogStat(params string[] values) => Debug.Log("stat: " + string.Join(", ", values));
}

/// Sign-in stand-in: nobody signs in, and a profile picture is blank.
public class FacebookSao
{
	public void GetProfilePicture(string fbId, Action<Texture2D> done) => done(new Texture2D(128, 128) { name = fbId });
}

/// Ads stand-in: the game scene holds it and calls none of it.
public class AdManager
{
}

/// Player server stand-in: keeps the player's totals in memory and answers from them.
public class PlayerServerSao
{
	public long coins, trophies;
	public int gamesCompleted;

	public void GrantCoins(long amount) => coins += amount;
	public void GrantTrophies(long amount) => trophies += amount;

	public void PlayOnlineComplete(PlayOnlineCompleteParams game, Func<string, int> done)
	{
		gamesCompleted++;
		done(JsonConvert.SerializeObject(new { game.Pid, coins, trophies, gamesCompleted }));
	}
}
