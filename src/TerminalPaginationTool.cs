/*
 * Extends the pagination tool so its Terminal object is shown while the tool is enabled and hidden
 * when it is disabled.
 */
using Syritro;
using UnityEngine;

public class TerminalPaginationTool : PaginationTool
{
    [SerializeField] private GameObject Terminal;

    protected override void OnEnable()
    {
        base.OnEnable();
        Terminal.SetActive(true);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Terminal.SetActive(false);
    }
}
