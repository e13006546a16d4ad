/*
 * Plays a short world-space popup: over 1.2 seconds the object rises 1.5 units from where it
 * started, turns to face the main camera, fades its child text to transparent and shrinks from a
 * 1.5x punch to its base size.
 */
using UnityEngine;
using TMPro;

public class HeadshotTextAnimator : MonoBehaviour
{
    private float elapsed;
    private const float Duration = 1.2f;
    private const float RiseSpeed = 1.5f;
    private Vector3 startPos;
    private TextMeshProUGUI label;

    private void Start()
    {
        startPos = transform.position;
        label = GetComponentInChildren<TextMeshProUGUI>();
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        // t runs from 0 to 1 across Duration and stays at 1 afterwards, which freezes the rise,
        // the fade and the scale at their final values.
        float t = Mathf.Clamp01(elapsed / Duration);

        // Move upward
        transform.position = startPos + Vector3.up * (t * RiseSpeed);

        // Face camera
        Camera cam = Camera.main;
        if (cam != null)
            transform.rotation = Quaternion.LookRotation(transform.position - cam.transform.position);

        // Fade out
        if (label != null)
        {
            Color c = label.color;
            c.a = 1f - t;
            label.color = c;
        }

        // Scale punch in/out
        float scale = Mathf.Lerp(1.5f, 1f, Mathf.Min(t * 4f, 1f));
        transform.localScale = Vector3.one * 0.02f * scale;
    }
}
