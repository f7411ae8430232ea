/*
 * Keeps this object's RectTransform at its parent's origin and sized to the full screen, setting
 * it at start and again every frame so that changes in screen size are followed.
 */
using UnityEngine;

public class RectReset : MonoBehaviour {
    // Use this for initialization
    private void Start() {

        RectTransform RT = gameObject.GetComponent<RectTransform>();

        RT.transform.localPosition = new Vector3(0, 0, 0);
        RT.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    // Update is called once per frame
    private void Update() {

        RectTransform RT = gameObject.GetComponent<RectTransform>();
        RT.transform.localPosition = new Vector3(0, 0, 0);
        RT.sizeDelta = new Vector2(Screen.width, Screen.height);
    }
}
