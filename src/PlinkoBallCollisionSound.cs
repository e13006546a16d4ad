/*
 * Plays the ball-hit sound at this object's position on each collision.
 */
using UnityEngine;

public class PlinkoBallCollisionSound : MonoBehaviour
{
    private void OnCollisionEnter(Collision collision)
    {
        AudioManager.PlayAt(AudioManager.SFX.BallHit, transform.position, 0.5f, 0.2f);
    }
}
