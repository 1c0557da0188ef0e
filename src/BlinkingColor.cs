/*
 * During the BG eclipse state, sets the material color every frame from a pixel in colorTex's
 * bottom row, doubled in brightness. In any other state it restores the color read in Start.
 */
using UnityEngine;

public class BlinkingColor : MonoBehaviour 
{
	private Material _mat;
	private float _startIntensity;
	private Color _startColor;
	public Texture2D blinkTex;
	public Texture2D colorTex;

	[SerializeField] private float spet = 50;

	// Use this for initialization
	void Start () 
		{
		_mat = GetComponent<Renderer> ().material;
		_startColor = _mat.color;
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (BG.GetState() == BGState.ECLIPSE ) 
		{
			// The column wraps modulo the texture width; for example, time 3.1 × spet 50 = 155,
			// and 155 % 64 gives column 27.
			_mat.color = colorTex.GetPixel ((int)(BG.time * spet % colorTex.width), 0)*2;
		} 
		else 
		{
			_mat.color = _startColor;
		}
	}
}
