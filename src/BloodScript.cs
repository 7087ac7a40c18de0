using System.Collections;
using UnityEngine;

/// <summary>
/// A pooled blood splash: shown where it was put, then back to the pool.
/// </summary>
public class BloodScript : MonoBehaviour {

	public float duration = 1.0f;

	public void Activate() {

		gameObject.SetActive(true);
		StartCoroutine(WaitAndReturn());
	}

	private IEnumerator WaitAndReturn() {

		yield return new WaitForSeconds(duration);
		Manager.instance.poolManager.Return(gameObject);
	}
}
