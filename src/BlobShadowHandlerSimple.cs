/*
 * Keeps a shadow object on a target: Start records its offset in the target's local space and
 * detaches it, then Update re-places it each frame and aligns its up direction with the target's.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BlobShadowHandlerSimple : MonoBehaviour
{
    public Transform target;
    public Vector3 initDisplacement;
    public bool autoSetDisplacement = true;
    public bool followUpsideDown = true;

    void Start()
    {
        if (autoSetDisplacement && target)
            initDisplacement = target.InverseTransformPoint(transform.position);
        // Detached so that the object's position is set only by Update and no longer follows a
        // parent transform.
        transform.parent = null;
    }

    void Update()
    {
        if (!target)
            return;

        // When the target is upside down, the local point one local-scale height up, minus the
        // recorded offset, is used instead of the offset itself.
        if (Vector3.Dot(target.up, Vector3.up) < 0 && followUpsideDown)
            transform.position = target.TransformPoint(Vector3.up * target.transform.localScale.y - initDisplacement);
        else
            transform.position = target.TransformPoint(initDisplacement);
        transform.up = target.up;
    }
}
