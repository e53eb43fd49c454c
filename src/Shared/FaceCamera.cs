/*
 * Turns the object toward the main camera just before each render. yUp keeps it level, rotate
 * takes its up axis from a cross product, and flipNormal spins it 180 degrees about Y.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour
{
	public bool yUp;
	public bool rotate;
	public bool flipNormal = true;
	
	
	public void Awake()
	{
		renderer.receiveShadows = true;
	}
	
	public void OnWillRenderObject()
	{
		var tr = Camera.main.transform;
		var pos = tr.position;
		if (yUp) {
			pos.y = transform.position.y;
		}
		if (rotate) {
			Vector3 axis = Vector3.Cross(pos.normalized, -Vector3.up);
			transform.LookAt(pos, axis);
		} else {
			transform.LookAt(pos);
		}
		if (flipNormal) {
			transform.Rotate(0,180,0);
		}
	}
}
