/*
 * Makes a child object named "body" pulse in transparency. Each frame it looks for that child
 * until one exists. Once found, it switches the child renderer's material to a premultiplied-alpha
 * transparent setup. From then on it drives only the alpha of the colour with a sine wave.
 */
using UnityEngine;

public class AlphaFade : MonoBehaviour
{

    private Material material;
    private Color color;
    public float fadeRate = 2F;

    // Use this for initialization
    void Start ()
	{
	}

    void Update()
    {
        // The material is resolved lazily, so the child may appear after this component starts;
        // until then each Update does nothing but the search.
        if (material == null)
        {

            Transform body = transform.FindChild("body");
            if (body == null)
            {
                return;
            }
            else
            {
                setMaterial(body);
            }
        }
        else
        {
            // The sine term ranges over -0.25..0.25, so alpha swings between 0.35 and 0.85 and the
            // clamp flattens the top at 0.7. With fadeRate 2 one full cycle takes about 3.14
            // seconds.
            color.a = 0.6f + Mathf.Sin(Time.time * fadeRate) / 4;
            if (color.a > 0.7f)
            {
                color.a = 0.7f;
            }
            material.SetColor("_Color", color);
        }

    }

    void setMaterial(Transform body)
    {
        
        // Renderer.material returns this renderer's own material instance, so the changes below
        // affect only this object.
        material = body.gameObject.GetComponent<Renderer>().material;

        material.SetTexture("_MainTex", null);
        material.shader = Shader.Find("Sprites/Default");
        color = material.color;
        material.SetFloat("_Mode", 3);
        color.a = 0.5f; // Starting alpha value
        material.SetColor("_Color", color);
        material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
        material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
        material.SetInt("_ZWrite", 0);
        material.DisableKeyword("_ALPHATEST_ON");
        material.DisableKeyword("_ALPHABLEND_ON");
        material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
        material.renderQueue = 3000;
    }
}
