/*
 * Carries one clip's material parameter name and value for the track mixer to weight.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Syritro.Playables
{
  [Serializable]
  public class EsperMtrlBehaviour : PlayableBehaviour
  {
    public string Parameter;
    public float Value;
  }
}
