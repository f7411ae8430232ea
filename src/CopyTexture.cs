/*
 * Copies the source RawImage's texture onto this object's renderer material once at start.
 */
using UnityEngine;
using UnityEngine.UI;

public class CopyTexture : MonoBehaviour {
    public RawImage source;
    void Start()
    {
        GetComponent<Renderer>().material.mainTexture = source.texture;
    }

	void Update () {
	    
	}
}
