/*
 * Tags an object with a HitType that other code can read.
 */
using UnityEngine;

public class GunHitVisual : MonoBehaviour
{
    public HitType HitType;
}
