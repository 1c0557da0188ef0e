/*
 * Copies renderQueue onto every material of the attached renderer once, in Start.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour {
	public int renderQueue;

	void Start() {
		foreach(Material mat in GetComponent<Renderer> ().materials )
			mat.renderQueue = renderQueue;
	}
}
