/*
 * Shows a "trouble" warning image, optionally with a second pixel image and an automatic hide
 * time. Show arms the timer and Update checks it. HideNow is the single place that resets all
 * state. CShrink is a coroutine that scales the panel down, then hides it and restores its scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GameHudTrouble : MonoBehaviour {
    public Image imTrouble;
    public Image imPixel;

    float timeHide;
    bool troubleBusy;
    
    void Awake() {
        HideNow();
    }

    /// <summary>
    /// A non-negative duration sets the hide time to now plus duration and shows the pixel image.
    /// The default -1 keeps any timer already running and hides the pixel.
    /// </summary>
    public void Show(float duration = -1) {
        if (duration >= 0) {
            timeHide = duration < 0 ? float.MaxValue : (Time.time + duration);
        }

        bool pixelVisible = (duration >= 0);
        if (imPixel.enabled != pixelVisible) {
            imPixel.enabled = pixelVisible;
        }

        if (!troubleBusy) {
            troubleBusy = true;
            imTrouble.enabled = true;
        }
    }

    public void Hide() {
        if (troubleBusy) {
            HideNow();
        }
    }

    void Update() {
        if (Time.time > timeHide) {
            HideNow();
        }
    }

    /// <summary>
    /// Setting timeHide to float.MaxValue stops Update from firing until Show sets a timer again.
    /// </summary>
    void HideNow() {
        imPixel.enabled = imTrouble.enabled = false;
        troubleBusy = false;
        timeHide = float.MaxValue;
    }

    /// <summary>
    /// t falls from 1 toward 0 by deltaTime/dur each frame, so the shrink lasts about dur seconds.
    /// </summary>
    public IEnumerator CShrink(float dur) {
        for (float t = 1.0f; t > 0.0f; t -= Time.deltaTime / dur) {
            transform.localScale = t * Vector3.one;
            yield return null;
        }
        HideNow();
        transform.localScale = Vector3.one;
    }
}
