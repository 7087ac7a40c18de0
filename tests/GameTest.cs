using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Prime31;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Boots the scene that host/ builds, on a PlayerPrefs file of the test's own, and drives it as the host does.
/// </summary>
public abstract class GameTest : IDisposable
{
	private readonly string dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid());

	protected GameTest()
	{
		Boot();
	}

	/// <summary>
	/// Starts the game again on the same PlayerPrefs file; _beforeStart runs on the cleared engine.
	/// </summary>
	protected void Boot(Action _beforeStart = null)
	{
		EngineLoop.Reset();
		Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", dataPath);
		if(_beforeStart != null) {
			_beforeStart();
		}
		SceneBuilder.Build();
		EngineLoop.Step(Host.FrameTime);
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		Directory.Delete(dataPath, true);
	}

	protected static Manager Game { get { return Manager.instance; } }

	protected static void Run(params string[] _commands)
	{
		foreach(string command in _commands) {
			Host.Execute(command);
		}
	}

	protected static Player Local { get { return Game.gameManager.localPlayer; } }

	protected static Transform Swimmers { get { return GameObject.Find("Game Area/Swimmers").transform; } }

	protected static Transform Powerups { get { return GameObject.Find("Game Area/Powerups").transform; } }

	/// <summary>
	/// The main menu's play: a room is joined and the local player spawns on the next frame.
	/// </summary>
	protected static void Join()
	{
		Run("UIManager.Play", "wait 0.1");
	}

	/// <summary>
	/// Puts a swimmer where the local fish is; the next frame it is eaten.
	/// </summary>
	protected static Transform FeedSwimmer(int _size = 1)
	{
		Transform swimmer = Swimmers.GetChild(0);
		swimmer.GetComponent<EatableScript>().size = _size;
		swimmer.position = Local.playerTransform.position;
		Run("wait 0.04");
		return swimmer;
	}

	protected static List<string> Events { get { return FlurryAnalytics.events.Select(loggedEvent => loggedEvent.name).ToList(); } }

	protected static string Label(string _path)
	{
		return GameObject.Find(_path).GetComponent<TextMeshProUGUI>().text;
	}

	/// <summary>
	/// A field of the game's own that no other class reads, whatever its visibility.
	/// </summary>
	protected static T Field<T>(object _owner, string _name)
	{
		return (T)_owner.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(_owner);
	}
}
