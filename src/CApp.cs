using System.Collections.Generic;
using Karma;
using Newtonsoft.Json;
using UnityEngine;
using Zenject;

/// <summary>
/// The app's ways in: the card gallery, and a room to play in.
/// </summary>
public interface ICApp
{
	void ShowCards();
	void JoinRoom(string playerName, int seats, Constants.GAME_CATEGORY category);
}

/// <summary>
/// The app class and the start: it fills the container and registers the views; the gallery opens
/// at once, the game scene once the room acknowledges the join.
/// </summary>
public class CApp : App, ICApp
{
	public const string cardsView = "viewCardsScreen";

	private GameObject cards;

	protected override void Configure(DiContainer container)
	{
		container.BindInstance<ICApp>(this);
		Views.Register();
	}

	public void ShowCards()
	{
		CloseCards();
		GoTo(cardsView);
		var screen = (ViewCardsScreen)Show(typeof(ViewCardsScreen), cardsView, transform);
		cards = screen.gameObject;
		screen.Init();
	}

	/// <summary>
	/// The room settings of a category, from Resources/Configs/RoomConfig.
	/// </summary>
	public RoomInfo GetRoomInfo(Constants.GAME_CATEGORY category)
	{
		var json = ((TextAsset)Resources.Load("Configs/RoomConfig")).text;
		return JsonConvert.DeserializeObject<Dictionary<string, RoomInfo>>(json)[category.ToString()];
	}

	public void JoinRoom(string playerName, int seats, Constants.GAME_CATEGORY category)
	{
		container.Resolve<UserConfiguration>().playerName = playerName;
		// An open game scene reloads itself on the acknowledgement.
		if (!(current is GameScenePresenter))
			RegisterOn(this, "roomJoinAck", OnRoomJoinAck);
		container.Resolve<GameSceneController>().Join(GetRoomInfo(category), category, seats);
	}

	private void OnRoomJoinAck(object packet)
	{
		Unsubscribe("roomJoinAck", OnRoomJoinAck);
		CloseCards();
		GoTo(GameScenePresenter.view);
	}

	private void CloseCards()
	{
		if (cards != null)
			Destroy(cards);
		cards = null;
	}

	public override void OnPresenterDestroy()
	{
		container.Resolve<GameSceneController>().SendClose();
	}
}
