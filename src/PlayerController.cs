/*
 * Drives a first-person player each frame. It reads look and move input and moves through a
 * CharacterController, adding sprint, slide and double-tap strafe moves that share one stamina
 * pool and an exhaustion state. After movement is updated, camera height, tilt, pitch, FOV and
 * shake are rebuilt from that state, and a runtime-built dust effect and HUD stamina bar show it.
 * Health regeneration, reload, weapon switching and firing read and write the RunData asset; the
 * WeaponController fires shots when assigned, and a raycast fallback is used otherwise. Update
 * fixes the order of these steps so that movement state is current before the stamina, camera and
 * weapon steps read it.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using System.Collections;

/// <summary>
/// The CharacterController does all movement and grounded tests, and PlayerInput delivers the On*
/// input messages below.
/// </summary>
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(PlayerInput))]
public class PlayerController : MonoBehaviour
{
    [Header("Data")]
    [SerializeField] RunData runData;

    [Header("References")]
    [SerializeField] WeaponController weaponController;
    [SerializeField] Transform cameraTransform;

    private CharacterController cc;
    private Camera cam;
    /// <summary>
    /// The FOV read from the camera at startup; HandleCameraEffects aims at this value plus kicks
    /// and speed boosts each frame, so the extras never build up.
    /// </summary>
    private float baseFOV;

    // Input
    private Vector2 moveInput;
    private Vector2 lookInput;
    /// <summary>
    /// Written by two input callbacks; HandleFire reads it each frame, so shots repeat at the
    /// weapon's rate while it stays true.
    /// </summary>
    private bool fireHeld;
    private bool reloadPressed;
    /// <summary>
    /// Consumed by HandleWeaponSwitch, which clears it after switching.
    /// </summary>
    private bool nextWeapon;
    private bool prevWeapon;

    // Movement
    private const float GravityForce = -30f;
    /// <summary>
    /// With gravity of -30 units/s², a normal jump of 7.5 peaks after 0.25 s at about 0.94 units
    /// (7.5² / 60), and a sprint jump of 10.5 peaks at about 1.84 units.
    /// </summary>
    private const float JumpForce = 7.5f;
    private const float SprintJumpForce = 10.5f;
    /// <summary>
    /// Added once along the facing direction when a sprint jump takes off. Air movement has no
    /// friction, so the boost lasts until landing.
    /// </summary>
    private const float SprintJumpForwardBoost = 5f;
    private const float AirAcceleration = 18f;
    private const float GroundAcceleration = 40f;
    /// <summary>
    /// Each grounded frame removes GroundFriction × dt of the current speed; at 60 fps that keeps
    /// about 80% of it before acceleration is applied.
    /// </summary>
    private const float GroundFriction = 12f;
    /// <summary>
    /// Eased toward 1, 3 (sprint) or 0.7 (exhausted) at 6 per second, so going from walk to full
    /// sprint takes about a third of a second. Camera bob and FOV also read it as a measure of
    /// sprint progress.
    /// </summary>
    private float smoothSpeedMultiplier = 1f;

    [Header("Look Settings")]
    [SerializeField] float mouseSensitivity = 0.15f;
    [SerializeField] float maxPitchAngle = 85f;

    private Vector3 horizontalVelocity;
    private float verticalVelocity;
    /// <summary>
    /// Together with airTime, this finds the first grounded frame after a fall, which is what
    /// triggers the landing dip.
    /// </summary>
    private bool wasGroundedLastFrame;
    private float airTime;

    // Look
    private float pitch;

    // State
    private float stamina = 1f;
    private bool isSprinting;
    private float staminaRegenCooldown;
    /// <summary>
    /// Stamina runs from 0 to 1. Sprinting drains it over time, while slides and strafes take fixed
    /// chunks. When a sprint or slide empties it, isExhausted is set. That blocks sprint, slide and
    /// strafe and slows movement to 70% until regeneration reaches ExhaustedRecoverAt.
    /// </summary>
    private bool isExhausted;
    private bool isSliding;
    /// <summary>
    /// slideTimer counts down from currentSlideDuration. slideDirection is fixed when the slide
    /// starts, so steering input is ignored mid-slide.
    /// </summary>
    private float slideTimer;
    private float slideCooldownTimer;
    private Vector3 slideDirection;
    private float currentSlideDuration;
    private float currentSlideSpeed;
    /// <summary>
    /// Sprinting at 3× base speed drains 0.2 per second, so full stamina lasts 5 s of sprinting.
    /// After a 1.2 s pause, regen at 0.35 per second refills from zero in about 2.9 s.
    /// </summary>
    private const float SprintMultiplier = 3f;
    private const float SprintTransitionSpeed = 6f;
    private const float MaxStamina = 1f;
    private const float SprintStaminaDrain = 0.2f;
    private const float StaminaRegenRate = 0.35f;
    private const float StaminaRegenDelay = 1.2f;
    /// <summary>
    /// Regen is slower while exhausted: from zero, exhaustion clears after the 1.2 s delay plus
    /// 0.35 / 0.2 = 1.75 s.
    /// </summary>
    private const float ExhaustedRegenRate = 0.2f;
    private const float ExhaustedSpeedMult = 0.7f;
    private const float ExhaustedRecoverAt = 0.35f;
    /// <summary>
    /// Slide speeds are multiples of base move speed. At base 5, a plain slide starts at 6 and a
    /// sprint slide at 13, and both ease toward 2.5 by the end.
    /// </summary>
    private const float SlideSpeed = 1.2f;
    private const float SlideDuration = 0.3f;
    private const float SlideCooldown = 0.35f;
    private const float SprintSlideSpeed = 2.6f;
    private const float SprintSlideDuration = 0.9f;
    private const float SlideStaminaCost = 0.15f;
    private const float SprintSlideStaminaCost = 0.25f;
    /// <summary>
    /// Built in Awake as a child object. Slides raise its emission rate and play it, and EndSlide
    /// sets the rate back to zero, so live particles finish instead of vanishing.
    /// </summary>
    private ParticleSystem slideDustVFX;

    // Strafe
    private bool isStrafing;
    private float strafeTimer;
    private float strafeCooldownTimer;
    /// <summary>
    /// Starting far in the past means the first tap after spawn can never count as the second half
    /// of a double tap.
    /// </summary>
    private float lastLeftTapTime = -999f;
    private float lastRightTapTime = -999f;
    private Vector3 strafeDirection;
    /// <summary>
    /// A strafe starts at 18 units/s and falls to 3.6 over 0.18 s; a 0.5 s cooldown then blocks the
    /// next one.
    /// </summary>
    private const float StrafeSpeed = 18f;
    private const float StrafeDuration = 0.18f;
    private const float StrafeCooldown = 0.5f;
    private const float StrafeStaminaCost = 0.2f;
    /// <summary>
    /// The second tap in the same direction must land within this many seconds of the first.
    /// </summary>
    private const float DoubleTapWindow = 0.3f;

    // Stamina Bar UI
    private CanvasGroup staminaBarGroup;
    /// <summary>
    /// Both stay null when no HUD canvas is found, which makes UpdateStaminaBarUI do nothing.
    /// </summary>
    private UnityEngine.UI.Image staminaFillImage;
    private float staminaBarAlpha;
    private float staminaBarFadeTimer;
    private const float StaminaBarFadeDelay = 1f;
    private const float StaminaBarFadeSpeed = 3f;

    // Camera shake
    private float shakeIntensity;
    /// <summary>
    /// Written by ShakeCamera and consumed by HandleCameraShake; a shakeDuration of zero means no
    /// shake is active.
    /// </summary>
    private float shakeDuration;
    private float shakeTimer;

    // Camera
    private float currentTilt;
    /// <summary>
    /// landingDip holds up to LandingImpactMax degrees that decay toward zero. It offsets pitch and
    /// lowers camera height by 0.15 units per degree. fovKick holds extra FOV degrees set by jumps,
    /// slides and strafes, which also decay toward zero.
    /// </summary>
    private float landingDip;
    private float fovKick;

    // Camera defaults
    private const float CameraBaseY = 0.6f;
    /// <summary>
    /// The camera's local Y while standing and while sliding; the height eases between the two.
    /// </summary>
    private const float SlideCameraY = 0.35f;

    // Weapon
    private float fireCooldown;
    /// <summary>
    /// fireCooldown holds the seconds until the next shot. isReloading is true for the whole of
    /// ReloadRoutine and blocks firing, weapon switching and starting another reload.
    /// </summary>
    private bool isReloading;

    private const float MaxTiltAngle = 4f;
    private const float LandingImpactMax = 3f;
    private const float BobSpeed = 14f;
    private const float BobAmount = 0.045f;

    /// <summary>
    /// Locks and hides the cursor, caches the camera and its starting FOV, and builds the dust
    /// effect and stamina bar before the first Update.
    /// </summary>
    private void Awake()
    {
        cc = GetComponent<CharacterController>();
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (cameraTransform != null)
            cam = cameraTransform.GetComponent<Camera>();
        // If cameraTransform has no Camera, cam stays null. FOV effects are then skipped, and
        // TryFire aims with Camera.main instead.
        if (cam != null)
            baseFOV = cam.fieldOfView;

        smoothCameraY = CameraBaseY;
        stamina = MaxStamina;

        CreateSlideDustVFX();
        CreateStaminaBarUI();
    }

    private void Update()
    {
        // A near-zero time scale counts as paused: no look, movement, camera, regen or weapon
        // handling runs.
        if (Time.timeScale < 0.01f) return;

        // Order matters here. HandleMovement sets isSprinting and stamina before HandleStamina
        // decides whether to regenerate. HandleCameraEffects writes the camera's local position
        // before HandleCameraShake adds its offset on top.
        HandleLook();
        HandleMovement();
        HandleStamina();
        HandleCameraEffects();
        HandleCameraShake();
        HandleRegen();
        HandleWeaponSwitch();
        HandleReload();
        HandleFire();
        UpdateStaminaBarUI();
    }

    /// <summary>
    /// Lets other scripts shake the player's camera. Overlapping requests merge by keeping the
    /// larger intensity and the larger duration, and the timer restarts at full strength. For
    /// example, a current (0.3, 0.5 s) shake plus a (0.1, 1 s) request gives 0.3 intensity decaying
    /// over a fresh 1 s. Does nothing if no PlayerController exists.
    /// </summary>
    public static void ShakeCamera(float intensity, float duration)
    {
        var player = FindAnyObjectByType<PlayerController>();
        if (player != null)
        {
            player.shakeIntensity = Mathf.Max(player.shakeIntensity, intensity);
            player.shakeDuration = Mathf.Max(player.shakeDuration, duration);
            player.shakeTimer = 0f;
        }
    }

    /// <summary>
    /// Fractional health carried between frames, so regen rates below one point per frame still add
    /// whole points.
    /// </summary>
    private float regenAccumulator;
    /// <summary>
    /// The camera's current local Y, eased toward its target each frame; Awake starts it at
    /// CameraBaseY.
    /// </summary>
    private float smoothCameraY;

    // === INPUT CALLBACKS ===
    public void OnMove(InputValue v) => moveInput = v.Get<Vector2>();
    /// <summary>
    /// Each PlayerInput message stores its latest value for the per-frame handlers to read.
    /// OnAttack and OnFire write the same flag, so either action fires.
    /// </summary>
    public void OnLook(InputValue v) => lookInput = v.Get<Vector2>();
    public void OnAttack(InputValue v) { fireHeld = v.isPressed; }
    public void OnFire(InputValue v) { fireHeld = v.isPressed; }
    public void OnInteract(InputValue v) { reloadPressed = v.isPressed; }
    public void OnNext(InputValue v) { nextWeapon = v.isPressed; }
    public void OnPrevious(InputValue v) { prevWeapon = v.isPressed; }

    // === MOVEMENT ===
    void HandleLook()
    {
        // Look input is scaled only by mouseSensitivity. Yaw turns the whole body, so movement
        // follows the view. Pitch is kept in a field clamped to ±maxPitchAngle (85 by default) and
        // written to the camera's rotation in HandleCameraEffects.
        float dx = lookInput.x * mouseSensitivity;

        transform.Rotate(0f, dx, 0f, Space.Self);

        pitch = Mathf.Clamp(pitch - lookInput.y * mouseSensitivity,
                            -maxPitchAngle, maxPitchAngle);
    }

    /// <summary>
    /// One movement step. It polls the jump, slide and sprint keys, updates sprint and stamina
    /// drain, then jump, gravity and the strafe and slide timers. Next it picks one horizontal mode
    /// (strafe, slide, or normal acceleration with friction) and moves the controller by velocity ×
    /// dt. The camera code later reads the flags and velocities it leaves behind.
    /// </summary>
    void HandleMovement()
    {
        // The same fallback of 5 is used in the camera code when RunData is missing.
        float baseMoveSpeed = runData != null ? runData.playerMoveSpeed : 5f;
        float dt = Time.deltaTime;

        // Ground check
        bool grounded = cc.isGrounded;

        // Jump and sprint detection
        var kb = Keyboard.current;
        // Without a keyboard all three stay false, so jump, slide and sprint are unavailable while
        // move and look still work.
        bool jumpPressed = kb != null && kb.spaceKey.wasPressedThisFrame;
        bool slidePressed = kb != null && kb.leftCtrlKey.isPressed;
        bool sprintHeld = kb != null && kb.leftShiftKey.isPressed;

        // Detect double-tap for air strafe
        DetectDoubleTapStrafe(kb, grounded);

        // Sprint state — can't sprint while sliding or strafing or exhausted
        bool wantsSprint = sprintHeld && grounded && !isSliding && !isStrafing && moveInput.sqrMagnitude > 0.01f && stamina > 0f && !isExhausted;
        // Sprint is recomputed every frame, so it stops at once when shift is released, movement
        // stops or the player leaves the ground.
        isSprinting = wantsSprint;

        if (isSprinting)
        {
            // The drain is per second. Running dry mid-sprint ends the sprint this frame and sets
            // exhaustion.
            stamina -= SprintStaminaDrain * dt;
            if (stamina <= 0f)
            {
                stamina = 0f;
                isSprinting = false;
                isExhausted = true;
            }
            // Keeping the regen delay at full while sprinting means regeneration begins 1.2 s
            // after the sprint ends.
            staminaRegenCooldown = StaminaRegenDelay;
        }

        // Smooth speed multiplier transition
        float targetSpeedMult = isSprinting ? SprintMultiplier : 1f;
        if (isExhausted) targetSpeedMult = ExhaustedSpeedMult;
        // MoveTowards changes the multiplier by at most 6 per second in either direction, so speed
        // ramps up and down instead of snapping.
        smoothSpeedMultiplier = Mathf.MoveTowards(smoothSpeedMultiplier, targetSpeedMult, SprintTransitionSpeed * dt);
        float moveSpeed = baseMoveSpeed * smoothSpeedMultiplier;

        // Landing detection (immediate from airtime)
        if (grounded && !wasGroundedLastFrame && airTime > 0.15f)
        {
            // The dip grows with time in the air: 0.4 s gives 2.4, and 0.5 s or more gives the cap
            // of 3. Falls of 0.15 s or less give no dip.
            landingDip = Mathf.Clamp(airTime * 6f, 0f, LandingImpactMax);
        }
        if (grounded)
            airTime = 0f;
        else
            airTime += dt;

        wasGroundedLastFrame = grounded;

        // Gravity & jump
        if (grounded)
        {
            // A small steady downward speed keeps the controller pressing into the floor, so
            // isGrounded stays true next frame without fall speed building up.
            if (verticalVelocity < 0f)
                verticalVelocity = -2f;

            // Jumps are refused during slides and strafes. A sprint jump also adds the forward
            // boost and a bigger FOV kick.
            if (jumpPressed && !isSliding && !isStrafing)
            {
                if (isSprinting)
                {
                    verticalVelocity = SprintJumpForce;
                    horizontalVelocity += transform.forward * SprintJumpForwardBoost;
                    fovKick = 6f;
                }
                else
                {
                    verticalVelocity = JumpForce;
                    fovKick = 3f;
                }
            }
        }
        else
        {
            // Gravity only acts in the air; a jump speed set above starts the climb in this
            // frame's Move.
            verticalVelocity += GravityForce * dt;
        }

        // Strafe cooldown timer
        if (strafeCooldownTimer > 0f)
            strafeCooldownTimer -= dt;

        // Strafe handling
        Vector3 moveDir;
        // During a strafe, horizontal velocity is overwritten rather than blended, so input and
        // earlier momentum are ignored. Speed follows a quadratic ease: at half time (strafeT 0.5)
        // it is 18 − 14.4 × 0.25 = 14.4 units/s, and it reaches 3.6 at the end.
        if (isStrafing)
        {
            strafeTimer -= dt;
            float strafeT = 1f - (strafeTimer / StrafeDuration);
            float decel = Mathf.Lerp(StrafeSpeed, StrafeSpeed * 0.2f, strafeT * strafeT);
            horizontalVelocity = strafeDirection * decel;
            // When the timer runs out the cooldown starts. The roughly 3.6 units/s left is where
            // normal movement picks up next frame.
            if (strafeTimer <= 0f)
            {
                isStrafing = false;
                strafeCooldownTimer = StrafeCooldown;
            }
        }

        // Slide cooldown timer
        else if (slideCooldownTimer > 0f)
            slideCooldownTimer -= dt;

        // Slide handling
        if (!isStrafing && !isExhausted && slidePressed && grounded && !isSliding && slideCooldownTimer <= 0f && horizontalVelocity.magnitude > baseMoveSpeed * 0.3f)
        {
            // A slide starts only when grounded, not strafing or exhausted, off cooldown, and
            // already above 30% of base speed (1.5 units/s at base 5). Its direction comes from
            // current velocity, not input.
            isSliding = true;
            slideDirection = horizontalVelocity.normalized;

            // Sprint slide is faster and longer
            bool sprintSlide = isSprinting || horizontalVelocity.magnitude > baseMoveSpeed * 1.3f;
            // A slide counts as a sprint slide when sprinting, or when moving faster than 1.3×
            // base speed (6.5 at base 5), for example just after a sprint jump. It lasts 0.9 s
            // instead of 0.3 s and costs 0.25 stamina instead of 0.15.
            currentSlideDuration = sprintSlide ? SprintSlideDuration : SlideDuration;
            currentSlideSpeed = sprintSlide ? SprintSlideSpeed : SlideSpeed;

            slideTimer = currentSlideDuration;

            // Slide FOV kick — bigger on sprint slide
            fovKick = sprintSlide ? 7f : 3f;

            // Consume stamina for sliding
            float slideCost = sprintSlide ? SprintSlideStaminaCost : SlideStaminaCost;
            // Unlike sprinting, a slide can start with less stamina than it costs; stamina then
            // clamps to zero and exhaustion is set.
            stamina -= slideCost;
            if (stamina <= 0f)
            {
                stamina = 0f;
                isExhausted = true;
            }
            staminaRegenCooldown = StaminaRegenDelay;

            if (slideDustVFX != null)
            {
                var emission = slideDustVFX.emission;
                emission.rateOverTime = sprintSlide ? 80f : 30f;
                slideDustVFX.Play();
            }
        }

        // A slide started above is handled in the same frame, so its speed applies at once.
        if (isSliding)
        {
            slideTimer -= dt;
            float speed = baseMoveSpeed * currentSlideSpeed;
            // Fast frontload, slow drag-off via ease-out curve
            float t = 1f - (slideTimer / currentSlideDuration);
            // t goes from 0 to 1 over the slide, and speed eases from its start value to half base
            // speed along t², so most of the speed is kept early. At base 5, a sprint slide is at
            // 13 − 10.5 × 0.25 ≈ 10.4 halfway through.
            float easedT = Mathf.Lerp(speed, baseMoveSpeed * 0.5f, t * t);
            horizontalVelocity = slideDirection * easedT;

            // Releasing the slide key or leaving the ground ends the slide early. Every ending
            // goes through EndSlide, so the cooldown and dust shutdown happen together.
            if (slideTimer <= 0f || !slidePressed || !grounded)
            {
                EndSlide();
            }
        }
        else if (!isStrafing)
        {
            // Normal movement
            moveDir = transform.right * moveInput.x + transform.forward * moveInput.y;
            // Diagonal input can exceed length 1, so it is normalized, while analog input below 1
            // keeps its partial speed.
            if (moveDir.sqrMagnitude > 1f) moveDir.Normalize();

            Vector3 targetVelocity = moveDir * moveSpeed;

            // Air acceleration is less than half the ground rate, so mid-air steering is weaker.
            // Friction applies only on the ground, so air momentum is kept until landing.
            float accel = grounded ? GroundAcceleration : AirAcceleration;

            if (grounded)
            {
                float magnitude = horizontalVelocity.magnitude;
                if (magnitude > 0.1f)
                {
                    float drop = magnitude * GroundFriction * dt;
                    // Speed is scaled down by GroundFriction × dt of itself, floored at zero.
                    // Below 0.1 units/s friction is skipped, which also keeps the division away
                    // from zero.
                    horizontalVelocity *= Mathf.Max(magnitude - drop, 0) / magnitude;
                }
            }

            Vector3 delta = targetVelocity - horizontalVelocity;
            if (delta.magnitude > 0.01f)
            {
                // Velocity moves toward the target by at most accel × dt per frame, and the step
                // is clamped to the remaining gap so it cannot overshoot. At 40 units/s² and 60
                // fps, each frame closes up to about 0.67 units/s.
                Vector3 step = delta.normalized * accel * dt;
                if (step.magnitude > delta.magnitude) step = delta;
                horizontalVelocity += step;
            }
        }

        // CharacterController.Move automatically collides with walls — no separate raycast needed

        // Final movement
        Vector3 finalMove = horizontalVelocity;
        finalMove.y = verticalVelocity;
        // Vertical and horizontal velocity go into one Move call per frame, which also resolves
        // collisions and updates isGrounded for the next frame.
        cc.Move(finalMove * dt);
    }

    /// <summary>
    /// Tracks the last tap time separately for left (A or left arrow) and right (D or right arrow);
    /// a second tap in the same direction within 0.3 s triggers a strafe. It only runs while
    /// grounded, not sliding or strafing, off cooldown, and with at least 0.2 stamina and no
    /// exhaustion, so taps made while blocked are not recorded.
    /// </summary>
    private void DetectDoubleTapStrafe(Keyboard kb, bool grounded)
    {
        if (kb == null || isStrafing || isSliding || !grounded) return;
        if (strafeCooldownTimer > 0f) return;
        if (stamina < StrafeStaminaCost || isExhausted) return;

        // Time.time is scaled game time, so the double-tap window stretches and shrinks with the
        // time scale.
        float now = Time.time;
        bool leftPressed = kb.aKey.wasPressedThisFrame || kb.leftArrowKey.wasPressedThisFrame;
        bool rightPressed = kb.dKey.wasPressedThisFrame || kb.rightArrowKey.wasPressedThisFrame;

        if (leftPressed)
        {
            if (now - lastLeftTapTime < DoubleTapWindow)
            {
                // Double-tap left detected — strafe left
                TriggerStrafe(-transform.right);
                // Resetting the timestamp makes a third quick tap begin a new pair instead of
                // firing a second strafe. The early return stops a right tap in the same frame
                // from also strafing.
                lastLeftTapTime = -999f;
                return;
            }
            lastLeftTapTime = now;
        }

        if (rightPressed)
        {
            if (now - lastRightTapTime < DoubleTapWindow)
            {
                // Double-tap right detected — strafe right
                TriggerStrafe(transform.right);
                lastRightTapTime = -999f;
                return;
            }
            lastRightTapTime = now;
        }
    }

    /// <summary>
    /// Starts a strafe that HandleMovement runs for StrafeDuration. The guard in
    /// DetectDoubleTapStrafe ensures stamina covers the 0.2 cost, so a strafe does not cause
    /// exhaustion.
    /// </summary>
    private void TriggerStrafe(Vector3 direction)
    {
        isStrafing = true;
        strafeDirection = direction.normalized;
        strafeTimer = StrafeDuration;
        fovKick = 4f;

        stamina -= StrafeStaminaCost;
        if (stamina < 0f) stamina = 0f;
        staminaRegenCooldown = StaminaRegenDelay;

        // Gives the camera roll an instant start (+8 for left, −8 for right); HandleCameraEffects
        // then eases it toward ±10. The equality holds for left strafes because the caller passes
        // -transform.right in the same frame.
        currentTilt = direction == -transform.right ? 8f : -8f;
    }

    /// <summary>
    /// Sets emission to zero instead of stopping the system, so dust already emitted finishes its
    /// lifetime in world space.
    /// </summary>
    void EndSlide()
    {
        isSliding = false;
        slideCooldownTimer = SlideCooldown;
        if (slideDustVFX != null)
        {
            var emission = slideDustVFX.emission;
            emission.rateOverTime = 0f;
        }
    }

    /// <summary>
    /// Stamina regenerates only when not sprinting, and the regen delay counts down first. Starting
    /// a slide or strafe, and each sprint frame, resets the delay to 1.2 s. With 0.4 stamina left,
    /// normal regen refills the missing 0.6 in about 1.7 s once the delay ends.
    /// </summary>
    private void HandleStamina()
    {
        if (isSprinting)
        {
            return;
        }

        if (staminaRegenCooldown > 0f)
        {
            staminaRegenCooldown -= Time.deltaTime;
        }
        else if (stamina < MaxStamina)
        {
            float regenRate = isExhausted ? ExhaustedRegenRate : StaminaRegenRate;
            stamina = Mathf.Min(MaxStamina, stamina + regenRate * Time.deltaTime);

            // Exhaustion clears at 0.35 rather than at full, so the player can act again before
            // the bar refills.
            if (isExhausted && stamina >= ExhaustedRecoverAt)
            {
                isExhausted = false;
            }
        }
    }

    /// <summary>
    /// Rebuilds the camera's local height and rotation from movement state each frame. Tilt,
    /// landing dip, FOV kick and height are eased with Lerp factors of k × dt, which move a fixed
    /// share of the remaining gap per frame. Position Y and rotation are set outright, not added
    /// to.
    /// </summary>
    private void HandleCameraEffects()
    {
        if (cameraTransform == null) return;

        float dt = Time.deltaTime;

        // Calculate target tilt from strafe input (4 degrees max)
        float targetTilt = -moveInput.x * MaxTiltAngle;
        // Full left strafe input gives a +4 degree roll, or +4.8 while sprinting.
        if (isSprinting)
        {
            targetTilt *= 1.2f; // Slightly increase tilt during sprint
        }

        // Override tilt during strafe
        if (isStrafing)
        {
            // During a strafe the roll target is +10 for a left strafe and −10 for a right one,
            // whatever the input.
            targetTilt = (Vector3.Dot(strafeDirection, transform.right) < 0f) ? 10f : -10f;
        }

        // Smoothly lerp tilt
        currentTilt = Mathf.Lerp(currentTilt, targetTilt, 18f * dt);

        // Landing dip: decay
        landingDip = Mathf.Lerp(landingDip, 0f, 14f * dt);

        // FOV kick decay
        fovKick = Mathf.Lerp(fovKick, 0f, 10f * dt);

        // Head bob during movement (based on horizontal speed)
        float bobOffset = 0f;
        // Bob plays only while grounded, moving faster than about 0.7 units/s (squared speed 0.5),
        // and neither sliding nor strafing. Otherwise bobOffset stays 0 and the height eases back.
        if (cc.isGrounded && horizontalVelocity.sqrMagnitude > 0.5f && !isSliding && !isStrafing)
        {
            float baseRun = runData != null ? runData.playerMoveSpeed : 5f;
            float speedMult = horizontalVelocity.magnitude / Mathf.Max(1f, baseRun);

            // Calculate bob time factor - as we sprint longer, increase effectiveness of bobbing
            float sprintTimeFactor = (smoothSpeedMultiplier - 1f) / Mathf.Max(0.01f, (SprintMultiplier - 1f));
            // sprintTimeFactor maps the speed multiplier from 1..3 onto 0..1. Lerp clamps it, so
            // the exhausted 0.7 multiplier adds no boost and full sprint gives 1.5×. Bob frequency
            // and amplitude both grow with speed relative to base.
            float bobBoost = Mathf.Lerp(1f, 1.5f, sprintTimeFactor);

            float effectiveBobSpeed = BobSpeed * speedMult * bobBoost;
            bobOffset = Mathf.Sin(Time.time * effectiveBobSpeed) * BobAmount * speedMult * bobBoost;
        }

        // FOV: kick + speed-based expansion
        if (cam != null)
        {
            float baseMoveSpeed = runData != null ? runData.playerMoveSpeed : 5f;
            // At or below base speed this adds nothing. Each base-speed multiple above it adds 4
            // degrees, capped at 8; for example, 15 units/s at base 5 gives (3 − 1) × 4 = 8.
            float speedFactor = Mathf.Clamp((horizontalVelocity.magnitude / Mathf.Max(1f, baseMoveSpeed) - 1f) * 4f, 0f, 8f);

            // Sprint boost grows with the sprint speed multiplier
            float sprintTimeFactor = (smoothSpeedMultiplier - 1f) / (SprintMultiplier - 1f);
            // Unlike the bob version, this factor is not clamped. Full sprint adds 5 degrees, and
            // the exhausted multiplier of 0.7 gives −0.15 × 5 = −0.75.
            float sprintSpeedBoost = sprintTimeFactor * 5f; // Caps at 5 at full sprint

            // The FOV target is recomputed from baseFOV every frame, so kicks do not stack
            // permanently.
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, baseFOV + fovKick + speedFactor + sprintSpeedBoost, 8f * dt);
        }

        // Smoothly lerp camera height (slide drops, normal stays base)
        float smoothBase = isSliding ? SlideCameraY : CameraBaseY;
        // The landing dip does not lower the camera during slides; a full dip of 3 lowers it by
        // 0.45.
        float dip = isSliding ? 0f : landingDip * 0.15f;
        float targetY = smoothBase + bobOffset - dip;

        // Don't let slide drop camera too low
        targetY = Mathf.Max(targetY, 0.25f);

        // Height eases at 12 × dt per frame, so a slide's drop to 0.35 reads as a gradual crouch
        // rather than a snap.
        smoothCameraY = Mathf.Lerp(smoothCameraY, targetY, 12f * dt);

        Vector3 camPos = cameraTransform.localPosition;
        // X is reset too, so last frame's shake offset does not carry over.
        camPos.x = 0f;
        camPos.y = smoothCameraY;
        cameraTransform.localPosition = camPos;

        // Roll comes from currentTilt, and the landing dip is taken off pitch, so the view kicks
        // on landing and recovers as the dip decays. Yaw stays zero because the body carries it.
        cameraTransform.localEulerAngles = new Vector3(pitch - landingDip, 0f, currentTilt);
    }

    /// <summary>
    /// Runs after HandleCameraEffects, so its random offset is added to the freshly set position
    /// and lasts one frame before being overwritten. Intensity falls linearly to zero: halfway
    /// through a 0.4 s shake of 0.2, the offset is at most 0.1 units.
    /// </summary>
    private void HandleCameraShake()
    {
        if (shakeDuration <= 0f) return;
        shakeTimer += Time.deltaTime;
        if (shakeTimer >= shakeDuration)
        {
            shakeDuration = 0f;
            shakeIntensity = 0f;
            shakeTimer = 0f;
            return;
        }
        float shakePercent = 1f - shakeTimer / shakeDuration;
        float currentShake = shakeIntensity * shakePercent;
        if (cameraTransform != null)
        {
            Vector3 shakeOffset = Random.insideUnitSphere * currentShake;
            shakeOffset.z = 0f; // Don't shake on depth
            cameraTransform.localPosition += shakeOffset;
        }
    }

    /// <summary>
    /// Builds the slide dust at runtime as a child placed just below and behind the player's
    /// origin. It is a looping world-space emitter of small specks that shrink and fade out, so
    /// they stay where they were kicked up while the player slides on. Emission starts at zero and
    /// the system is stopped until a slide plays it.
    /// </summary>
    private void CreateSlideDustVFX()
    {
        GameObject vfxObj = new GameObject("SlideDustVFX");
        vfxObj.transform.SetParent(transform);
        vfxObj.transform.localPosition = new Vector3(0f, -0.5f, -0.3f);

        slideDustVFX = vfxObj.AddComponent<ParticleSystem>();

        // Main module
        var main = slideDustVFX.main;
        main.duration = 1f;
        main.loop = true;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.7f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.8f, 2.5f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.02f, 0.08f);
        main.startColor = new ParticleSystem.MinMaxGradient(
            new Color(0.55f, 0.42f, 0.28f, 0.6f),
            new Color(0.45f, 0.35f, 0.22f, 0.4f)
        );
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        main.gravityModifier = new ParticleSystem.MinMaxCurve(0.4f);
        main.maxParticles = 300;

        // Emission
        var emission = slideDustVFX.emission;
        emission.rateOverTime = 0f; // Start off, enabled during slide

        // Shape - cone emitting down
        var shape = slideDustVFX.shape;
        shape.shapeType = ParticleSystemShapeType.Cone;
        shape.angle = 35f;
        shape.radius = 0.25f;
        shape.rotation = new Vector3(-70f, 0f, 0f);

        // Size over lifetime
        var sizeOverLifetime = slideDustVFX.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        AnimationCurve sizeCurve = new AnimationCurve(
            new Keyframe(0f, 0.6f),
            new Keyframe(0.2f, 1f),
            new Keyframe(1f, 0.3f)
        );
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);

        // Color over lifetime
        var colorOverLifetime = slideDustVFX.colorOverLifetime;
        colorOverLifetime.enabled = true;
        Gradient grad = new Gradient();
        grad.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(new Color(0.55f, 0.42f, 0.28f), 0f),
                new GradientColorKey(new Color(0.50f, 0.40f, 0.30f), 0.5f),
                new GradientColorKey(new Color(0.45f, 0.38f, 0.28f), 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(0.5f, 0f),
                new GradientAlphaKey(0.3f, 0.5f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        colorOverLifetime.color = grad;

        // Rotation over lifetime
        var rotOverLifetime = slideDustVFX.rotationOverLifetime;
        rotOverLifetime.enabled = true;
        rotOverLifetime.z = new ParticleSystem.MinMaxCurve(-180f, 180f);

        // Noise for natural drift
        var noise = slideDustVFX.noise;
        noise.enabled = true;
        noise.strength = new ParticleSystem.MinMaxCurve(0.3f);
        noise.frequency = 2f;
        noise.scrollSpeed = new ParticleSystem.MinMaxCurve(0.5f);
        noise.damping = true;

        // Renderer
        var renderer = vfxObj.GetComponent<ParticleSystemRenderer>();
        Material mat = new Material(Shader.Find("Universal Render Pipeline/Particles/Unlit"));
        mat.SetColor("_BaseColor", Color.white);
        mat.SetFloat("_Surface", 1f); // Transparent
        renderer.material = mat;
        // Mesh render mode draws each particle with the circle mesh built below, and the size
        // limits bound how large a speck can appear on screen.
        renderer.renderMode = ParticleSystemRenderMode.Mesh;
        renderer.mesh = CreateCircleMesh();
        renderer.minParticleSize = 0.001f;
        renderer.maxParticleSize = 0.04f;

        slideDustVFX.Stop();
    }

    /// <summary>
    /// Builds a flat 12-segment triangle fan of radius 0.5 in the XY plane, with vertex 0 at the
    /// centre and vertices 1..12 on the rim. Each triangle joins the centre with rim vertices i+1
    /// and i+2, and the modulo wraps the last one back to vertex 1 (i = 11 gives 0, 12, 1). UVs map
    /// the rim onto the circle inside the unit square.
    /// </summary>
    private Mesh CreateCircleMesh()
    {
        Mesh mesh = new Mesh();
        mesh.name = "DustSpeck";

        int segments = 12;
        Vector3[] vertices = new Vector3[segments + 1];
        int[] triangles = new int[segments * 3];
        Vector2[] uv = new Vector2[segments + 1];

        vertices[0] = Vector3.zero;
        uv[0] = new Vector2(0.5f, 0.5f);

        for (int i = 0; i < segments; i++)
        {
            float angle = ((float)i / segments) * Mathf.PI * 2f;
            vertices[i + 1] = new Vector3(Mathf.Cos(angle) * 0.5f, Mathf.Sin(angle) * 0.5f, 0f);
            uv[i + 1] = new Vector2(Mathf.Cos(angle) * 0.5f + 0.5f, Mathf.Sin(angle) * 0.5f + 0.5f);

            triangles[i * 3] = 0;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = ((i + 1) % segments) + 1;
        }

        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.uv = uv;
        mesh.RecalculateNormals();

        return mesh;
    }

    /// <summary>
    /// Looks for a screen-space overlay canvas named exactly "HUD"; without one, no bar is created.
    /// The bar is a 200 × 6 pixel strip anchored at the bottom centre, 30 pixels up, and starts
    /// invisible. The fill stretches inside it with a 1-pixel border, and UpdateStaminaBarUI later
    /// drives its width through anchorMax.x.
    /// </summary>
    private void CreateStaminaBarUI()
    {
        // Find the HUD canvas
        Canvas hudCanvas = null;
        foreach (var c in FindObjectsByType<Canvas>(FindObjectsSortMode.None))
        {
            if (c.renderMode == RenderMode.ScreenSpaceOverlay && c.gameObject.name == "HUD")
            {
                hudCanvas = c;
                break;
            }
        }
        if (hudCanvas == null) return;

        // Create stamina bar container
        GameObject barRoot = new GameObject("StaminaBar");
        barRoot.AddComponent<RectTransform>();
        barRoot.transform.SetParent(hudCanvas.transform, false);
        staminaBarGroup = barRoot.AddComponent<CanvasGroup>();
        staminaBarGroup.alpha = 0f;

        RectTransform barRect = barRoot.GetComponent<RectTransform>();
        barRect.anchorMin = new Vector2(0.5f, 0f);
        barRect.anchorMax = new Vector2(0.5f, 0f);
        barRect.pivot = new Vector2(0.5f, 0f);
        barRect.anchoredPosition = new Vector2(0f, 30f);
        barRect.sizeDelta = new Vector2(200f, 6f);

        // Background bar
        GameObject bgObj = new GameObject("StaminaBG");
        bgObj.transform.SetParent(barRoot.transform, false);
        UnityEngine.UI.Graphic bg = bgObj.AddComponent<UnityEngine.UI.Image>();
        bg.color = new Color(0f, 0f, 0f, 0.5f);
        RectTransform bgRect = bgObj.GetComponent<RectTransform>();
        bgRect.anchorMin = Vector2.zero;
        bgRect.anchorMax = Vector2.one;
        bgRect.offsetMin = Vector2.zero;
        bgRect.offsetMax = Vector2.zero;

        // Fill bar
        GameObject fillObj = new GameObject("StaminaFill");
        fillObj.transform.SetParent(barRoot.transform, false);
        staminaFillImage = fillObj.AddComponent<UnityEngine.UI.Image>();
        staminaFillImage.color = new Color(0.3f, 0.8f, 1f, 0.9f);
        RectTransform fillRect = fillObj.GetComponent<RectTransform>();
        fillRect.anchorMin = new Vector2(0f, 0f);
        fillRect.anchorMax = new Vector2(1f, 1f);
        fillRect.pivot = new Vector2(0f, 0.5f);
        fillRect.offsetMin = new Vector2(1f, 1f);
        fillRect.offsetMax = new Vector2(-1f, -1f);
    }

    private void UpdateStaminaBarUI()
    {
        if (staminaBarGroup == null) return;

        if (staminaFillImage != null)
        {
            RectTransform fillRect = staminaFillImage.GetComponent<RectTransform>();
            // The fill's right anchor tracks the stamina fraction, so 0.25 stamina fills a quarter
            // of the bar; resetting offsetMax keeps the 1-pixel inset.
            fillRect.anchorMax = new Vector2(Mathf.Clamp01(stamina / MaxStamina), 1f);
            fillRect.offsetMax = new Vector2(-1f, -1f);

            // Color: light blue normally → red when exhausted
            Color staminaColor;
            if (isExhausted)
            {
                staminaColor = new Color(0.9f, 0.15f, 0.1f, 0.95f);
            }
            else
            {
                staminaColor = new Color(0.3f, 0.8f, 1f, 0.9f);
            }
            // The colour eases toward red while exhausted and back to blue after recovery, rather
            // than switching instantly.
            staminaFillImage.color = Color.Lerp(staminaFillImage.color, staminaColor, 10f * Time.deltaTime);
        }

        // Fade in when stamina is changing or actively in use
        bool staminaChanging = stamina < MaxStamina * 0.99f;

        // Below 99% stamina the bar fades in over about a third of a second (alpha speed 3 per
        // second). Once full, it stays for 1 s and then fades out at the same speed.
        if (staminaChanging)
        {
            // Reset fade timer when stamina is being used or regenerated
            staminaBarFadeTimer = StaminaBarFadeDelay;
            staminaBarAlpha = Mathf.MoveTowards(staminaBarAlpha, 1f, StaminaBarFadeSpeed * Time.deltaTime);
        }
        else
        {
            // Start fade delay timer when stamina is full
            staminaBarFadeTimer -= Time.deltaTime;
            if (staminaBarFadeTimer <= 0f)
            {
                staminaBarAlpha = Mathf.MoveTowards(staminaBarAlpha, 0f, StaminaBarFadeSpeed * Time.deltaTime);
            }
        }

        staminaBarGroup.alpha = staminaBarAlpha;
    }

    // === REGEN ===
    void HandleRegen()
    {
        // Regen is off without RunData or with a rate of zero or less.
        if (runData == null || runData.healthRegenPerSecond <= 0f) return;
        if (runData.playerHealth >= runData.playerMaxHealth)
        {
            regenAccumulator = 0f;
            return;
        }
        // Whole points are added only once the accumulator passes 1, and the fraction is kept. At
        // 2.5 per second and 60 fps, each frame adds about 0.042, so a point lands every 24
        // frames. At full health the accumulator is cleared, so no stored fraction is applied
        // after taking damage.
        regenAccumulator += runData.healthRegenPerSecond * Time.deltaTime;
        if (regenAccumulator < 1f) return;
        int gain = Mathf.FloorToInt(regenAccumulator);
        regenAccumulator -= gain;
        runData.playerHealth = Mathf.Min(runData.playerHealth + gain, runData.playerMaxHealth);
        // The health event fires only on frames where health rose.
        runData.onHealthChanged?.Invoke();
    }

    // === WEAPON ===
    void HandleWeaponSwitch()
    {
        // While reloading the switch flags are left as they are, so a pending switch can still
        // apply once the reload finishes.
        if (isReloading) return;
        if (weaponController == null) return;
        if (nextWeapon)
        {
            nextWeapon = false;
            weaponController.EquipNext();
        }
        if (prevWeapon)
        {
            prevWeapon = false;
            weaponController.EquipPrevious();
        }
    }

    void HandleReload()
    {
        // Triggered by OnInteract input action (R key)
        if (reloadPressed || (Keyboard.current != null && Keyboard.current.rKey.wasPressedThisFrame))
        {
            // A reload starts from either the input-action flag or a direct R key poll; the flag
            // is cleared only when a reload actually starts.
            if (!isReloading)
            {
                reloadPressed = false;
                StartCoroutine(ReloadRoutine());
            }
        }
    }

    /// <summary>
    /// Runs the reload as a coroutine. The weapon's reload time and magazine size are read at the
    /// start (1.5 s and 12 without a WeaponController), and the animation plays for the same
    /// duration. RunData is refilled only after the wait, and isReloading stays true for the whole
    /// span.
    /// </summary>
    IEnumerator ReloadRoutine()
    {
        isReloading = true;
        float reloadTime = weaponController != null ? weaponController.GetReloadTime() : 1.5f;
        int mag = weaponController != null ? weaponController.GetMagazineSize() : 12;

        // Play reload animation (weapon drops down and back up)
        if (weaponController != null)
            weaponController.PlayReloadAnimation(reloadTime);

        yield return new WaitForSeconds(reloadTime);
        runData?.Reload(mag);
        isReloading = false;
    }

    /// <summary>
    /// The cooldown only ticks while fire is held and no reload is running, so a partly elapsed
    /// cooldown is kept across a release. Fire rate is the number of seconds between shots: the
    /// 0.25 fallback gives four shots per second.
    /// </summary>
    void HandleFire()
    {
        if (isReloading || !fireHeld) return;
        fireCooldown -= Time.deltaTime;
        if (fireCooldown > 0f) return;
        float fireRate = weaponController != null ? weaponController.GetFireRate() : 0.25f;
        fireCooldown = fireRate;
        TryFire();
    }

    void TryFire()
    {
        // Check for empty ammo
        if (runData != null && runData.currentAmmo <= 0)
        {
            // With both magazine and reserve empty, the knife is equipped if present and the shot
            // goes on as a knife swing; otherwise an empty click starts a reload.
            if (runData.reserveAmmo <= 0 && weaponController != null && weaponController.HasWeaponNamed("Knife"))
            {
                weaponController.TryEquipWeaponNamed("Knife");
            }
            else
            {
                if (!isReloading)
                    StartCoroutine(ReloadRoutine());
                return;
            }
        }
        // Aim comes from the player camera, or Camera.main if none was cached; with neither,
        // nothing fires.
        Camera fireCam = cam != null ? cam : Camera.main;
        if (fireCam == null) return;
        int pellets = weaponController != null ? weaponController.GetShotPattern().pellets : 1;
        float spread = weaponController != null ? weaponController.GetShotPattern().spread : 0f;
        for (int i = 0; i < pellets; i++)
        {
            Vector3 shotDir = fireCam.transform.forward;
            // Spread applies only to multi-pellet patterns. Each pellet gets independent random
            // angles within ±spread/2 on the camera's right and up axes, converted with tan, so a
            // spread of 10 tilts each axis by up to 5 degrees before normalizing.
            if (spread > 0f && pellets > 1)
            {
                shotDir += fireCam.transform.right * Mathf.Tan(Random.Range(-spread * 0.5f, spread * 0.5f) * Mathf.Deg2Rad);
                shotDir += fireCam.transform.up * Mathf.Tan(Random.Range(-spread * 0.5f, spread * 0.5f) * Mathf.Deg2Rad);
                shotDir.Normalize();
            }
            bool fired = weaponController != null
                ? weaponController.FireShot(shotDir)
                : FallbackFire(fireCam.transform.position, shotDir);
            // A shot that returns false stops the rest of this volley's pellets; FallbackFire
            // returns false when ammo cannot be consumed.
            if (!fired) break;
        }
    }

    /// <summary>
    /// Casts up to 200 units against all layers, triggers included, and damages the first
    /// EnemyController found on, above or below the hit collider. Damage is RunData's playerDamage
    /// but at least 1. When TakeHit returns true, the first EnemySpawner found is notified with the
    /// hit point.
    /// </summary>
    void DoHitRaycast(Vector3 origin, Vector3 direction)
    {
        RaycastHit hit;
        if (!Physics.Raycast(origin, direction, out hit, 200f, ~0, QueryTriggerInteraction.Collide)) return;

        // Search collider, then parent, then children to find EnemyController
        // (hitboxes are often sibling objects, not parent/child)
        EnemyController enemy = hit.collider.GetComponent<EnemyController>()
            ?? hit.collider.GetComponentInParent<EnemyController>()
            ?? hit.collider.GetComponentInChildren<EnemyController>();

        if (enemy == null) return;

        int damage = runData != null ? Mathf.Max(1, runData.playerDamage) : 1;
        if (enemy.TakeHit(damage))
        {
            FindAnyObjectByType<EnemySpawner>()?.OnEnemyDefeated(runData, hit.point);
        }
    }

    /// <summary>
    /// Used only when no WeaponController is assigned. Ammo is consumed before the ray is cast;
    /// false means no shot was made, which ends the pellet loop in TryFire.
    /// </summary>
    bool FallbackFire(Vector3 origin, Vector3 direction)
    {
        if (runData == null || !runData.ConsumeAmmo()) return false;
        DoHitRaycast(origin, direction);
        return true;
    }
}
