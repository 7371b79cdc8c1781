/*
 * Moves the player through a CharacterController every frame. It reads input from
 * GameInputManager, turns it into a camera-relative direction and a smoothed speed, then adds
 * gravity, slope sliding and swimming buoyancy before calling Move. Ground contact comes from the
 * collision flags of the last Move, and groundedTime gives a 0.15 s grace window that gates speed
 * changes, direction snapping, jumping and the Falling animation flag. OnControllerColliderHit
 * stores collisionDirection and collisionNormal, which the next frame reads for slope slow-down
 * and sliding. main points at the active instance and is cleared on destroy.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class ThirdPersonController : MovementController {
    public static ThirdPersonController main;

    [HideInInspector]
    public bool firstPerson;

    [HideInInspector]
    public Vector3 moveDirection = Vector3.zero;
    
    public AudioClip[] soundFootstep;
    public AudioClip waterSwimmingSound;
    public AudioClip jumpSound;

    [HideInInspector]
    public float moveSpeed;
    
    private float jumpTime;
    private float landingTime;
   
    [HideInInspector]
    public float groundedY;
    private float verticalSpeed;

    [HideInInspector]
    bool wasControllable = true;

    private bool crouching;

    private float speedMultiplier;

    private Animator anim;
    private CharacterController characterController;
    private Rigidbody rigidbody;

    public float speedBoost = 1;

    private float gravity = 9.8f;

    private float groundedTime = -1f;
    private float footstepTime = 1;

    private int lastFootstep = -1;

    [HideInInspector]
    public WaterTrigger[] waterSources;

    private float swimHeight;

    private GameInputManager gameInputManager;

    private CollisionFlags collisionFlags;

    /// <summary>
    /// main is claimed only by an enabled component. Canvas and GlobalVariables are ensured here so
    /// they exist before other Start methods run.
    /// </summary>
    public void Awake() {
        if (enabled) {
            main = this;
        }

        verticalSpeed = 0;
        groundedY = 0;

        ScriptedScene.CheckForCanvas();
        ScriptedScene.CheckForGlobalVariables();
    }

    void Start() {
        anim = GetComponent<Animator>();
        characterController = GetComponent<CharacterController>();
        rigidbody = GetComponent<Rigidbody>();
        entity = GetComponent<Entity>();
        
        waterSources = FindObjectsOfType<WaterTrigger>();

        // GameInputManager may not exist yet; Update keeps retrying and returns early until it
        // does.
        if (GameInputManager.main != null) {
            gameInputManager = GameInputManager.main;
            wasControllable = gameInputManager.isControllable;
        }
    }

    private Vector2 smoothInput = Vector2.zero;

    private Vector3 slideDirection = Vector3.zero;

    private float currentTime;

    void Update() {

        footstepTime = footstepTime + Time.deltaTime;

        currentTime += Time.deltaTime;

        // On the frame control returns, the player faces forward, skipping is cleared and, when
        // there is no Rigidbody, the CharacterController is re-enabled.
        if (!wasControllable && gameInputManager.isControllable)
        {
            moveDirection = transform.forward;
            
            if(GameInputManager.skipping)
                GameInputManager.skipping = false;

            if (rigidbody == null && !characterController.enabled)
            {
                characterController.enabled = true;
            }
        }

        if (gameInputManager == null) {
            if (GameInputManager.main != null) {
                gameInputManager = GameInputManager.main;
            }
            else {
                return;
            }
         
        }

        UpdateSmoothedMovementDirection();

        // The speed multiplier is 2 by default, 3.5 when running (not crouching and not swimming)
        // and 1 when walking and not crouching.
        speedMultiplier = 2;
        
        if (gameInputManager.running && !crouching && (entity == null || !entity.swimming))
        {
            speedMultiplier = 3.5f;
        }
        else if (gameInputManager.walking && !crouching)
        {
            speedMultiplier = 1f;
        }

        if (gameInputManager.isControllable && (entity == null || !entity.forceShowSword)) {

            var reactivity = 1.5f;

            // Below a speed of 2 the speed follows input twice as fast, so starting to move feels
            // snappier than changing speed at a run.
            if (moveSpeed < 2) {
                reactivity = 3f;
            }

            var groundedFixer = 1f;
            
            // A negative y in collisionDirection slows the target speed on such slopes. At a speed
            // under 2 with y at -0.7, Lerp(1, 0, 0.5) gives 0.5, halving the target. Lerp clamps,
            // so a y of -1.4 or less (or -0.9 at higher speed) stops forward speed entirely.
            if (IsGrounded() && collisionDirection.y < 0) {
                if (moveSpeed < 2) {
                    groundedFixer = Mathf.Lerp(1, 0, collisionDirection.y / -1.4f);
                }
                else {
                    groundedFixer = Mathf.Lerp(1, 0, collisionDirection.y / -0.9f);
                }
            }

            // Speed only changes within 0.15 s of touching ground or while swimming, so it is kept
            // through a jump.
            if (currentTime - groundedTime < 0.15f || (entity != null && entity.swimming))
            {
                moveSpeed = Mathf.Lerp(moveSpeed, gameInputManager.input.magnitude * speedMultiplier * groundedFixer, Time.deltaTime * 2 * reactivity);
            }
            
        }
        else {
            // Without control, the speed decays toward 0 at a rate of 6 per second.
            moveSpeed = Mathf.Lerp(moveSpeed, 0, Time.deltaTime * 6);
        }

        if (entity == null || !entity.fighting) {
            anim.SetFloat("Speed", moveSpeed);

            if (gameInputManager.isControllable && !PauseMenu.paused && 
                (entity == null || !entity.forceShowSword) &&
                (entity == null || entity.parameters.currentHP > 0)) {
                // Unscaled delta is used so that easing time scale back to 1 still progresses
                // while time is slowed.
                Time.timeScale = Mathf.Lerp(Time.timeScale, 1.0f, Time.unscaledDeltaTime * 9f);
            }
        }

        // Falling is set once more than 0.15 s has passed since the last grounded Move.
        anim.SetBool("Falling", (currentTime - groundedTime > 0.15f));
        
        // Swimming is recomputed from scratch every frame by probing at the entity's swim height,
        // and the first water source that contains the probe wins. swimHeight becomes the y the
        // body floats up to: the water height minus the probe offset minus 0.075.
        if (entity != null)
        {
            entity.swimming = false;
            foreach (var element in waterSources)
            {
                if (element.Inside(transform.position + new Vector3(0, entity.swimHeight, 0))) {
                    entity.swimming = true;
                    swimHeight = element.height - entity.swimHeight - 0.075f;
                    break;
                }
            }
            anim.SetBool("Swimming", entity.swimming);
        }

        AutomaticCrouch(anim);
        // The Crouching flag is read back from the Animator after AutomaticCrouch, so the speed
        // choice earlier in Update uses last frame's value.
        crouching = anim.GetBool("Crouching");
        
        var movement = Vector3.zero;
        
        // Waiting 0.15 s after a jump keeps the upward speed from being zeroed while the
        // controller still touches ground at takeoff. If the jumping flag is still set here, it
        // counts as a landing: landingTime is stamped for DoJump's 0.4 s cooldown, and a forced
        // footstep is played twice.
        if (IsGrounded() && Time.time - jumpTime > 0.15f)
        {
            if (gameInputManager.jumping)
            {
                landingTime = Time.time;
                PlayFootstep(true);
                PlayFootstep(true);
            }

            verticalSpeed = 0;
            gameInputManager.jumping = false;
        }
        else if (entity == null || !entity.swimming) {
            verticalSpeed -= gravity * Time.deltaTime;
        }

        // Falling speed is capped at 30 units per second downward.
        if (verticalSpeed < -30f) {
            verticalSpeed = -30f;
        }

        if (entity != null && entity.swimming) {
            // In water, vertical speed eases toward 0 and any slope slide is cancelled.
            verticalSpeed = Mathf.Lerp(verticalSpeed, 0,Time.deltaTime);
            slideDirection = Vector3.zero;
        }
        
        movement += HorizontalMovement() * speedBoost;
        movement += VerticalMovement();

        if (characterController.enabled) {
            // The flags returned by Move are what IsGrounded reads, both now and in the next
            // frame's checks.
            collisionFlags = characterController.Move(movement * Time.deltaTime);

            if (IsGrounded()) {
                groundedTime = currentTime;
                groundedY = transform.position.y;
            }
        }

        // While swimming below the float height, the body is pulled up toward swimHeight at a rate
        // of 12 per second.
        if (entity != null && entity.swimming && transform.position.y < swimHeight)
        {
            transform.position = Vector3.Lerp(transform.position, new Vector3(transform.position.x, swimHeight, transform.position.z), Time.deltaTime * 12);
        }
        
        // Stored for the next frame's check that detects control being regained.
        wasControllable = gameInputManager.isControllable;
    }

    public void LateUpdate() { }

    /// <summary>
    /// Projects the camera's forward axis onto the ground plane and builds its right vector as (z,
    /// 0, -x), so a forward of (0,0,1) gives a right of (1,0,0). Input above 0.1 in magnitude sets
    /// moveDirection: it snaps within the grounded window and blends slowly in the air, which
    /// limits air control. The body turns toward the input unless the entity is fighting or has its
    /// sword forced out.
    /// </summary>
    private void UpdateSmoothedMovementDirection() {
        var cameraTransform = Camera.main.transform;
        var grounded = IsGrounded();

        // Forward vector relative to the camera along the x-z plane	 
        var forward = cameraTransform.TransformDirection(Vector3.forward);
        forward = new Vector3(forward.x, 0, forward.z);
        forward = forward.normalized;

        // Right vector relative to the camera
        // Always orthogonal to the forward vector
        var right = new Vector3(forward.z, 0, -forward.x);

        Vector3 targetDirection = Vector3.zero;
        if (gameInputManager.input.magnitude > 0.1f && gameInputManager.isControllable) {
            targetDirection = gameInputManager.input.x * right + gameInputManager.input.y * forward;
            if (currentTime - groundedTime < 0.15f) {
                moveDirection = targetDirection;
            }
            else {
                moveDirection = Vector3.Lerp(moveDirection, targetDirection, Time.deltaTime * 3);
            }
        }

        if (targetDirection != Vector3.zero && gameInputManager.isControllable) {
            if ((entity == null || !entity.fighting) && (entity == null || !entity.forceShowSword)) {
                transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(targetDirection), 10 * Time.deltaTime);
            }
        }
    }

    private Vector3 HorizontalMovement() {
        var result = moveDirection * moveSpeed;

        // A normal with |y| under 0.8 means a slope steeper than about 37°. n × (n × up) equals
        // n·ny − up, which points down the slope, and the slide eases toward it and is added at 7
        // times its length.
        if (Mathf.Abs(collisionNormal.y) < 0.8) {
            var horizontalDirection = Vector3.Cross(collisionNormal, Vector3.Cross(collisionNormal, Vector3.up));
            slideDirection = Vector3.Lerp(slideDirection, horizontalDirection, Time.deltaTime * 8);
        }
        else {
            slideDirection = Vector3.Lerp(slideDirection, Vector3.zero, Time.deltaTime * 8);
        }

        return result + slideDirection * 7;
    }

    private Vector3 VerticalMovement() {
        return Vector3.up * verticalSpeed;
    }

    /// <summary>
    /// A jump needs the grounded grace window, 0.4 s since the last landing, no jump already in
    /// progress and player control. It raises vertical speed to at least 6 without lowering a
    /// faster upward speed.
    /// </summary>
    public void DoJump() {
        if (currentTime - groundedTime < 0.15f && Time.time - landingTime > 0.4f && !gameInputManager.jumping &&
            gameInputManager.isControllable) {
            if (verticalSpeed < 6) {
                verticalSpeed = 6;
            }
            gameInputManager.jumping = true;
            jumpTime = Time.time;
            anim.SetTrigger("Jump");
        }
    }

    public void OnDestroy() {
        main = null;
    }

    public void ResetComboTrigger() { }

    public void ResetComboTriggerTrigger() { }

    public bool IsGrounded() {
        return (collisionFlags & CollisionFlags.CollidedBelow) != 0;
    }

    public void PlayFootstep() {
        PlayFootstep(false);
    }

    /// <summary>
    /// In water, a splash plays at most every 0.15 s, and only when footstep clips also exist.
    /// Otherwise a step plays when forced, or after 0.15 s while moving, fighting or without an
    /// entity. Subtracting (0,-1,0) puts both sounds one unit above the pivot.
    /// </summary>
    public void PlayFootstep(bool forcePlay) {
        if (entity != null && entity.swimming) {
            if (footstepTime > 0.15f && waterSwimmingSound != null) {
                if (soundFootstep.Length > 0) {
                    var source = ScriptedScene.PlayClipAtPoint(waterSwimmingSound,
                        transform.position - new Vector3(0f, -1f, 0));
                    source.volume = 0.2f + moveSpeed * 0.1f * UnityEngine.Random.Range(0.7f, 1f);
                    source.pitch = UnityEngine.Random.Range(0.9f, 1.1f);
                }
                
                footstepTime = 0;
            }
        }
        else if (forcePlay || (footstepTime > 0.15f && (moveSpeed > 0.1f || entity == null || entity.fighting) &&
                               soundFootstep.Length > 0)) {
            // Up to 20 random draws try to avoid repeating the last clip; after that the last draw
            // is kept, even if it repeats.
            var selected = lastFootstep;
            if (soundFootstep.Length > 1) {
                for (var a = 0; a < 20; a++) {
                    selected = UnityEngine.Random.Range(0, soundFootstep.Length);

                    if (selected != lastFootstep) {
                        break;
                    }
                }
            }
            else {
                selected = 0;
            }

            if (soundFootstep.Length > 0)
            {
                var source = ScriptedScene.PlayClipAtPoint(soundFootstep[selected],
                    transform.position - new Vector3(0f, -1f, 0));
                source.volume = 0.4f * UnityEngine.Random.Range(0.7f, 1f);
                source.minDistance = 0.3f;
                source.maxDistance = 10f;
            }
            lastFootstep = selected;
            footstepTime = 0;
        }
    }

    private Vector3 collisionDirection = Vector3.zero;
    private Vector3 collisionNormal = Vector3.zero;

    /// <summary>
    /// The normal is recorded only while grounded. Only terrain and objects tagged Slide keep their
    /// real normal; everything else counts as flat ground, so it never causes sliding.
    /// </summary>
    public void OnControllerColliderHit(ControllerColliderHit hit) {
        collisionDirection = Vector3.Cross(hit.normal, transform.right);

        if (IsGrounded()) {
            if (hit.collider is TerrainCollider || hit.gameObject.CompareTag("Slide")) {
                collisionNormal = hit.normal;
            }
            else {
                collisionNormal = Vector3.up;
            }
        }
    }

    public void SmashStuff() { }

    public void Stop() {
        moveSpeed = 0;
    }
}
