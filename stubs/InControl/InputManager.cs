// Stand-in for the InControl input plug-in (a device): one active device whose stick and buttons the host
// or a test sets; the virtual touch controls only keep whether they are shown.
using UnityEngine;

namespace InControl
{
	public class InputControl
	{
		/// <summary>
		/// The stand-in's own: whether the button is held down.
		/// </summary>
		public bool held;
		private int clearedFrame = -1;

		public bool IsPressed { get { return held && clearedFrame != Time.frameCount; } }

		/// <summary>
		/// Ignores the button for the rest of this frame.
		/// </summary>
		public void ClearInputState()
		{
			clearedFrame = Time.frameCount;
		}
	}

	public class TwoAxisInputControl
	{
		/// <summary>
		/// Set by the stand-in's user: where the stick is pushed, each axis in -1 to 1.
		/// </summary>
		public Vector2 Value { get; set; }

		public bool IsPressed { get { return Value.magnitude > 0; } }
	}

	public class InputDevice
	{
		public TwoAxisInputControl LeftStick { get; } = new TwoAxisInputControl();
		public InputControl Action1 { get; } = new InputControl();
		public InputControl Action2 { get; } = new InputControl();
	}

	public static class InputManager
	{
		public static InputDevice ActiveDevice { get; private set; } = new InputDevice();

		internal static void Reset()
		{
			ActiveDevice = new InputDevice();
			TouchManager.ControlsEnabled = false;
		}
	}

	public static class TouchManager
	{
		public static bool ControlsEnabled { get; set; }
	}
}
