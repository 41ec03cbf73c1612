using Karma.Metadata;
using TMPro;
using UnityEngine;
using Zenject;

/// <summary>
/// The HUD of an online game: the player's coins and trophies.
/// </summary>
public class HudPlayOnline : MonoBehaviour
{
	public TextMeshProUGUI coins;
	public TextMeshProUGUI trophies;

	private PlayerService playerService;

	[Inject]
	public void PostConstructor(PlayerService _playerService)
	{
		playerService = _playerService;
	}

	public void InitBase()
	{
		coins.SetText(playerService.GetPlayer().coins.ToString());
		trophies.SetText(playerService.GetPlayer().GetPlayerTrophies().ToString());
	}
}

/// <summary>
/// The HUD of a game in play: the prize, then the online HUD.
/// </summary>
[Element (HudPlayNow.path)]
public class HudPlayNow : HudPlayOnline
{
	public const string path = "Huds/hudPlayNow";

	public TextMeshProUGUI prize;

	public void Init(long prizeAmount)
	{
		prize.SetText(prizeAmount.ToString());
	}
}

/// <summary>
/// Shown when a game is over: the trophies and coins that it won or lost.
/// </summary>
public class OnlineLevelSummaryPopup : MonoBehaviour
{
	public TextMeshProUGUI trophies;
	public TextMeshProUGUI coins;

	public void Init(long trophiesWon, long coinsWon)
	{
		trophies.SetText(trophiesWon.ToString());
		coins.SetText(coinsWon.ToString());
	}
}
