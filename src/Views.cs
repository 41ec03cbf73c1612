/*
 * Builds each view in code and registers a builder for it with Resources under its path. Node
 * makes a sized object under a parent. Bind fills, by reflection, the public object, text and
 * image fields of a script that are still empty. Gallery, Card and Scene build the larger views
 * and set the fields whose layout matters, then leave the rest to Bind, so anything set before
 * Bind is kept.
 */
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The plainest working form of each prefab that a script loads or sits in, built in code and
/// registered under its path: only the objects that the scripts look up or bind.
/// </summary>
public static class Views
{
	public static void Register()
	{
		// These must be registered before anything loads by these paths; CApp.Configure calls
		// Register.
		Resources.Register(CApp.cardsView, Gallery);
		Resources.Register(GameCardLobby.path, () => Bind(Node<GameCardLobby>(GameCardLobby.prefabName, null, 500, 700)).gameObject);
		Resources.Register(GameCard.path, Card);
		Resources.Register(GameCardBack.path, () => Node<GameCardBack>(GameCardBack.prefabName, null, 250, 350).gameObject.AddComponent<EasyTween>().gameObject);
		Resources.Register(HudPlayNow.path, () => Bind(Node<HudPlayNow>("hudPlayNow", null, 1920, 120)).gameObject);
		Resources.Register(GameScenePresenter.view, Scene);
	}

	private static GameObject Node(string name, Transform parent, float width = 100, float height = 100)
	{
		var node = new GameObject(name);
		// A null parent leaves the node at the root; false keeps the local position and scale as
		// given.
		node.transform.SetParent(parent, false);
		((RectTransform)node.transform).sizeDelta = new Vector2(width, height);
		return node;
	}

	private static T Node<T>(string name, Transform parent, float width = 100, float height = 100) where T : Component
	{
		return Node(name, parent, width, height).AddComponent<T>();
	}

	/// <summary>
	/// Gives each empty object, text or image field of the script, and each empty slot of such an
	/// array, an object of its own under parent, named after the field, as the prefab's inspector does.
	/// </summary>
	private static T Bind<T>(T script, Transform parent = null) where T : Component
	{
		foreach (var field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// An array field is judged by its element type, so GameObject[] and TextMeshProUGUI[]
			// both qualify.
			var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
			// Fields of other types, such as Color or AnimationCurve, are left as they are.
			if (type != typeof(GameObject) && !type.IsSubclassOf(typeof(Component)))
				continue;
			// A GameObject field gets the new node itself, and a component field gets a new node
			// carrying that component; nodes go under parent, or under the script's own object
			// when none is given.
			Func<string, object> make = name => type == typeof(GameObject) ? Node(name, parent ?? script.transform) : (object)Node(name, parent ?? script.transform).AddComponent(type);
			// An existing array keeps its length and only its null slots are filled, named field
			// plus index: defaulT of four slots becomes defaulT0 to defaulT3.
			if (field.GetValue(script) is Array array)
			{
				for (int i = 0; i < array.Length; i++)
					array.SetValue(array.GetValue(i) ?? make(field.Name + i), i);
			}
			else if (field.GetValue(script) == null)
			{
				// Only a null field is filled, so fields that Gallery, Card or Scene set
				// beforehand stay as built.
				field.SetValue(script, make(field.Name));
			}
		}
		return script;
	}

	private static GameObject Gallery()
	{
		var screen = Node<ViewCardsScreen>(CApp.cardsView, null, 1080, 1920);
		var scroll = screen.scrollView = Node<ScrollRect>("scrollView", screen.transform, 1080, 800);
		scroll.viewport = (RectTransform)Node("viewport", scroll.transform, 1080, 800).transform;
		// Content starts zero wide; with both pivots at the left middle it grows rightward from
		// the viewport's left edge as the layout adds cards.
		scroll.content = (RectTransform)Node<HorizontalLayoutGroup>("content", scroll.viewport, 0, 800).transform;
		scroll.viewport.pivot = scroll.content.pivot = new Vector2(0, 0.5f);
		scroll.onValueChanged.AddListener(screen.OnScrollChanged);
		screen.cardNumber = Node<TextMeshProUGUI>("cardNumber", screen.transform);
		// Both keys lie on y = x with tangent 1, so the curve is the straight line: 0.5 maps to
		// 0.5.
		screen.curve = new AnimationCurve(new Keyframe(0, 0) { outTangent = 1 }, new Keyframe(1, 1) { inTangent = 1 });
		return screen.gameObject;
	}

	private static GameObject Card()
	{
		var card = Node<GameCard>(GameCard.prefabName, null, 500, 700);
		card.front = Node("front", card.transform);
		card.back = Node("back", card.transform);
		// One text slot per stat, but four button slots each for defaulT, disabled, win, loose and
		// tie, one per stat index 0 to 3.
		card.attendance = new TextMeshProUGUI[1];
		card.yearsServed = new TextMeshProUGUI[1];
		card.netWorth = new TextMeshProUGUI[1];
		card.debates = new TextMeshProUGUI[1];
		card.defaulT = new GameObject[4];
		card.disabled = new GameObject[4];
		card.win = new GameObject[4];
		card.loose = new GameObject[4];
		card.tie = new GameObject[4];
		var animator = card.gameObject.AddComponent<Animator>();
		var flip = new AnimationClip { name = "cardFlip", length = 0.5f };
		// The flip lasts 0.5 s and calls ShowFront halfway through, at 0.25 s.
		flip.events.Add(new AnimationEvent { time = 0.25f, functionName = "ShowFront" });
		animator.clips.Add(flip);
		animator.clips.Add(new AnimationClip { name = "cardFlipAlt", length = 0.5f });
		animator.clips.Add(new AnimationClip { name = "buttonPulse", length = 0.4f });
		// Bind puts the stat texts and buttons under front, so they hide whenever front is hidden.
		return Bind(card, card.front.transform).gameObject;
	}

	private static GameObject Scene()
	{
		var scene = Node<GameScenePresenter>(GameScenePresenter.view, null, 1920, 1080);
		scene.gameObject.AddComponent<Canvas>();
		scene.yellow = new Color(1, 0.85f, 0);
		scene.orange = new Color(1, 0.5f, 0);
		scene.red = new Color(0.9f, 0.1f, 0.1f);
		Node("hudInsert", scene.transform, 1920, 120);
		for (int i = 0; i < GameScenePresenter.MAX_PLAYERS; i++)
		{
			// Seats go round the table from the bottom, where the player sits.
			float angle = -Mathf.PI / 2 + i * 2 * Mathf.PI / GameScenePresenter.MAX_PLAYERS;
			var at = new Vector3(Mathf.Cos(angle) * 750, Mathf.Sin(angle) * 400);
			var seat = (scene.players[i] = Node("seat" + i, scene.transform)).transform;
			seat.localPosition = at;
			var avatar = Node<CameraShake>("avatar", seat).transform;
			scene.profileFills[i] = Node<Image>("picture", avatar);
			scene.timers[i] = Node<Image>("timer", avatar);
			scene.plyerNames[i] = Node<TextMeshProUGUI>("name", avatar);
			var counter = Node<Animator>("counter", avatar);
			counter.clips.Add(new AnimationClip { name = "counterPulse", length = 0.5f });
			scene.cardsLeft[i] = Node<TextMeshProUGUI>("cardsLeft", counter.transform);
			scene.deckCards[i] = Node("deck", seat);
			// Five deck cards start hidden.
			for (int k = 0; k < 5; k++)
				Node("deckCard" + k, scene.deckCards[i].transform).SetActive(false);
			scene.roundResult[i] = Node("roundResult", seat);
			// The result marker stays hidden until a round ends.
			scene.roundResult[i].SetActive(false);
			scene.roundResultWin[i] = Node("won", scene.roundResult[i].transform);
			scene.roundResultLose[i] = Node("lost", scene.roundResult[i].transform);
			scene.roundResultTie[i] = Node("tied", scene.roundResult[i].transform);
			scene.centerCards[i] = Node("center" + i, scene.transform);
			// Each centre spot lies 45% of the way from the table's middle to its seat, shrunk to
			// 0.6; seat 0's spot is at (0, -180).
			scene.centerCards[i].transform.localPosition = at * 0.45f;
			scene.centerCards[i].transform.localScale = Vector3.one * 0.6f;
		}
		scene.gameMessages = Node("gameMessages", scene.transform);
		scene.gameMessages2 = Node("gameMessages2", scene.transform);
		Node<TextMeshProUGUI>("message", scene.gameMessages.transform);
		Node<TextMeshProUGUI>("message", scene.gameMessages2.transform);
		scene.levelSummaryPopup = Bind(Node<OnlineLevelSummaryPopup>("levelSummaryPopup", scene.transform));
		// The summary popup is bound first and then hidden until a game ends.
		scene.levelSummaryPopup.gameObject.SetActive(false);
		// Bind runs last so that only the scene fields still null get objects of their own.
		return Bind(scene).gameObject;
	}
}
