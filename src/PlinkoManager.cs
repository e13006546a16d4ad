/*
 * Runs the drop phase of a Plinko round. Arrow or A/D keys slide a launch point along x. Space, or
 * a left click not over UI, takes a ball from the "PlinkoBall" pool and fires it downward, and S
 * ends the phase at once. Each drop spends one of runData.plinkoBallsAvailable and raises
 * ballsInFlight, and PlinkoBallReturn calls OnBallLanded to lower it again. Once no balls remain
 * and none are in flight, the phase ends after a short delay by showing the summary screen or,
 * without one, telling GameManager. While PlinkoShop.IsOpen is true, aiming and dropping are
 * ignored.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// Handles ball drops and tracking during the Plinko mini-game.
/// Balls are spawned from <see cref="ObjectPooler"/> tagged <c>PlinkoBall</c>.
/// </summary>
public class PlinkoManager : MonoBehaviour
{
    /// <summary>
    /// Must match the tag PlinkoBallReturn checks, because both the pool lookup and the floor
    /// trigger key on the same string.
    /// </summary>
    private const string BallPoolTag = "PlinkoBall";

    [Header("Data")]
    [SerializeField] private RunData runData;

    [Header("Launch Settings")]
    [SerializeField] private Transform launchPoint;

    /// <summary>
    /// Half-width of the random x offset for each drop; a value of 0.3 spawns anywhere from 0.3
    /// left to 0.3 right of the launch point.
    /// </summary>
    [SerializeField] private float launchXJitter;

    /// <summary>
    /// Bounds of the random downward impulse; with the defaults each ball gets between 3 and 6.
    /// </summary>
    [SerializeField] private float launchForceMin = 3f;
    [SerializeField] private float launchForceMax = 6f;

    /// <summary>
    /// World units per second the launch point slides while a direction key is held.
    /// </summary>
    [SerializeField] private float launchMoveSpeed = 8f;

    /// <summary>
    /// World-space x range the launch point is clamped to after each move.
    /// </summary>
    [SerializeField] private float launchMinX = -2.5f;

    [SerializeField] private float launchMaxX = 2.5f;

    [Header("Aim Indicator")]
    [SerializeField] private Transform aimIndicator;
    /// <summary>
    /// Height of the indicator above the launch point; the scale applies only to an indicator
    /// created by EnsureAimIndicator.
    /// </summary>
    [SerializeField] private float aimIndicatorYOffset = 0.15f;
    [SerializeField] private Vector3 aimIndicatorScale = new Vector3(0.15f, 0.15f, 0.15f);

    [Header("References")]
    [SerializeField] private SummaryScreen summaryScreen;

    /// <summary>
    /// Balls launched and not yet reported as landed; the phase can only end on its own once this
    /// reaches zero.
    /// </summary>
    private int ballsInFlight;
    /// <summary>
    /// Set once by EndPhase and never cleared, so it stops input, launches and further endings.
    /// </summary>
    private bool phaseEnded;

    private void Update()
    {
        if (phaseEnded || runData == null)
        {
            return;
        }

        // The launch point moves before the indicator follows it and before any drop, so a ball
        // spawns at this frame's aim. HandleDropInput runs outside the check because it tests the
        // shop itself.
        if (!PlinkoShop.IsOpen)
        {
            HandleLaunchPointInput();
            UpdateAimIndicator();
        }

        HandleDropInput();
    }

    private void Start()
    {
        // The cursor is shown and unlocked so clicks can reach the shop buttons and drop balls.
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        EnsureAimIndicator();
        ScalePegs();
        EnsureShop();
        // With no balls to spend, the phase ends at once, without the delay used after the last
        // landing.
        if (runData != null && runData.plinkoBallsAvailable <= 0)
        {
            EndPhase();
        }
    }

    public void LaunchBall()
    {
        if (phaseEnded || runData == null)
        {
            return;
        }

        if (runData.plinkoBallsAvailable <= 0)
        {
            return;
        }

        ObjectPooler plinkoPool = ObjectPooler.GetPool(BallPoolTag);
        if (plinkoPool == null)
        {
            return;
        }

        GameObject ball = plinkoPool.GetPooledObject();
        if (ball == null)
        {
            return;
        }

        AudioManager.Play(AudioManager.SFX.BallDrop, 0.8f, 0.1f);

        // Without a launch point, balls spawn at world (jitter, 8, 0).
        Vector3 spawnBase = launchPoint != null
            ? launchPoint.position
            : Vector3.up * 8f;
        float jitter = Random.Range(-launchXJitter, launchXJitter);
        ball.transform.position = spawnBase + new Vector3(jitter, 0f, 0f);
        ball.SetActive(true);

        // A pooled ball may come back with leftover velocity or kinematic state, so its physics is
        // reset before the impulse. Freezing Z position and X/Y rotation keeps it on the board's
        // plane, and continuous detection keeps fast balls from passing through pegs.
        if (ball.TryGetComponent(out Rigidbody rb))
        {
            rb.isKinematic = false;
            rb.useGravity = true;
            rb.constraints = RigidbodyConstraints.FreezePositionZ | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY;
            rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            rb.WakeUp();

            float force = Random.Range(launchForceMin, launchForceMax);
            rb.AddForce(Vector3.down * force, ForceMode.Impulse);
        }

        // The ball is counted even if it has no Rigidbody. Raising onCurrencyChanged makes
        // PlinkoShop refresh its ball count and buttons.
        runData.plinkoBallsAvailable--;
        ballsInFlight++;
        runData.onCurrencyChanged?.Invoke();
    }

    public void OnBallLanded()
    {
        // Called by PlinkoBallReturn after the ball has been pooled or hidden.
        ballsInFlight--;
        CheckEndCondition();
    }

    public void SkipPhase()
    {
        EndPhase();
    }

    private void CheckEndCondition()
    {
        if (phaseEnded)
        {
            return;
        }

        // A null runData counts as having no balls left, so only ballsInFlight decides.
        if ((runData == null || runData.plinkoBallsAvailable <= 0) && ballsInFlight <= 0)
        {
            // If more balls land after the last drop, each can start its own delay; EndPhase's
            // guard lets only the first one act.
            StartCoroutine(EndPhaseDelayed());
        }
    }

    private IEnumerator EndPhaseDelayed()
    {
        yield return new WaitForSeconds(1.5f);
        EndPhase();
    }

    private void EndPhase()
    {
        if (phaseEnded)
        {
            return;
        }

        // Set before the summary is shown so Update and LaunchBall stop in the same frame.
        phaseEnded = true;

        if (summaryScreen != null)
        {
            summaryScreen.Show();
        }
        else
        {
            GameManager.Instance?.OnPlinkoComplete();
        }
    }

    /// <summary>
    /// A / D or the arrow keys slide the launch empty (and the aim indicator with it) while the shop is closed.
    /// </summary>
    private void HandleLaunchPointInput()
    {
        if (launchPoint == null)
        {
            return;
        }

        float x = 0f;
        Keyboard kb = Keyboard.current;
        if (kb != null)
        {
            if (kb.aKey.isPressed || kb.leftArrowKey.isPressed)
            {
                x -= 1f;
            }

            if (kb.dKey.isPressed || kb.rightArrowKey.isPressed)
            {
                x += 1f;
            }
        }

        // Holding left and right together cancels to zero, so the launch point stays put.
        if (Mathf.Abs(x) < 0.001f)
        {
            return;
        }

        Vector3 pos = launchPoint.position;
        // Example: at speed 8 and a 0.016 s frame, holding D moves the point 0.128 to the right;
        // from x 2.45 it is clamped to 2.5.
        pos.x += x * launchMoveSpeed * Time.deltaTime;
        pos.x = Mathf.Clamp(pos.x, launchMinX, launchMaxX);
        launchPoint.position = pos;
    }

    private void HandleDropInput()
    {
        if (PlinkoShop.IsOpen)
        {
            return;
        }

        bool wantDrop = false;

        Keyboard kb = Keyboard.current;
        if (kb != null && kb.sKey.wasPressedThisFrame)
        {
            // Bail out early so Space/mouse can’t also drop a ball.
            SkipPhase();
            return;
        }

        if (kb != null && kb.spaceKey.wasPressedThisFrame)
        {
            wantDrop = true;
        }

        Mouse mouse = Mouse.current;
        // A click counts only when the pointer isn't over a UI element, so pressing shop buttons
        // doesn't also drop a ball; with no EventSystem, every click drops.
        if (!wantDrop && mouse != null && mouse.leftButton.wasPressedThisFrame)
        {
            if (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject())
            {
                wantDrop = true;
            }
        }

        if (wantDrop)
        {
            LaunchBall();
        }
    }

    private void EnsureShop()
    {
        // A shop created here has no serialized runData and takes it from GameManager in its own
        // Start.
        if (FindAnyObjectByType<PlinkoShop>() != null)
        {
            return;
        }

        GameObject shopGo = new GameObject("PlinkoShop");
        shopGo.AddComponent<PlinkoShop>();
    }

    private void EnsureAimIndicator()
    {
        if (aimIndicator != null)
        {
            return;
        }

        // The indicator is a plain sphere parented to this object, and its collider is removed so
        // falling balls pass through it.
        GameObject indicator = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        indicator.name = "AimIndicator";
        indicator.transform.SetParent(transform, false);
        indicator.transform.localScale = aimIndicatorScale;

        Collider col = indicator.GetComponent<Collider>();
        if (col != null)
        {
            Destroy(col);
        }

        Renderer r = indicator.GetComponent<Renderer>();
        if (r != null)
        {
            r.material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            r.material.color = new Color(1f, 0.85f, 0.15f, 1f);
        }

        aimIndicator = indicator.transform;
        UpdateAimIndicator();
    }

    private void UpdateAimIndicator()
    {
        if (aimIndicator == null || launchPoint == null)
        {
            return;
        }

        // Example: a launch point at (1, 8, 0) with the default offset puts the indicator at (1,
        // 8.15, 0).
        Vector3 pos = aimIndicator.position;
        pos.x = launchPoint.position.x;
        pos.y = launchPoint.position.y + aimIndicatorYOffset;
        pos.z = launchPoint.position.z;
        aimIndicator.position = pos;
    }

    private void ScalePegs()
    {
        // Every sphere collider in the scene is scanned, but only objects whose names start with
        // "Peg_" are changed.
        SphereCollider[] allSpheres = FindObjectsByType<SphereCollider>(FindObjectsSortMode.None);
        if (allSpheres == null)
        {
            return;
        }

        foreach (SphereCollider col in allSpheres)
        {
            if (col == null || col.gameObject == null) continue;

            if (col.gameObject.name.StartsWith("Peg_"))
            {
                // The radius only grows: 0.5 becomes 0.75, while 1.0 stays 1.0. The value is in
                // the collider's local units, so the object's scale also applies.
                col.radius = Mathf.Max(col.radius, 0.75f);
            }
        }
    }
}
