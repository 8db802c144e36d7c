/*
 * Copies one transform's position and rotation onto another every LateUpdate, in local or world
 * space, so the target follows the source after the frame's Update calls; nothing happens while
 * either reference is unset.
 */
using UnityEngine;

public class MimicTransformUtil : MonoBehaviour
{
    public Transform SourceTransform;
    public Transform TargeTransform;
    public bool MimicLocal;
    
    // Update is called once per frame
    void LateUpdate()
    {
        if (SourceTransform == null || TargeTransform == null)
        {
            return;
        }
        
        if (MimicLocal)
        {
            TargeTransform.localPosition = SourceTransform.localPosition;
            TargeTransform.localRotation = SourceTransform.localRotation;
        }
        else
        {
            TargeTransform.position = SourceTransform.position;
            TargeTransform.rotation = SourceTransform.rotation;
        }
    }
}
