/*
 * Stretches this object's x scale to the watched TextMesh's character count, recomputing only when
 * its text changes.
 */
using UnityEngine;

public class TextMeshBackground : MonoBehaviour
{
    public TextMesh textMesh;
    public string lastText;

    private static readonly float SCALE_BASE = 6f;

    void Start()
    {
    }

    void Update()
    {
        if (lastText == textMesh.text)
        {
            return;
        }
        else
        {
            lastText = textMesh.text;

            Vector3 newScale = transform.localScale;
            // Example: 4 characters give x scale 24.
            newScale.x = lastText.Length * SCALE_BASE;
            transform.localScale = newScale;
        }
    }
}
