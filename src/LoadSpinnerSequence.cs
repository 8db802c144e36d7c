/*
 * Passes the serialized spinner sequence data to SpinnerSceneInitializer.LoadSpinnerScene when
 * StartSequence is called.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSpinnerSequence : MonoBehaviour {

  [SerializeField]
  private SpinnerSequenceData _spinnerSequenceData;

  public void StartSequence() {
    SpinnerSceneInitializer.LoadSpinnerScene(_spinnerSequenceData);
  }
}
