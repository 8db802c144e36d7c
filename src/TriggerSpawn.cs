/*
 * Each Trigger call alternates between spawning one SpawnObject copy and destroying it; a
 * destroyed object reads as false again.
 */
using UnityEngine;

public class TriggerSpawn : MonoBehaviour
{

    public GameObject SpawnObject;

    GameObject _spawnedObject;
    
    public void Trigger()
    {
        if (!SpawnObject)
        {
            return;
        }

        if (_spawnedObject)
        {
            Destroy(_spawnedObject);
        }
        else
        {
            _spawnedObject = Instantiate(SpawnObject);
        }
    }
}
