/*
 * Shows or hides the panel's object, and with it its children.
 */
using UnityEngine;

public class InstructionPanel : MonoBehaviour {
    public void enablePanel() {
        gameObject.SetActive(true);
    }

    public void disablePanel() {
        gameObject.SetActive(false);
    }
}
