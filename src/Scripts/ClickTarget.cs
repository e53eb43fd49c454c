/*
 * Forwards mouse-over events to the listener object, but only while controls are enabled.
 */
using UnityEngine;

public class ClickTarget : MonoBehaviour
{
	public GameObject listener;
	
	public void OnMouseOver()
	{
		if (!GUI.controlsEnabled) {
			return;
		}
		if (listener) {
			listener.SendMessage("OnMouseOver");
		}
	}
}
