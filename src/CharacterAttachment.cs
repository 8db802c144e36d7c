/*
 * Holds an inspector-set list of attachment transforms, returns one by index (null when out of
 * range) or tests whether a transform is in the list.
 */
using System;
using UnityEngine;

public class CharacterAttachment : MonoBehaviour
{
    [SerializeField]
    private Transform[] _attachmentList;

    public Transform GetAttachment(int index)
    {
        if (index >= 0 && index < _attachmentList.Length)
        {
            return _attachmentList[index];
        }

        return null;
    }

    public bool IsAttachment(Transform testObj)
    {
        return Array.Find(_attachmentList, attachment => attachment == testObj.transform) != null;
    }
}
