/*
 * Shows a localized "loading" label with an animated row of three dots. Whenever the object is
 * enabled, the animation restarts from zero dots. The dot count then steps every half second.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class Loading : MonoBehaviour {
    public Image backgroundImg;
    public TMP_Text lbLoading;

    float enableTime;
    int dotsCounter;
    string strLoading;

    public void UpdateText() {
        lbLoading.fontSize = TextHandler.GetFontSize("MSG_LOADING");
        lbLoading.enabled = true;
        // Before the language is known the prefix is left empty, so only the dots show.
        strLoading = !TextHandler.languageKnown ? string.Empty : TextHandler.Get("MSG_LOADING");
        SetLoadingText();
    }

    void OnEnable() {
        enableTime = Time.time;
        dotsCounter = 0;
        UpdateText();
    }

    void Update() {
        if (Time.time - enableTime >= 0.5f) {
            // The counter cycles 0, 1, 2, 3, 0.
            dotsCounter = (dotsCounter + 1) % 4;
            SetLoadingText();
            enableTime = Time.time;
        }
    }

    /// <summary>
    /// All three dot positions are always emitted; unfilled ones use a fully transparent colour
    /// tag. For example counter 1 gives one visible dot and two hidden ones, keeping the text width
    /// constant.
    /// </summary>
    void SetLoadingText() {
        string dots = string.Empty;
        for (int i = 0; i < 3; i++) {
            if (dotsCounter > i)
                dots += ".";
            else
                dots += "<color=#00000000>.</color>";
        }
        TextHandler.SetText(lbLoading, strLoading + dots);
    }
}
