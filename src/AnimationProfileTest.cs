/*
 * Spawns characters from a chosen prefab profile, and an on-screen GUI switches the profile, copy
 * count, unique or copied prefabs, look IK and camera distance. Any change that affects which
 * objects exist goes through UpdateCharacter, which destroys all instances and rebuilds them from
 * _currentType, _fillScene and _Unique. The IK toggle instead edits the existing instances in
 * place.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

public class AnimationProfileTest : MonoBehaviour
{
    /// <summary>
    /// Each value except Count indexes Prefabs, so Prefabs needs at least four entries; Count only
    /// marks the wrap point.
    /// </summary>
    public enum ProfileTypes
    {
        Original,    
        AnimationMask,
        AnimationDeactivated,
        AllDeactivated,
        Count
    }

    public GameObject[] Prefabs;
    public GameObject[] FullPrefabs;

    ProfileTypes _currentType;
    List<GameObject> _instances = new List<GameObject>();
    int _numInst = 5;
    bool _fillScene;
    bool _ikActive = false;
    bool _Unique = false;
    const float dist = 0.8f;


    void Start()
    {
        UpdateCharacter();
    }

    void UpdateCharacter()
    {
        if (_instances.Count > 0)
        {
            foreach (var instance in _instances)
            {
                Destroy(instance);
            }
            _instances.Clear();
        }

        // Spawn count is one when not filling the scene; otherwise it is FullPrefabs.Length in
        // unique mode, or _numInst (5) for copies.
        for (int i = 0; i < (!_fillScene ? 1 : (_Unique ? FullPrefabs.Length : _numInst)); i++)
        {
            // In unique mode even a single instance comes from FullPrefabs[0], not from the
            // profile prefab.
            GameObject prefab = !_Unique ? Prefabs[(int)_currentType] : FullPrefabs[i];
            // In fill mode the x offset is 1.5 - i*0.8, so five copies sit at +1.5, +0.7, -0.1,
            // -0.9 and -1.7 from the prefab's position.
            _instances.Add(Instantiate(prefab, new Vector3(prefab.transform.position.x + (!_fillScene ? 0 : (1.5f - i * dist)), prefab.transform.position.y, prefab.transform.position.z), Quaternion.identity));
        }

        // Every spawned prefab needs a SayRandomStuff component; a missing one throws here.
        _instances.ForEach(x => x.GetComponent<SayRandomStuff>().enabled = true);
    }

    void OnGUI()
    {
        int scale = 5;
        GUI.skin.label.fontSize = 10 * scale;
        GUI.skin.label.fixedHeight = (150 * scale);
        GUI.skin.button.fontSize = 5 * scale;
        GUI.Label(
            new Rect(10 * scale, 10 * scale, 150 * scale, 100 * scale),
            _currentType.ToString());

        if (GUI.Button(
            new Rect(80 * scale, 10 * scale, 40 * scale, 40 * scale),
            "<<"))
        {
            _currentType--;
            // Decrementing Original gives -1, which wraps to Count - 1, AllDeactivated.
            if (_currentType < 0)
            {
                _currentType = ProfileTypes.Count - 1;
            }
            UpdateCharacter();
        }

        if (GUI.Button(
            new Rect(140 * scale, 10 * scale, 40 * scale, 40 * scale),
            ">>"))
        {
            _currentType++;
            if (_currentType >= ProfileTypes.Count)
            {
                _currentType = ProfileTypes.Original;
            }
            UpdateCharacter();
        }

        if (GUI.Button(
            new Rect(200 * scale, 10 * scale, 40 * scale, 40 * scale),
            _fillScene ? "normal" : "mult"))
        {
            _fillScene = !_fillScene;
            UpdateCharacter();
        }

        if (GUI.Button(
            new Rect(260 * scale, 10 * scale, 40 * scale, 40 * scale),
            _ikActive ? "NoIk" : "Ik"))
        {
            _ikActive = !_ikActive;
            // Where(x => x) uses Unity's object-to-bool check to drop instances without a
            // CharController.
            _instances.Select(x => x.GetComponent<CharController>()).Where(x => x).ToList().ForEach(x => x.UseLookIK = _ikActive);
        }

        if (GUI.Button(
            new Rect(310 * scale, 10 * scale, 40 * scale, 40 * scale),
            !_Unique ? "Unique" : "Copies"))
        {
            _Unique = !_Unique;
            UpdateCharacter();
        }

        // These zoom buttons use unscaled pixel rects, and each click moves the main camera one
        // unit along z.
        if (GUI.Button(
            new Rect(10, 150, 80, 80),
            "-"))
        {
            Vector3 v = Camera.main.transform.position;
            Camera.main.transform.position = new Vector3(v.x, v.y, v.z + 1);
        }

        if (GUI.Button(
            new Rect(10, 250, 80, 80),
            "+"))
        {
            Vector3 v = Camera.main.transform.position;
            Camera.main.transform.position = new Vector3(v.x, v.y, v.z - 1);
        }
    }
}
