/*
 * Fills a lobby-screen politician card from the politicos config in one Init call. Each stat goes
 * into a single label, and the card also shows criminal cases and education, which the in-game
 * card lacks. PostConstructor must inject the config service before Init runs.
 */
using Karma;
using Karma.Metadata;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

[Element ("GameCards/gameCardLobby")]
public class GameCardLobby : MVCPresenter
{
	public const string prefabName = "gameCardLobby";
	public const string path = "GameCards/gameCardLobby";
	
	public TextMeshProUGUI politicoName;
	public TextMeshProUGUI designation;
	public TextMeshProUGUI designationCabinet;
	public TextMeshProUGUI politicoNameCabinet;
	public Image politicoImage;
	public Image partyIcon;
	public TextMeshProUGUI partyName;
	public TextMeshProUGUI locationName;
	public TextMeshProUGUI attendance;
	public TextMeshProUGUI netWorth;
	public TextMeshProUGUI debates;
	public TextMeshProUGUI termsServed;
	public TextMeshProUGUI criminalCases;
	public TextMeshProUGUI education;
	
	private GameConfigService gameConfigService;
	
	private int cardId = -1;

	/// <summary>
	/// Exactly one name and designation pair is active after either method; Init decides which.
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

	[Inject]
	public void PostConstructor(GameConfigService _gameConfigService)
	{
		gameConfigService = _gameConfigService;
	}
	
	public void Init(int _cardId)
	{
		cardId = _cardId;
		
		// cardId indexes the politicos collection directly and must be in range.
		PoliticosConfig.Politico politico = gameConfigService.politicosConfig.politicos[cardId];
		
		politicoName.SetText(politico.name);
		politicoNameCabinet.SetText(politico.name);
		
		// A missing texture makes tex null, so tex.width throws. The error is logged and the text
		// fields below are still filled, though a failed avatar also skips the party icon.
		try
		{
			Texture2D tex = (Resources.Load("AssetsPacked/politicosAvatar/"+politico.image) as Texture2D);

			politicoImage.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f,0.0f));


			tex = (Resources.Load("AssetsPacked/partyLogos/"+gameConfigService.gameData.partyLogos[politico.party]) as Texture2D);

			partyIcon.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f,0.0f));

		}
		catch(System.Exception exception)
		{
			Debug.LogError(exception);
		}

		// Prime Minister is checked before the cabinet flag and takes precedence. Both labels
		// receive the text.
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
		
		locationName.SetText(politico.constituency);
		// Both branches show the stored attendance string, since the first writes the same "N/A"
		// it tested for.
		if (politico.attendance == "N/A")
		{
			attendance.SetText("N/A");
		}
		else
		{
			attendance.SetText(politico.attendance);
		}
		termsServed.SetText(politico.yearsOfService);
		netWorth.SetText(politico.netWorth);
		criminalCases.SetText(politico.criminalCases.ToString());
		education.SetText(politico.educationQualification.ToUpper());
		
		// Debates below zero show as N/A here, where the in-game card shows TRUMP.
		if (politico.debates > -1)
		{
			debates.SetText(politico.debates.ToString());
		}
		else
		{
			debates.SetText("N/A");
		}
	}

	public override void OnPresenterDestroy()
	{
		
	}
}
