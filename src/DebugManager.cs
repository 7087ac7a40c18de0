/*
 * Shows a debug message on a text label and holds references for drawing a debug grid.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class DebugManager : MonoBehaviour {
	
	public TextMeshProUGUI debugLabel;

	public Transform transformDebugGroup;
	public GameObject prefabDebugGridPart;

	public Material materialDebugGrid100;
	public Material materialDebugGrid50;
	public Material materialDebugGrid25;
	
	public void DebugMessage(string _message) {
		
		debugLabel.text = _message;
	}

	public void DebugFunction() {

	}
}
