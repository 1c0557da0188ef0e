/*
 * During the BG eclipse state, drives both the intensity and the color of the light from texture
 * rows scrolled by BG.time. Outside the eclipse it restores both values captured in Start.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class BlinkingLightAndColor : MonoBehaviour {
	private Light _light;
	private float _startIntensity;
	private Color _startColor;
	public Texture2D blinkTex;
	public Texture2D colorTex;

	[SerializeField] private float spet = 50;

	// Use this for initialization
	void Start () {
		_light = GetComponent<Light> ();
		_startIntensity = _light.intensity;
		_startColor = _light.color;
	}
	
	// Update is called once per frame
	void Update () {
		if (BG.GetState() == BGState.ECLIPSE ) {
			// Both textures use the same time-based index; if their widths differ, the modulo maps
			// that index to different columns.
			_light.intensity = blinkTex.GetPixel ((int)(BG.time * spet % blinkTex.width), 0).r*2;
			_light.color = colorTex.GetPixel ((int)(BG.time * spet % colorTex.width), 0)*2;
		} else {
			_light.intensity = _startIntensity;
			_light.color = _startColor;
		}
	}
}
