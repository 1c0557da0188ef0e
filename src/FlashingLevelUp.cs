using UnityEngine;
using TMPro;

public class FlashingLevelUp : MonoBehaviour {
    private TMP_Text text;

    // Use this for initialization
    void Start () {
        text = GetComponent<TMP_Text>();
    }
    
    // Update is called once per frame
    void Update () {
        // Shown for 0.25 s of every 0.5 s, on real time, ignoring timeScale.
        text.enabled = (Time.realtimeSinceStartup % 0.5f) < 0.25f;
    }
}
