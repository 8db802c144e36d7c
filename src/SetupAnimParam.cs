/*
 * Pushes stored bool, float and integer parameter values into an Animator each time the component
 * is enabled. Each type keeps a key array and a value array, hidden from the default inspector and
 * paired by index. Reset fills the Animator reference from the same GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SetupAnimParam : MonoBehaviour
{
    [SerializeField] private Animator _animator;
    [SerializeField, HideInInspector] private string[] _boolKeys;
    [SerializeField, HideInInspector] private bool[] _boolValues;
    [SerializeField, HideInInspector] private string[] _floatKeys;
    [SerializeField, HideInInspector] private float[] _floatValues;
    [SerializeField, HideInInspector] private string[] _intKeys;
    [SerializeField, HideInInspector] private int[] _intValues;

    private void Reset()
    {
        _animator = GetComponent<Animator>();
    }

    private void OnEnable()
    {
        if (_boolKeys != null)
        {
            // The loop runs by key count, so each value array must be at least as long as its key
            // array or indexing throws.
            for (int i = 0; i < _boolKeys.Length; i++)
            {
                _animator.SetBool(_boolKeys[i], _boolValues[i]);
            }
        }
        if (_floatKeys != null)
        {
            for (int i = 0; i < _floatKeys.Length; i++)
            {
                _animator.SetFloat(_floatKeys[i], _floatValues[i]);
            }
        }
        if (_intKeys != null)
        {
            for (int i = 0; i < _intKeys.Length; i++)
            {
                _animator.SetInteger(_intKeys[i], _intValues[i]);
            }
        }
    }
}
