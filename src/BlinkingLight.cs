/*
 * During the BG eclipse state, drives the light's intensity from blinkTex's bottom row. In any
 * other state it returns the light to the intensity read in Start.
 */
using UnityEngine;

public class BlinkingLight : MonoBehaviour 
{
	private Light _light;
	private float _startIntensity;
	public Texture2D blinkTex;

	[SerializeField] private float spet = 50;

	// Use this for initialization
	void Start () 
	{
		_light = GetComponent<Light> ();
		_startIntensity = _light.intensity;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (BG.GetState() == BGState.ECLIPSE ) 
		{
			// Only the red channel is read, and doubling it keeps the intensity within 0 to 2.
			_light.intensity = blinkTex.GetPixel ((int)(BG.time * spet % blinkTex.width), 0).r*2;
		} 
		else 
		{
			_light.intensity = _startIntensity;
		}
	}
}
