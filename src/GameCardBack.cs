/*
 * Presenter for the card-back prefab, holding only its prefab name and resource path, with no
 * behaviour of its own.
 */
using Karma;
using Karma.Metadata;
using TMPro;
using UnityEngine;

[Element ("GameCards/gameCardNewBack")]
public class GameCardBack : MVCPresenter
{
	public const string prefabName = "gameCardNewBack";
	public const string path = "GameCards/gameCardNewBack";
	
	public override void OnPresenterDestroy()
	{
		
	}
}
