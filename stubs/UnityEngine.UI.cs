// Stand-in for Unity's UI packages (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems):
// the graphics, the scroll view and the layout group that the scripts use.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public class UnityEvent<T>
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void AddListener(Action<T> listener) => listeners.Add(listener);
		public void Invoke(T value)
		{
			foreach (var listener in listeners.ToArray())
				listener(value);
		}
	}
}

namespace UnityEngine.EventSystems
{
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		public Color color = new Color(1, 1, 1);
	}

	public class Image : Graphic
	{
		public Sprite sprite;
		public float fillAmount = 1;
	}

	public class RectOffset
	{
		public int left, right;
	}

	/// Lays its children out side by side from its left edge (its pivot), each at its own width, and
	/// takes the width they need.
	public class HorizontalLayoutGroup : MonoBehaviour
	{
		public RectOffset padding = new RectOffset();

		void Update()
		{
			float x = padding.left;
			foreach (RectTransform child in transform)
			{
				child.localPosition = new Vector3(x + child.rect.width * child.pivot.x, 0);
				x += child.rect.width;
			}
			var rt = (RectTransform)transform;
			rt.sizeDelta = new Vector2(x + padding.right, rt.sizeDelta.y);
		}
	}

	/// Scrolls its content sideways in its viewport (both pivoted at their left edge): a normalized
	/// position of 0 shows the content's left end, 1 its right end. Each change raises onValueChanged.
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;
		public RectTransform viewport;
		public readonly Events.UnityEvent<Vector2> onValueChanged = new Events.UnityEvent<Vector2>();
		float position;

		public float horizontalNormalizedPosition
		{
			get => position;
			set
			{
				position = Mathf.Clamp01(value);
				var overflow = Mathf.Max(0, content.rect.width - viewport.rect.width);
				content.localPosition = new Vector3(-position * overflow, content.localPosition.y);
				onValueChanged.Invoke(new Vector2(position, 0));
			}
		}
	}
}
