/*
 * Adds sway to a transform under a player: each frame's mouse movement tilts it, and landing dips
 * it. The tilt target comes from that frame's mouse delta times the player's sensitivity, not a
 * running total, and is clamped to ±10 degrees. It eases back to zero when the mouse stops.
 * Nothing moves while the match is paused.
 */
using UnityEngine;

public class PlayerSlerp : MonoBehaviour {

    private const float lookSmoothTime = 10f;
    private const float maxSlerp = 10f;
    private const float jumpBob = 55f;
    private float xRotation;
    private float yRotation;
    private float currentXRotation;
    private float currentYRotation;
    private float xRotationV;
    private float yRotationV;
    private PlayerMovement movement;
    private MatchManager mm;
    private CharacterController contr;
    /// <summary>
    /// Starts false, so the first grounded frame after spawn also dips.
    /// </summary>
    private bool canJumpBob;

    void Start () {
        movement = transform.root.GetComponent<PlayerMovement>();
        mm = GameObject.Find("MatchManager").GetComponent<MatchManager>();
        contr = transform.root.GetComponent<CharacterController>();
	}

	void Update () {
        if (!mm.IsPaused())
        {
            xRotation = -(Input.GetAxisRaw("Mouse Y") * movement.GetCurrentSensitivity());
            yRotation = (Input.GetAxisRaw("Mouse X") * movement.GetCurrentSensitivity());
            xRotation = Mathf.Clamp(xRotation, -maxSlerp, maxSlerp);
            yRotation = Mathf.Clamp(yRotation, -maxSlerp, maxSlerp);

            // On the first grounded frame after being airborne, the pitch target is 55 degrees for
            // that single frame. Smoothing turns this into a brief dip.
            if (contr.isGrounded && !canJumpBob)
            {
                xRotation = jumpBob;
                canJumpBob = true;
            }
            if (!contr.isGrounded)
            {
                canJumpBob = false;
            }
            // The smoothing time is 10 × deltaTime, about 0.17 s at 60 fps.
            currentXRotation = Mathf.SmoothDamp(currentXRotation, xRotation, ref xRotationV, lookSmoothTime * Time.deltaTime);
            currentYRotation = Mathf.SmoothDamp(currentYRotation, yRotation, ref yRotationV, lookSmoothTime * Time.deltaTime);
            transform.localRotation = Quaternion.Euler(currentXRotation, currentYRotation, 0f);
        }
	}
}
