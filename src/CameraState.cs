/*
 * Captures a camera's world position, local Euler rotation and field of view once, at
 * construction.
 */
using UnityEngine;

public class CameraState
{	
	public readonly Vector3 position;
	public readonly Vector3 rotation;
	public readonly float fieldOfView;

	public CameraState(Camera camera)
	{
		this.position = camera.transform.position;
		// Rotation is local to the parent, unlike the world-space position above.
		this.rotation = camera.transform.localEulerAngles;
		this.fieldOfView = camera.fieldOfView;
	}
}
