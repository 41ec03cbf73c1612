using System;
using UnityEngine;

/// <summary>
/// The game's settings and politicians, loaded from Resources once.
/// </summary>
public class GameConfigService
{
	public readonly PoliticosConfig politicosConfig = new PoliticosConfig();
	public readonly GameData gameData = new GameData();

	public GameConfigService()
	{
		politicosConfig.Init();
		gameData.Init();
	}
}

public class UserConfiguration
{
	public int musicEnabled = 1;
	public int onlineGamesPlayed;
	public string playerId = Guid.NewGuid().ToString("N");
	public string accessToken = "";
	public string playerName = "Player";
	public string selectedAvatar = "avatar0";
}

public class Player
{
	public string Pid;
	public long coins;
	public long trophies;

	public void IncrementCoins(long amount)
	{
		coins += amount;
	}

	public void IncrementTrophies(long amount)
	{
		trophies += amount;
	}

	public long GetPlayerTrophies()
	{
		return trophies;
	}
}

public class PlayerService
{
	private readonly Player player;

	public PlayerService(UserConfiguration userConfiguration)
	{
		player = new Player { Pid = userConfiguration.playerId };
	}

	public Player GetPlayer()
	{
		return player;
	}
}

/// <summary>
/// Popups open over the scene that the game controller drives.
/// </summary>
public class PopupService
{
	public Transform uiCanvas;

	public void InitUICanvas(GameSceneController controller)
	{
		uiCanvas = controller.presenter.transform;
	}
}

public enum GameState { MENU, GAME }

public class StateMachine
{
	public GameState currentState { get; private set; }

	public void SetCurrentState(GameState state)
	{
		currentState = state;
	}
}

public static class Constants
{
	/// <summary>
	/// TEST is a two-seat game against one bot; ONLINE seats two to five players.
	/// </summary>
	public enum GAME_CATEGORY { TEST, ONLINE }
}
