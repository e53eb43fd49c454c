/*
 * Pins a screen-space GUI texture above a world target each frame, keeps it inside the screen
 * edges, lets ResetColor restore the colour saved in Awake, and focuses the camera on the target
 * on right-click.
 */
using UnityEngine;

public class ActivitySign : MonoBehaviour
{
	public Transform target;
	public Color original;
	
	public void Awake()
	{
		original = guiTexture.color;
	}
	
	public void ResetColor()
	{
		guiTexture.color = original;
	}
	
	public void Update()
	{
		var viewport = Camera.main.WorldToViewportPoint(target.position + Vector3.up * 3);
		var toTarget = target.position - Camera.main.transform.position;
		var forward = Camera.main.transform.forward;
		bool inFront = Vector3.Dot(toTarget, forward) > 0;
		// Behind the camera the projection is mirrored, so x is flipped back and the marker sits
		// on the bottom edge.
		if (!inFront) {
			viewport.x = 1 - viewport.x;
			viewport.y = 0;
		}
		viewport.x = Mathf.Clamp(viewport.x, 0.025f, 0.975f);
		viewport.y = Mathf.Clamp(viewport.y, 0.05f, 0.95f);
		viewport.z = -20;
		if (!GUI.controlsEnabled) {
			viewport.z = 20;
		}
		transform.position = viewport;
	}
	
	
	public void OnMouseOver()
	{
		if (!GUI.controlsEnabled) {
			return;
		}
		if (Input.GetMouseButton(1)) {
			LookAround.main.FocusPosition(target.position);
		}
	}
}
