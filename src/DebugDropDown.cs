using System;
using UnityEngine;

/// <summary>
/// A drop-down list of the developer benches, drawn with IMGUI: a button shows the selected entry
/// and opens the list; choosing an entry selects it, closes the list and reports it through
/// OnChanged. While EnabledSelection is off, presses do nothing.
/// </summary>
public class DebugDropDown : MonoBehaviour
{
    public Rect dropDownRect;
    public string[] list = new string[0];
    public int indexNumber;
    public bool EnabledSelection = true;

    public Action<string, int> OnChanged;
    public Action<bool> OnOpenClose;
    public Action OnReset;

    private bool _open;

    void OnGUI()
    {
        if (list == null || list.Length == 0)
        {
            return;
        }

        var row = new Rect(dropDownRect.x, dropDownRect.y, dropDownRect.width, 25);
        if (GUI.Button(row, indexNumber < list.Length ? list[indexNumber] : string.Empty) && EnabledSelection)
        {
            SetOpen(!_open);
        }

        for (int i = 0; _open && i < list.Length; i++)
        {
            row.y += row.height;
            if (GUI.Button(row, list[i]) && EnabledSelection)
            {
                indexNumber = i;
                SetOpen(false);
                OnChanged?.Invoke(list[i], i);
            }
        }
    }

    /// <summary>
    /// A list hidden while open would leave the other lists locked, so they are released.
    /// </summary>
    void OnDisable()
    {
        if (_open)
        {
            _open = false;
            OnReset?.Invoke();
        }
    }

    private void SetOpen(bool open)
    {
        _open = open;
        OnOpenClose?.Invoke(open);
    }
}
