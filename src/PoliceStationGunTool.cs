/*
 * On the app button, sends "GunplayComplete" to its state machine before the base handling runs.
 */
using NodeCanvas.StateMachines;
using UnityEngine;

public class PoliceStationGunTool : GunTool {
    [SerializeField] private FSMOwner _fsmOwner;

    public override void OnAppButtonClick(DollyPointerEventData eventData) {        
        _fsmOwner.SendEvent("GunplayComplete");       
        base.OnAppButtonClick(eventData);
    }
}
