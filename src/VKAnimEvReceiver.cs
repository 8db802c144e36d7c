/*
 * Relays the two animation events to the assigned VKEngine's trigger-range enter and exit
 * handlers; Engine lets code swap that engine.
 */
using UnityEngine;

public class VKAnimEvReceiver : MonoBehaviour
{
  [SerializeField]
  private VKEngine _vkEngine = null;

  public VKEngine Engine
  {
    get { return _vkEngine; }
    set { _vkEngine = value; }
  }

  public void AE_EnterVKTriggerRange()
  {
    _vkEngine.OnEnterTriggerRange();
  }

  public void AE_ExitVKTriggerRange()
  {
    _vkEngine.OnExitTriggerRange();
  }
}
