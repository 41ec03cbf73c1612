// Stand-in for the EasyTween asset: animates its object's position, rotation and scale along curves.
using UnityEngine;

public class EasyTween : MonoBehaviour
{
	Vector3 positionTo, positionFrom, rotationTo, rotationFrom, scaleTo, scaleFrom;
	AnimationCurve positionCurve, rotationCurve, scaleCurve;
	float duration = 1;
	float elapsed = -1;

	public void SetAnimationPosition(Vector3 to, Vector3 from, AnimationCurve enter, AnimationCurve exit) { positionTo = to; positionFrom = from; positionCurve = enter; }
	public void SetAnimationRotation(Vector3 to, Vector3 from, AnimationCurve enter, AnimationCurve exit) { rotationTo = to; rotationFrom = from; rotationCurve = enter; }
	public void SetAnimationScale(Vector3 to, Vector3 from, AnimationCurve enter, AnimationCurve exit) { scaleTo = to; scaleFrom = from; scaleCurve = enter; }
	public void SetAnimatioDuration(float seconds) => duration = seconds;

	/// Moves the object from the second value of each pair to the first over the duration.
	public void OpenCloseObjectAnimation() => elapsed = 0;

	void Update()
	{
		if (elapsed < 0)
			return;
		elapsed = Mathf.Min(elapsed + Time.deltaTime, duration);
		float t = elapsed / duration;
		transform.localPosition = Vector3.LerpUnclamped(positionFrom, positionTo, positionCurve.Evaluate(t));
		transform.localEulerAngles = Vector3.LerpUnclamped(rotationFrom, rotationTo, rotationCurve.Evaluate(t));
		transform.localScale = Vector3.LerpUnclamped(scaleFrom, scaleTo, scaleCurve.Evaluate(t));
		if (elapsed >= duration)
			elapsed = -1;
	}
}
