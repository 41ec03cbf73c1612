using System;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
	/// <summary>
	/// Calls action after the given seconds, on a coroutine of behaviour.
	/// </summary>
	public static Coroutine Invoke(MonoBehaviour behaviour, Action action, float seconds)
	{
		return behaviour.StartCoroutine(After(action, seconds));
	}

	private static IEnumerator After(Action action, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		action();
	}

	/// <summary>
	/// A signed-in player shows their profile picture, anyone else their chosen avatar.
	/// </summary>
	public static void UpdateProfilePicture(FacebookSao facebookSao, Image image, string fbId, string avatar)
	{
		Action<Texture2D> show = tex => image.sprite = Sprite.Create(tex, new Rect(0.0f, 0.0f, tex.width, tex.height), new Vector2(0.0f, 0.0f));
		if (string.IsNullOrEmpty(fbId))
			show(Resources.Load("Avatars/" + avatar) as Texture2D);
		else
			facebookSao.GetProfilePicture(fbId, show);
	}

	/// <summary>
	/// Counts the label from one number to another over the given seconds.
	/// </summary>
	public static IEnumerator CountTicks(int from, int to, TextMeshProUGUI label, float seconds)
	{
		for (float t = 0; t < seconds; t += Time.deltaTime)
		{
			label.SetText(Mathf.RoundToInt(Mathf.Lerp(from, to, t / seconds)).ToString());
			yield return null;
		}
		label.SetText(to.ToString());
	}

	/// <summary>
	/// Fades the object's graphics to alpha over the given seconds; the object shows while it fades
	/// and hides once faded out.
	/// </summary>
	public static IEnumerator FadeTo(GameObject target, float alpha, float seconds)
	{
		target.SetActive(true);
		var graphics = target.GetComponentsInChildren<Graphic>(true);
		var from = graphics.Select(g => g.color.a).ToArray();
		for (float t = 0; ; t += Time.deltaTime)
		{
			for (int i = 0; i < graphics.Length; i++)
			{
				var color = graphics[i].color;
				color.a = Mathf.Lerp(from[i], alpha, t / seconds);
				graphics[i].color = color;
			}
			if (t >= seconds)
				break;
			yield return null;
		}
		target.SetActive(alpha > 0);
	}
}
