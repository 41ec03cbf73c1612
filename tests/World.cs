using System.Linq;
using System.Reflection;
using Karma;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// A new engine world with the app started as the example starts it.
static class World
{
	public static CApp Start()
	{
		Engine.Reset();
		var app = new GameObject("app").AddComponent<CApp>();
		Engine.Frame();
		return app;
	}

	public static T Resolve<T>(CApp app) =>
		((DiContainer)typeof(App).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(app)).Resolve<T>();

	/// Joins a room as the example's join command does, with a server dealing from the seed.
	public static GameServer Join(CApp app, Constants.GAME_CATEGORY category, int seats, int seed)
	{
		var server = GameServer.Listen(app.GetRoomInfo(category), seed);
		app.JoinRoom("Neha", seats, category);
		Engine.Run(0.5f);
		return server;
	}

	public static GameScenePresenter Scene => UnityEngine.Object.FindObjectsOfType<GameScenePresenter>().SingleOrDefault();
}
