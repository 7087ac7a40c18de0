// The start: builds the scene, runs it at 30 frames a second of game time, and reads the player's commands,
// one a line, from standard input until quit or the end of input.
using System;
using System.Globalization;
using System.Reflection;
using InControl;
using UnityEngine;

public static class Host
{
	public const float FrameTime = 1f / 30f;

	public static void Main()
	{
		SceneBuilder.Build();
		EngineLoop.Step(FrameTime);
		string line;
		while((line = Console.ReadLine()) != null && Execute(line)) {
		}
	}

	/// <summary>
	/// Runs the frames of that much game time.
	/// </summary>
	public static void Wait(float _seconds)
	{
		for(int frames = (int)Math.Round(_seconds / FrameTime); frames > 0; frames--) {
			EngineLoop.Step(FrameTime);
		}
	}

	/// <summary>
	/// Runs one command; false for quit.
	/// </summary>
	public static bool Execute(string _command)
	{
		string[] words = _command.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0) {
			return true;
		}
		float[] numbers = Array.ConvertAll(words, word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float number) ? number : 0);
		InputDevice device = InputManager.ActiveDevice;
		switch(words[0]) {
			case "quit":
				return false;
			case "wait":
				Wait(numbers[1]);
				break;
			case "touch":
				Input.SetTouches(words.Length > 3 ? new[] { new Vector2(numbers[1], numbers[2]), new Vector2(numbers[3], numbers[4]) } : new[] { new Vector2(numbers[1], numbers[2]) });
				break;
			case "release":
				Input.ReleaseTouches();
				device.Action1.held = device.Action2.held = false;
				break;
			case "stick":
				device.LeftStick.Value = new Vector2(numbers[1], numbers[2]);
				break;
			case "action1":
				device.Action1.held = true;
				break;
			case "action2":
				device.Action2.held = true;
				break;
			default:
				Call(words);
				break;
		}
		return true;
	}

	/// <summary>
	/// Type.Method [args]: calls that public method of the scene's component of that type, as a button would.
	/// </summary>
	private static void Call(string[] _words)
	{
		string[] name = _words[0].Split('.');
		Type type = typeof(Manager).Assembly.GetType(name[0]);
		Component component = type == null ? null : (Component)UnityEngine.Object.FindObjectOfType(type);
		MethodInfo method = component == null || name.Length != 2 ? null : Array.Find(type.GetMethods(), m => m.Name == name[1] && m.GetParameters().Length == _words.Length - 1);
		if(method == null) {
			Console.WriteLine("Unknown command: " + string.Join(" ", _words));
			return;
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] arguments = new object[parameters.Length];
		for(int i = 0; i < parameters.Length; i++) {
			arguments[i] = Convert.ChangeType(_words[i + 1], parameters[i].ParameterType, CultureInfo.InvariantCulture);
		}
		method.Invoke(component, arguments);
	}
}
