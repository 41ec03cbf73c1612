/*
 * Drives one in-game politician card. Init fills both faces' text and images from the politicos
 * config entry picked by card id. Each stat row then shows its state through parallel arrays of
 * objects (default, disabled, win, loose, tie), indexed by stat. The stat buttons send a fixed
 * index to the scene controller's presenter, and Selected, Win, Loose and Tie switch rows by an
 * index passed in. PostConstructor must run before Init, because Init reads the injected config
 * service and the flip methods use the cached Animator.
 */
using Karma;
using Karma.Metadata;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Element ("GameCards/gameCardNew")]
public class GameCard : MVCPresenter
{
	public const string prefabName = "gameCardNew";
	public const string path = "GameCards/gameCardNew";
	
	private GameConfigService gameConfigService;
	private GameSceneController controller;
	
	public GameObject front;
	public GameObject back;
	
	public TextMeshProUGUI designation;
	public TextMeshProUGUI politicoName;
	public TextMeshProUGUI designationCabinet;
	public TextMeshProUGUI politicoNameCabinet;
	public Image  politicoImage;
	public Image  partyLogo;
	public TextMeshProUGUI partyName;
	public TextMeshProUGUI constituency;
	
	public TextMeshProUGUI[] attendance;
	public TextMeshProUGUI[] yearsServed;
	public TextMeshProUGUI[] netWorth;
	public TextMeshProUGUI[] debates;
	
	public GameObject[] defaulT;
	public GameObject[] disabled;
	public GameObject[] win;
	public GameObject[] loose;
	public GameObject[] tie;
	
	/// <summary>
	/// Stays -1 until Init runs, and GetCardId returns it as it is.
	/// </summary>
	private int cardId = -1;
	
	Animator animator;
	/// <summary>
	/// Zenject method injection. The card starts with its back face showing, and the Animator is
	/// cached for the flip and pulse methods.
	/// </summary>
	[Inject]
	public void PostConstructor(GameConfigService _gameConfigService, GameSceneController controller)
	{
		gameConfigService = _gameConfigService;
		this.controller = controller;
		
		front.SetActive(false);
		back.SetActive(true);
		
		animator = GetComponent<Animator>();
	}
	
	public int GetCardId()
	{
		return cardId;
	}
	
	/// <summary>
	/// Cabinet-level cards use separate name and designation labels. After either method exactly
	/// one pair of labels is active.
	/// </summary>
	public void MakeCabinetCard()
    {
		politicoName.gameObject.SetActive(false);
		designation.gameObject.SetActive(false);
		politicoNameCabinet.gameObject.SetActive(true);
		designationCabinet.gameObject.SetActive(true);
    }

	public void MakeNonCabinetCard()
    {
		politicoName.gameObject.SetActive(true);
		designation.gameObject.SetActive(true);
		politicoNameCabinet.gameObject.SetActive(false);
		designationCabinet.gameObject.SetActive(false);
	}
	
	public void Init(int _cardId, bool interactable = false)
	{
		cardId = _cardId;
		
		// cardId indexes the config's politicos collection directly, so it must be a valid
		// position.
		PoliticosConfig.Politico politico = gameConfigService.politicosConfig.politicos[cardId];
		
		politicoName.SetText(politico.name);
		politicoNameCabinet.SetText(politico.name);
		
		// If Resources.Load finds no texture, the as-cast yields null and tex.width throws. The
		// catch logs it and the text setup below still runs, but a failed avatar also skips the
		// party logo.
		try
		{
			Texture2D tex = (Resources.Load("AssetsPacked/politicosAvatar/"+politico.image) as Texture2D);

			// The sprite covers the whole texture and has a bottom-left pivot of (0,0).
			politicoImage.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f,0.0f));


			tex = (Resources.Load("AssetsPacked/partyLogos/"+gameConfigService.gameData.partyLogos[politico.party]) as Texture2D);

			partyLogo.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f,0.0f));

		}
		catch(System.Exception exception)
		{
			Debug.LogError(exception);
		}
		
		// Prime Minister is tested before the cabinet flag, so it wins when both apply. Both
		// designation labels get the text, so whichever pair is active shows it.
		if (politico.cabinetPosition == "Prime Minister of India")
        {
			designation.SetText("PRIME MINISTER OF INDIA");
			designationCabinet.SetText("PRIME MINISTER OF INDIA");
			MakeCabinetCard();
		}
        else
        {
			if (politico.cabinetMinister == "Yes")
            {
				designation.SetText("CABINET MINISTER");
				designationCabinet.SetText("CABINET MINISTER");
				MakeCabinetCard();
			}
			else
            {
				designation.SetText("MEMBER OF PARLIAMENT");
				designationCabinet.SetText("MEMBER OF PARLIAMENT");
				MakeNonCabinetCard();
			}
        }
		
		partyName.SetText(politico.party);
		constituency.SetText(politico.constituency);
		
		// Runs once per copy of the stat display. yearsServed, netWorth and debates must be at
		// least as long as attendance.
		for (int i = 0; i < attendance.Length; i++)
		{
            // An attendance of "N/A" and a negative debates count both show the TRUMP label in
            // place of a value.
            if (politico.attendance == "N/A")
            {
				attendance[i].SetText("TRUMP");
			}
            else
            {
				attendance[i].SetText(politico.attendance);
			}
			
			yearsServed[i].SetText(politico.yearsOfService);
			netWorth[i].SetText(politico.netWorth);
			
			if (politico.debates > -1)
            {
				debates[i].SetText(politico.debates.ToString());
			}
			else
            {
				debates[i].SetText("TRUMP");
			}
		}
		
		// interactable chooses default rows or disabled rows, and all result overlays are cleared.
		// The other state arrays must be at least as long as defaulT.
		for(int i = 0; i < defaulT.Length; i++)
		{
			defaulT[i].SetActive(interactable);
			disabled[i].SetActive(!interactable);
			win[i].SetActive(false);
			loose[i].SetActive(false);
			tie[i].SetActive(false);
		}
	}
	
	public void OnAttendanceSelected()
	{
		// Each stat button sends its own fixed index: attendance 0, years served 1, net worth 2,
		// debates 3.
		controller.presenter.OnSelectStat(0);
	}
	
	public void OnYearsServedSelected()
	{
		controller.presenter.OnSelectStat(1);
	}
	
	public void OnNetWorthSelected()
	{
		controller.presenter.OnSelectStat(2);
	}
	
	public void OnDebatesSelected()
	{
		controller.presenter.OnSelectStat(3);
	}
	
	public void FlipOpen()
	{
		// Layer -1 with normalized time 0 restarts the named state from its beginning. FlipOpen
		// does not swap faces itself; ShowFront does that.
		animator.Play("cardFlip", -1, 0f);
	}
	
	public void ShowFront()
	{
		front.SetActive(true);
		back.SetActive(false);
	}
	
	public void FlipClose()
	{
		animator.Play("cardFlipAlt", -1, 0f);
	}
	
	public void ButtonPulse()
	{
		animator.Play("buttonPulse", -1, 0f);
	}
	
	/// <summary>
	/// Only the chosen row shows its default object, and every other row shows disabled.
	/// </summary>
	public void Selected(int statIndex)
	{
		for(int i = 0; i < defaulT.Length; i++)
		{
			defaulT[i].SetActive(i == statIndex);
			disabled[i].SetActive(i != statIndex);
			win[i].SetActive(false);
			loose[i].SetActive(false);
			tie[i].SetActive(false);
		}
	}
	
	public void Win(int statIndex)
	{
		for(int i = 0; i < defaulT.Length; i++)
		{
			defaulT[i].SetActive(false);
			disabled[i].SetActive(i != statIndex);
			win[i].SetActive(i == statIndex);
			loose[i].SetActive(false);
			tie[i].SetActive(false);
		}
		
		// Makes the win row blink. Callbacks queued through Utils.Invoke at 0.15, 0.30, 0.45 and
		// 0.60 each swap disabled and win for statIndex; float accumulation decides whether one
		// more lands near 0.75. The callback at 0.75 turns win on however many swaps ran.
		float delay = 0.75f;
		float currentDelay = 0.15f;
		
		while(currentDelay < delay)
		{
			Utils.Invoke(this, () =>
			{
				disabled[statIndex].SetActive(!disabled[statIndex].activeSelf);
				win[statIndex].SetActive(!win[statIndex].activeSelf);
			}, currentDelay);
			
			currentDelay = currentDelay + 0.15f;
		}
		
		Utils.Invoke(this, () =>
		{
			defaulT[statIndex].SetActive(false);
			win[statIndex].SetActive(true);
		}, delay);
	}
	
	/// <summary>
	/// Unlike Win and Tie, no blink is scheduled here; the loose row is set at once.
	/// </summary>
	public void Loose(int statIndex)
	{
		for(int i = 0; i < defaulT.Length; i++)
		{
			defaulT[i].SetActive(false);
			disabled[i].SetActive(i != statIndex);
			win[i].SetActive(false);
			loose[i].SetActive(i == statIndex);
			tie[i].SetActive(false);
		}
	}
	
	public void Tie(int statIndex)
	{
		for(int i = 0; i < defaulT.Length; i++)
		{
			defaulT[i].SetActive(false);
			disabled[i].SetActive(i != statIndex);
			win[i].SetActive(false);
			loose[i].SetActive(false);
			tie[i].SetActive(i == statIndex);
		}
		
		// Uses the same blink schedule as Win, applied to the tie row, and ends with tie forced on
		// at 0.75.
		float delay = 0.75f;
		float currentDelay = 0.15f;
		
		while(currentDelay < delay)
		{
			Utils.Invoke(this, () =>
			{
				disabled[statIndex].SetActive(!disabled[statIndex].activeSelf);
				tie[statIndex].SetActive(!tie[statIndex].activeSelf);
			}, currentDelay);
			
			currentDelay = currentDelay + 0.15f;
		}
		
		Utils.Invoke(this, () =>
		{
			defaulT[statIndex].SetActive(false);
			tie[statIndex].SetActive(true);
		}, delay);
	}
	
	public override void OnPresenterDestroy()
	{
		
	}
}
