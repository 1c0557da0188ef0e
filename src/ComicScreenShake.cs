using System;

/// <summary>
/// Screen shake of a comic panel, as ComicCamera.StartViewportShake takes it: duration in seconds
/// (0 means no shake) and intensity.
/// </summary>
[Serializable]
public class ComicScreenShake {

	public float duration;
	public float intensity;

	public ComicScreenShake() {
	}

	public ComicScreenShake(float _duration, float _intensity) {
		duration = _duration;
		intensity = _intensity;
	}
}
