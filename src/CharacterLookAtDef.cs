/*
 * Creatable asset holding head and eye movement curves and a blink probability, default 0.5.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LookAtDef_", menuName = "Param/CharacterLookAtDefs", order = 1)]
public class CharacterLookAtDef : ScriptableObject
{
    public AnimationCurve HeadMovement;
    public AnimationCurve EyeMovement;
    public float BlinkProbability = 0.5f;
}
