/*
 * Calls Play on the object's Animation component every frame, looking it up each time.
 */
using UnityEngine;

public class csAnimationSpin : MonoBehaviour
{
    private Animation an;

    void Update()
    {
        an = gameObject.GetComponent<Animation>();
        an.Play();
    }
}
