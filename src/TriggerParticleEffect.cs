/*
 * Controls a child copy of a particle-system prefab that is created on first use. Every public
 * method reaches the copy through GetParticles, which instantiates the prefab under this transform
 * when no copy exists. Awake can start playback at once when PlayOnAwake is set.
 */
using UnityEngine;

public class TriggerParticleEffect : MonoBehaviour {

    public bool PlayOnAwake;
    public ParticleSystem particles;
    /// <summary>
    /// The instantiated child copy, distinct from the prefab in particles.
    /// </summary>
    private ParticleSystem _particles;

    public float minStartSize;
    public float maxStartSize;

    public int emmisionTotal = 1;

    public void Awake() {

        if (PlayOnAwake)
        {

            TriggerParticles();
        }
    }

    /// <summary>
    /// Emits the number passed in right away; the parameter hides the emmisionTotal field, so that
    /// field plays no part here.
    /// </summary>
    public void SetEmission(int emmisionTotal) {
    
        GetParticles().Emit(emmisionTotal);
    }

    public void SetMinSize() {

        // Changes the start size only of particles emitted after this call.
        GetParticles().startSize = minStartSize;
    }

    public void SetMaxSize() {

        GetParticles().startSize = maxStartSize;
    }

    public void TriggerParticles() {

        // The copy is activated before Play, since StopParticles leaves it inactive.
        GetParticles().gameObject.SetActive(true);
        GetParticles().Play();
    }

    public void StopParticles() {

        GetParticles().Stop();
        GetParticles().gameObject.SetActive(false);
    }

    private ParticleSystem GetParticles() { 
        
        if (_particles == null) {

            _particles = Instantiate(particles, transform);
            
        }
        return _particles;
    }

    void OnDestroy() {

        if (_particles != null) {

            Destroy(_particles);
        }
    }
}
