/*
 * Checks the card gallery and the single game card against the resources the app loads. Each test
 * calls World.Start, which resets the engine and starts a fresh app, so no state carries over
 * between tests. A test then either resolves a service from the app's container or opens the
 * gallery. It drives time with Engine.Run before reading texts, scales and marker objects.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class CardTests
{
	[Fact]
	public void SettingsAndPoliticiansLoadFromResources()
	{
		// World.Resolve reads the App's protected container field by reflection, so this is the
		// same GameConfigService instance the app's own scripts receive.
		var config = World.Resolve<GameConfigService>(World.Start());
		Assert.Equal(12, config.politicosConfig.politicos.Count);
		Assert.Equal("Arjun Mehra", config.politicosConfig.politicos[0].name);
		Assert.Equal("lvp", config.gameData.partyLogos["Lok Vikas Party"]);
		Assert.Equal("localhost:7100", config.gameData.playerServerAddress);
	}

	[Fact]
	public void GalleryShowsEachProfileAndScalesTheCardsToTheScroll()
	{
		World.Start().ShowCards();
		Engine.Run(0.2f);
		var screen = Object.FindObjectsOfType<ViewCardsScreen>().Single();
		var cards = screen.scrollView.content.GetComponentsInChildren<GameCardLobby>();
		Assert.Equal(12, cards.Length);
		Assert.Equal("1/12", screen.cardNumber.text);
		// After layout the first card is at full scale and its neighbour is at 0.75, so scale
		// depends on each card's distance from the scroll position.
		Assert.Equal(new[] { 1f, 0.75f }, cards.Take(2).Select(c => c.transform.localScale.x));

		// Designations in order: prime minister before cabinet minister before member.
		Assert.Equal("PRIME MINISTER OF INDIA", cards[0].designationCabinet.text);
		Assert.True(cards[0].politicoNameCabinet.gameObject.activeSelf && !cards[0].politicoName.gameObject.activeSelf);
		Assert.Equal("CABINET MINISTER", cards[1].designationCabinet.text);
		Assert.Equal("MEMBER OF PARLIAMENT", cards[2].designation.text);
		Assert.True(cards[2].politicoName.gameObject.activeSelf && !cards[2].politicoNameCabinet.gameObject.activeSelf);
		Assert.Equal(new[] { "N/A", "9", "3.1 Cr", "45", "2", "GRADUATE", "Rampur East", "Lok Vikas Party" },
			new[] { cards[2].attendance, cards[2].termsServed, cards[2].netWorth, cards[2].debates, cards[2].criminalCases, cards[2].education, cards[2].locationName, cards[2].partyName }.Select(t => t.text));
		Assert.Equal("N/A", cards[3].debates.text);
		Assert.Equal(320, cards[2].politicoImage.sprite.texture.height);
		Assert.Equal("lvp", cards[2].partyIcon.sprite.name);

		// Twelve cards span eleven steps of the 0–1 normalized position, so 5/11 lands on the
		// sixth card (index 5). The setter raises onValueChanged, and the test expects the counter
		// and the scales to follow without a further frame.
		screen.scrollView.horizontalNormalizedPosition = 5 / 11f;
		Assert.Equal("6/12", screen.cardNumber.text);
		Assert.Equal(1f, cards[5].transform.localScale.x, 3);
		Assert.Equal(0.75f, cards[0].transform.localScale.x, 3);
	}

	[Fact]
	public void CounterNeverPassesThePoliticianCount()
	{
		World.Start().ShowCards();
		var screen = Object.FindObjectsOfType<ViewCardsScreen>().Single();
		// A thirteenth child is added under the content, with a width of 500, so the layout group
		// widens the content on the next Update.
		var extra = new GameObject("extra");
		extra.transform.SetParent(screen.scrollView.content, false);
		((RectTransform)extra.transform).sizeDelta = new Vector2(500, 700);
		Engine.Run(0.2f);
		screen.scrollView.horizontalNormalizedPosition = 1;
		// At the far right the counter shows 12, not 13, while the total counts all 13 children of
		// the content.
		Assert.Equal("12/13", screen.cardNumber.text);
	}

	[Fact]
	public void GameCardShowsTrumpsAndItsMarkers()
	{
		var card = World.Resolve<GameCard>(World.Start());
		// With true as the second argument, the attendance stat reads TRUMP and every default
		// marker is active. Init(3) without it below leaves every disabled marker active instead.
		card.Init(2, true);
		Assert.Equal(new[] { "TRUMP", "9", "3.1 Cr", "45" }, new[] { card.attendance[0], card.yearsServed[0], card.netWorth[0], card.debates[0] }.Select(t => t.text));
		Assert.True(card.defaulT.All(b => b.activeSelf) && !card.disabled.Any(b => b.activeSelf));

		card.Init(3);
		Assert.Equal(new[] { "88%", "TRUMP" }, new[] { card.attendance[0].text, card.debates[0].text });
		Assert.True(card.disabled.All(b => b.activeSelf) && !card.defaulT.Any(b => b.activeSelf));

		card.Init(0);
		Assert.Equal("PRIME MINISTER OF INDIA", card.designationCabinet.text);
		Assert.True(card.politicoNameCabinet.gameObject.activeSelf);

		Assert.False(card.front.activeSelf);
		card.FlipOpen();
		Engine.Run(0.2f);
		// At 0.2 s the front is still hidden, and it is shown by 0.3 s, so the flip switches faces
		// between those times.
		Assert.False(card.front.activeSelf);
		Engine.Run(0.1f);
		Assert.True(card.front.activeSelf && !card.back.activeSelf);

		card.Selected(1);
		Assert.Equal(new[] { false, true, false, false }, card.defaulT.Select(b => b.activeSelf));
		card.Loose(0);
		Assert.True(card.loose[0].activeSelf && !card.disabled[0].activeSelf);
		card.Win(2);
		Assert.True(card.win[2].activeSelf);
		Engine.Run(0.2f);
		// The win marker goes off at 0.2 s and is back on by 0.8 s, when it replaces the default
		// marker for that stat.
		Assert.False(card.win[2].activeSelf);
		Engine.Run(0.6f);
		Assert.True(card.win[2].activeSelf && !card.defaulT[2].activeSelf);
		card.Tie(3);
		Engine.Run(0.8f);
		Assert.True(card.tie[3].activeSelf && !card.win[2].activeSelf);
	}
}
