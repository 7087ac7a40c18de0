using UnityEngine;

/// <summary>
/// The laser power-up's beam, which LaserBeamScript sits on. The beam grows to its full length when it
/// comes on; a late start, for a laser that began before this player saw it, skips that much of the growing.
/// </summary>
public class FXLaserScript : MonoBehaviour {

	public GameObject beam;
	public float growTime = 0.5f;

	private float offset;

	public void SetOffset(float _offset) {

		offset = _offset;
	}

	public void Activate() {

		beam.transform.localScale = new Vector3(1.0f, Mathf.Clamp01(offset / growTime), 1.0f);
		beam.SetActive(true);
		LeanTween.scale(beam, Vector3.one, Mathf.Clamp(growTime - offset, 0.0f, growTime));
	}

	public void Deactivate() {

		LeanTween.cancel(beam);
		beam.SetActive(false);
		offset = 0;
	}
}
