// Stand-in for the Karma MVC framework: presenters and elements found by their attributes, app
// events, and the App, which makes the container and routes between presenters.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Karma.Metadata;
using UnityEngine;
using Zenject;

namespace Karma.Metadata
{
	public class PresenterAttribute : Attribute
	{
		public readonly string path, layout;
		public readonly ScreenOrientation orientation;
		public PresenterAttribute(string path, string layout, ScreenOrientation orientation) { this.path = path; this.layout = layout; this.orientation = orientation; }
	}

	public class ElementAttribute : Attribute
	{
		public readonly string path;
		public ElementAttribute(string path) => this.path = path;
	}
}

namespace Karma
{
	public interface IRouter
	{
		void GoTo(string path);
	}

	/// A script with app events: handlers registered on a presenter are called by a broadcast on it.
	public abstract class MVCPresenter : MonoBehaviour
	{
		readonly Dictionary<string, List<Action<object>>> handlers = new Dictionary<string, List<Action<object>>>();

		/// Called when the presenter's object is destroyed.
		public abstract void OnPresenterDestroy();

		void OnDestroy() => OnPresenterDestroy();

		public void RegisterOn(MVCPresenter target, string eventName, Action<object> handler)
		{
			if (!target.handlers.TryGetValue(eventName, out var list))
				target.handlers[eventName] = list = new List<Action<object>>();
			list.Add(handler);
		}

		public void Unsubscribe(string eventName, Action<object> handler)
		{
			if (handlers.TryGetValue(eventName, out var list))
				list.Remove(handler);
		}

		public void BroadcastOn(MVCPresenter target, string eventName, object data)
		{
			if (target.handlers.TryGetValue(eventName, out var list))
				foreach (var handler in list.ToArray())
					handler(data);
		}
	}

	public static class PresenterExtensions
	{
		/// Puts the component's object under parent, at its origin, unscaled and unturned.
		public static void ResetTransformUnder(this Component component, Transform parent)
		{
			var t = component.transform;
			t.SetParent(parent, false);
			t.localPosition = Vector3.zero;
			t.localScale = Vector3.one;
			t.localEulerAngles = Vector3.zero;
		}
	}

	/// The app: on Awake it makes the container, lets the app class configure it and binds every
	/// [Element] type to a new copy of its view. GoTo destroys the shown presenter and shows the one
	/// whose [Presenter] has the path, under the app; a path with no presenter leaves none shown.
	public abstract class App : MVCPresenter, IRouter
	{
		protected DiContainer container;
		protected MVCPresenter current { get; private set; }

		protected abstract void Configure(DiContainer container);

		void Awake()
		{
			container = new DiContainer();
			container.BindInstance<IRouter>(this);
			Configure(container);
			foreach (var type in GetType().Assembly.GetTypes())
				if (type.GetCustomAttribute<ElementAttribute>() is ElementAttribute element)
					container.Bind(type, () => Show(type, element.path, null));
		}

		public void GoTo(string path)
		{
			if (current != null)
				Destroy(current.gameObject);
			current = null;
			var type = GetType().Assembly.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<PresenterAttribute>()?.path == path);
			if (type != null)
				current = (MVCPresenter)Show(type, path, transform);
		}

		/// Loads the view at path under parent and injects its script of the given type.
		protected Component Show(Type type, string path, Transform parent)
		{
			var view = (GameObject)Resources.Load(path);
			view.transform.SetParent(parent, false);
			var script = view.GetComponent(type);
			container.Inject(script);
			return script;
		}
	}
}
