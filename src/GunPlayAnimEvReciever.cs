/*
 * Animation event hook that fires the assigned enemy gun, skipping when none is set.
 */
using UnityEngine;

public class GunPlayAnimEvReciever : MonoBehaviour {

    public EnemyGun Gun;

    private CharController _charController;

    public void AE_Shoot() {
        if ( Gun ) {
            Gun.Shoot();
        }
    }
}
