using UnityEngine;

public class InputsManager : MonoBehaviour {

	/// <summary>
	/// Shows or hides InControl's on-screen joystick and buttons.
	/// </summary>
	public void SetVirtualTouchControls(bool _state) {

		InControl.TouchManager.ControlsEnabled = _state;
	}
}
