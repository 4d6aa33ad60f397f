/*
 * Drives a first-person player through a CharacterController: each frame it reads mouse and
 * keyboard input, smooths look and movement with SmoothDamp, picks walk, run or idle for the
 * animator, and applies jump and gravity. Update runs look and crouch only while the MatchManager
 * is not paused, but always runs movement, so gravity and damping keep acting during a pause with
 * input forced to zero. Crouching moves the legs locally and sends a server command, which relays
 * the controller's centre and height to every client by RPC. Sensitivity is a multiple of a base
 * value and can be changed or read from outside.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[RequireComponent (typeof (CharacterController))]
public class PlayerMovement : NetworkBehaviour {

    private const float walkSpeed = 12f;
    private const float runSpeed = 20f;
    private const float jumpHeight = 24f;
    // Per second: the pull of 1.22625 a frame at 60 frames a second.
    private const float gravity = 1.22625f * 60f;
    private const float lookSmoothTime = 2f;
    private const float moveSmoothTime = 14f;
    private float xRotation;
    private float yRotation;
    private float xPosition;
    private float zPosition;
    private const float baseSensitivity = 4f;
    private float currentSensitivity = baseSensitivity;
    private float currentXRotation;
    private float currentYRotation;
    private float currentXPosition;
    private float currentZPosition;
    /// <summary>
    /// SmoothDamp velocity state, one per smoothed value, carried between frames.
    /// </summary>
    private float xRotationV;
    private float yRotationV;
    private float xPositionV;
    private float zPositionV;
    /// <summary>
    /// Kept across frames so its y component builds up falling speed.
    /// </summary>
    private Vector3 currentMovement = Vector3.zero;
    private Vector3 legsDefaultPos = new Vector3(0f, -3.32f, 0f);
    private Vector3 legsCrouchPos = new Vector3(0f, -1.4f, 0f);
    private Vector3 contrDefaultPos = new Vector3(0f, -1.63f, 0f);
    private Vector3 contrCrouchPos = new Vector3(0f, -0.8f, 0f);
    private const float contrDefaultHeight = 6.77f;
    private const float contrCrouchHeight = 5.5f;
    private CharacterController contr;
    [SerializeField]
    private Animator anim;
    [SerializeField]
    private Transform playerCamera;
    [SerializeField]
    private Transform legs;
    /// <summary>
    /// Set while crouch is held, so the first frame after release can lift the body once.
    /// </summary>
    private bool unCrouched = false;
    private MatchManager mm;

	void Start () {
        contr = GetComponent<CharacterController>();
        mm = GameObject.Find("MatchManager").GetComponent<MatchManager>();
        ResetSensitivity();
	}

	void Update () {
        if (!mm.IsPaused())
        {
            UpdateCameraRotation();
            UpdateCrouch();
        }
            UpdateMovement();
        
	}

    /// <summary>
    /// X and Z approach input times speed instead of jumping to it, while Y carries vertical
    /// velocity from frame to frame. The finished vector is in world space and is passed to Move
    /// scaled by deltaTime.
    /// </summary>
    private void UpdateMovement()
    {
        float vertical = Input.GetAxisRaw("Vertical");
        float horizontal = Input.GetAxisRaw("Horizontal");
        bool jump = Input.GetButton("Jump");
        if (mm.IsPaused())
        {
            vertical = 0;
            horizontal = 0;
            jump = false;
        }
        float speed;
        // Run needs the forward axis at exactly 1, Run held, Crouch not held, and the controller
        // grounded. Any other movement on the ground walks, and no input or being airborne sets
        // the animator to idle.
        if ((vertical != 0 || horizontal != 0) && contr.isGrounded)
        {
            if (vertical == 1 && Input.GetButton("Run") && !Input.GetButton("Crouch"))
            {
                anim.SetInteger("playerMoveSpeed", 2);
                speed = runSpeed;
            }
            else
            {
                anim.SetInteger("playerMoveSpeed", 1);
                speed = walkSpeed;
            }
        }
        else
        {
            anim.SetInteger("playerMoveSpeed", 0);
            speed = walkSpeed;
        }
        // Sideways speed always uses walkSpeed, so only forward motion runs. The smoothing time
        // scales with deltaTime: at 60 fps it is 14 / 60 ≈ 0.23 s.
        currentXPosition = Mathf.SmoothDamp(currentXPosition, horizontal * walkSpeed, ref xPositionV, moveSmoothTime * Time.deltaTime);
        currentZPosition = Mathf.SmoothDamp(currentZPosition, vertical * speed, ref zPositionV, moveSmoothTime * Time.deltaTime);
        currentMovement = new Vector3(currentXPosition, currentMovement.y, currentZPosition);
        // With jumpHeight 24 and gravity 73.575 per second squared, the rise lasts about 24 /
        // 73.575 ≈ 0.33 s and peaks near 3.9 units.
        if (jump && contr.isGrounded)
        {
            currentMovement.y = jumpHeight;
        }
        else if (contr.isGrounded)
        {
            currentMovement.y = 0f;
        }
        currentMovement -= new Vector3(0f, gravity * Time.deltaTime, 0f);
        // The rotation is yaw only, so Y is unchanged. The Y stored in currentMovement stays valid
        // for the next frame, while X and Z are rebuilt from the smoothed values.
        currentMovement = transform.rotation * currentMovement;
        contr.Move(currentMovement * Time.deltaTime);
    }

    /// <summary>
    /// For example, a multiplier of 0.5 gives a sensitivity of 2. The value is also read by
    /// PlayerSlerp.
    /// </summary>
    public void ApplyMultiplierSensitivity(float multiplier)
    {
        this.currentSensitivity = multiplier * baseSensitivity;
    }

    public void ResetSensitivity()
    {
        currentSensitivity = baseSensitivity;
    }

    public float GetCurrentSensitivity()
    {
        return currentSensitivity;
    }

    /// <summary>
    /// Pitch targets add up mouse input and are kept within ±80 degrees. Pitch turns only the
    /// camera, while yaw turns the whole body, so movement follows where the player faces.
    /// </summary>
    private void UpdateCameraRotation()
    {
        xRotation -= Input.GetAxisRaw("Mouse Y") * currentSensitivity;
        yRotation += Input.GetAxisRaw("Mouse X") * currentSensitivity;
        xRotation = Mathf.Clamp(xRotation, -80f, 80f);
        // A smoothing time of 2 × deltaTime is about 0.033 s at 60 fps.
        currentXRotation = Mathf.SmoothDamp(currentXRotation, xRotation, ref xRotationV, lookSmoothTime * Time.deltaTime);
        currentYRotation = Mathf.SmoothDamp(currentYRotation, yRotation, ref yRotationV, lookSmoothTime * Time.deltaTime);
        playerCamera.localRotation = Quaternion.Euler(currentXRotation, 0f, 0f);
        transform.rotation = (Quaternion.Euler(0f, currentYRotation, 0f));
    }

    private void UpdateCrouch()
    {
        // While the button is held, the crouch command is sent every frame. While it is released,
        // the default command is sent every frame.
        if (Input.GetButton("Crouch"))
        {
            legs.localPosition = legsCrouchPos;
            CmdUpdateContrCrouch(contrCrouchPos, contrCrouchHeight);
            unCrouched = true;
        }
        else
        {
            if (unCrouched)
            {
                // This lift happens only on the first frame after release, when the taller default
                // controller is restored.
                transform.position = new Vector3(transform.position.x, transform.position.y + 1.5f, transform.position.z);
                unCrouched = false;
            }
            legs.localPosition = legsDefaultPos;
            CmdUpdateContrCrouch(contrDefaultPos, contrDefaultHeight);
        }
    }

    /// <summary>
    /// Runs on the server and relays only the two exact crouch or default pairs. Any other centre
    /// and height pair is dropped without an RPC.
    /// </summary>
    [Command]
    private void CmdUpdateContrCrouch(Vector3 center, float height)
    {
        if (center == contrCrouchPos && height == contrCrouchHeight)
        {
            RpcUpdateContrCrouch(contrCrouchPos, contrCrouchHeight);
        }
        else if (center == contrDefaultPos && height == contrDefaultHeight)
        {
            RpcUpdateContrCrouch(contrDefaultPos, contrDefaultHeight);
        }
    }

    /// <summary>
    /// Applied to this player's controller on every client.
    /// </summary>
    [ClientRpc]
    private void RpcUpdateContrCrouch(Vector3 center, float height)
    {
        contr.center = center;
        contr.height = height;
    }
}
