/*
 * Letterboxes or pillarboxes the attached camera so its viewport keeps the RatioWidth:RatioHeight
 * shape. The viewport is recomputed only when the screen aspect changes.
 */
using UnityEngine;

public class AspectRatioLock : MonoBehaviour {
	public float lastAspect;

	public Rect scaleRect;

	[Header("AspectRatio")]
	public float RatioWidth = 16;
	public float RatioHeight = 9;

	void Update() {
		float currentAspect = (float)Screen.width / Screen.height;
		if (currentAspect == lastAspect) {
			return;
		}

		lastAspect = currentAspect;
		var targetRatio = RatioWidth / RatioHeight;
		var aspectRatio = currentAspect / targetRatio;

		Camera camera = GetComponent<Camera>();

		// For example, with a 16:9 target on a 4:3 screen, aspectRatio is 0.75, giving a
		// full-width band 0.75 high at y 0.125. On a 21:9 screen the ratio is 1.3125, giving width
		// 0.762 at x 0.119.
		if (aspectRatio < 1) {
			// constrain width
			Rect tempRect = camera.rect;
			tempRect.width = 1;
			tempRect.height = aspectRatio;
			tempRect.x = 0;
			tempRect.y = (1 - aspectRatio) / 2;
			camera.rect = tempRect;
			scaleRect = tempRect;
		} else {
			// constrain height
			var inversedAspect = (1 / aspectRatio);
			Rect tempRect = camera.rect;
			tempRect.width = inversedAspect;
			tempRect.height = 1;
			tempRect.x = (1 - inversedAspect) / 2;
			tempRect.y = 0;
			camera.rect = tempRect;
			scaleRect = tempRect;
		}
	}
}
