/*
 * Turns this object about the vertical axis. When GUI.controlsEnabled is set, the player turns it
 * by keeping the mouse in the outer 4% of the screen width or with the horizontal axis, at
 * turnSpeed degrees per second. FocusPosition switches to an automatic turn toward a point at 150
 * degrees per second. Player input is ignored until the turn is within 5 degrees, and the turn
 * proceeds even when controls are disabled.
 */
using UnityEngine;

public class LookAround : MonoBehaviour
{
    public static LookAround main;

    bool focus = false;
    float focusDone;
    Quaternion focusRotation;

    float turnVelocity;
    public float turnSpeed = 10.0f;

    public void Awake()
    {
        main = this;
    }

    public void Update()
    {
        if (!focus)
        {
            if (!GUI.controlsEnabled)
                return;

            int direction = 0;
            // While the cursor is outside the window horizontally, direction stays 0, and keys are
            // ignored too.
            if (Input.mousePosition.x >= 0 && Input.mousePosition.x <= Screen.width)
            {
                if (Input.mousePosition.x < Screen.width * 0.04f || Input.GetAxisRaw("Horizontal") < 0)
                    direction = -1;

                // Checked after the left test, so right wins when both hold.
                if (Input.mousePosition.x > Screen.width * 0.96f || Input.GetAxisRaw("Horizontal") > 0)
                    direction = 1;
            }

            // Example: turnSpeed 10 at 60 frames per second turns about 0.17 degrees per frame.
            transform.Rotate(Vector3.up, direction * Time.deltaTime * turnSpeed);
        }
        else
        {
            Quaternion newRotation = Quaternion.RotateTowards(transform.rotation, focusRotation, Time.deltaTime * 150);
            transform.rotation = newRotation;

            // The turn ends as soon as the angle drops under 5 degrees, so up to that much offset
            // can remain.
            if (Quaternion.Angle(transform.rotation, focusRotation) < 5)
            {
                Debug.Log("final rot = " + transform.eulerAngles.y);
                focus = false;
            }
        }
    }

    public void FocusPosition(Vector3 position)
    {
        // A new target is ignored while a focus turn is in progress.
        if (focus)
            return;

        focus = true;
        Vector3 toTarget = (position - transform.position);
        // Flattening the vector makes the target rotation a pure yaw.
        toTarget.y = 0;
        focusRotation = Quaternion.LookRotation(toTarget, Vector3.up);
        Debug.Log("current rot = " + transform.eulerAngles.y);
        Debug.Log("target rot = " + focusRotation);
    }
}
