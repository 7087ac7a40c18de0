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
	/// Runs one command; false for quit. One with missing or wrong arguments is answered as an unknown one.
	/// </summary>
	public static bool Execute(string _command)
	{
		string line = _command.Trim();
		string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if(words.Length == 0) {
			return true;
		}
		int count = words.Length - 1;
		float[] numbers = new float[words.Length];
		bool allNumbers = true;
		for(int i = 1; i < words.Length; i++) {
			allNumbers &= float.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]);
		}
		InputDevice device = InputManager.ActiveDevice;
		switch(words[0]) {
			case "quit" when count == 0:
				return false;
			case "wait" when count == 1 && allNumbers:
				Wait(numbers[1]);
				break;
			case "touch" when (count == 2 || count == 4) && allNumbers:
				Input.SetTouches(count == 4 ? new[] { new Vector2(numbers[1], numbers[2]), new Vector2(numbers[3], numbers[4]) } : new[] { new Vector2(numbers[1], numbers[2]) });
				break;
			case "release" when count == 0:
				Input.ReleaseTouches();
				device.Action1.held = device.Action2.held = false;
				break;
			case "stick" when count == 2 && allNumbers:
				device.LeftStick.Value = new Vector2(numbers[1], numbers[2]);
				break;
			case "action1" when count == 0:
				device.Action1.held = true;
				break;
			case "action2" when count == 0:
				device.Action2.held = true;
				break;
			default:
				if(!Call(words, line.Substring(words[0].Length).Trim())) {
					Console.WriteLine("Unknown command: " + string.Join(" ", words));
				}
				break;
		}
		return true;
	}

	/// <summary>
	/// Type.Method [args]: calls that public method of the scene's component of that type, as a button would;
	/// a method whose one parameter is a string takes _rest, the rest of the line. False if there is none to call.
	/// </summary>
	private static bool Call(string[] _words, string _rest)
	{
		string[] name = _words[0].Split('.');
		Type type = typeof(Manager).Assembly.GetType(name[0]);
		Component component = type == null ? null : (Component)UnityEngine.Object.FindObjectOfType(type);
		string[] words = _words[1..];
		Predicate<MethodInfo> takesText = m => m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(string);
		MethodInfo method = component == null || name.Length != 2 ? null : Array.Find(type.GetMethods(), m => m.Name == name[1] && (m.GetParameters().Length == words.Length || words.Length > 0 && takesText(m)));
		if(method == null) {
			return false;
		}
		if(takesText(method)) {
			words = new[] { _rest };
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] arguments = new object[parameters.Length];
		try {
			for(int i = 0; i < parameters.Length; i++) {
				arguments[i] = Convert.ChangeType(words[i], parameters[i].ParameterType, CultureInfo.InvariantCulture);
			}
		} catch(Exception exception) when(exception is FormatException || exception is InvalidCastException || exception is OverflowException) {
			return false;
		}
		method.Invoke(component, arguments);
		return true;
	}
}
