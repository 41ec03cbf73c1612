using Karma;
using UnityEngine;

/// <summary>
/// A presenter that draws on its own canvas: at start the canvas gets the main camera.
/// </summary>
public abstract class CameraAutoAssigner : MVCPresenter
{
	protected virtual void Start()
	{
		var canvas = GetComponent<Canvas>();
		if (canvas != null)
			canvas.worldCamera = Camera.main;
	}
}

/// <summary>
/// Shakes its object about where it rests, shakeAmount far, while shakeDuration lasts.
/// </summary>
public class CameraShake : MonoBehaviour
{
	public float shakeAmount;
	public float shakeDuration;

	private Vector3 rest;

	void Start()
	{
		rest = transform.localPosition;
	}

	void Update()
	{
		if (shakeDuration > 0)
		{
			transform.localPosition = rest + new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f)) * shakeAmount;
			shakeDuration -= Time.deltaTime;
		}
		else
		{
			transform.localPosition = rest;
		}
	}
}
