using UnityEngine;

/// <summary>
/// Placed on a child object of an enemy prefab so the player's raycast
/// can detect headshot hits and resolve the parent EnemyController.
/// </summary>
public class HeadshotMarker : MonoBehaviour
{
    /// <summary>
    /// Hidden from the Inspector, so it has to be assigned from code.
    /// </summary>
    [HideInInspector] public EnemyController owner;
}
