/*
 * Keeps the player's tools in a linked list whose first node is the current, enabled tool and
 * whose other nodes wait beneath it. Setting a tool pushes it to the front, unless the menu tool
 * is in front, in which case the new tool goes directly under the menu without being enabled.
 * Removing the front tool enables the next one. Enable and disable work is run through a coroutine
 * queue, and each step yields until the tool reports its state. The queue is created in
 * AfterAppStart, which must run before any tool is set or removed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syritro;
using UnityEngine;
using App = DollyApp;

public class PlayerToolStack : MonoBehaviour, IAppRunRoutineOnStart
{
    public event Action<PlayerTool> ToolRemoved;
    public event Action<PlayerTool> ToolEnabled;
    public event Action<PlayerTool> ToolDisabled;

    public SelectionTool SelectionTool;
    public GrabbableObjectTool GrabbableObjectTool;
    public InventoryTool InventoryTool;

    public LinkedList<PlayerTool> _playerTools = new LinkedList<PlayerTool>();

    public DefaultControllerVisual DefaultToolController;
    public DollyGvrLaserPointer DefaultLaserPointer;

    private CoroutineQueue _coroutineQueue;

    public IEnumerator AfterAppStart()
    {
        _coroutineQueue = new CoroutineQueue(this);
        SetCurrentTool(SelectionTool);
        yield break;
    }

    #region App Overrides

    public void SetCurrentTool(PlayerTool playerTool)
    {
        // Add tool to stack.
        LinkedListNode<PlayerTool> toolNode = new LinkedListNode<PlayerTool>(playerTool);
        // The node is built before the check, but it is only added when the tool is not already in
        // front.
        LinkedListNode<PlayerTool> firstTool = _playerTools.First;
        // Setting the current tool again keeps it as it is, enabled.
        if (firstTool != null && firstTool.Value == playerTool)
        {
            return;
        }

        // Disable current tool and enable tool if not the menu tool.
        if (App.Instance != null && firstTool != null && firstTool.Value == App.Instance.Player.DollyMenu.MenuTool)
        {
            // The menu stays on top and enabled. The new tool waits beneath it and is enabled when
            // the menu tool is removed.
            _playerTools.AddAfter(_playerTools.First, toolNode);
        }
        else
        {
            _playerTools.AddFirst(toolNode);
            // The enable of the new tool is queued before the disable of the old one.
            EnableTool(playerTool);
            if (firstTool != null)
            {
                DisableTool(firstTool.Value);
            }
        }
    }

    /// <summary>
    ///     Removes tool from tool stack. Should only be called by tool if it's done with itself instead of using
    ///     RemoveCurrentTool().
    /// </summary>
    public void RemoveTool(PlayerTool playerTool)
    {
        if (!_playerTools.Contains(playerTool))
        {
            return;
        }

        LinkedListNode<PlayerTool> toolNode = _playerTools.Find(playerTool);
        if (toolNode != null)
        {
            // Only the front tool is enabled, so only removing it needs a disable, plus an enable
            // of the tool that moves up. A deeper tool is simply unlinked.
            if (toolNode == _playerTools.First)
            {
                _playerTools.Remove(toolNode);
                DisableTool(playerTool);
                if (_playerTools.First != null)
                {
                    // Enable current tool if there is one.
                    EnableTool(_playerTools.First.Value);
                }
            }
            else
            {
                _playerTools.Remove(toolNode);
            }

            // Send Event.
            ToolRemoved?.Invoke(playerTool);
        }
    }

    public void ClearAndSetToDefaultTool()
    {
        if (_playerTools.First == null)
        {
            Log.Warn(Tag.Controller, "Cannot set to default tool in tool stack as it has not been set yet.");
        }
        else
        {
            // Keeps the last node, the bottom of the stack. After Clear that node belongs to no
            // list, so it can be added again as the only entry. When the stack holds a single
            // tool, that tool is disabled and then enabled again.
            LinkedListNode<PlayerTool> defaultTool = _playerTools.Last;
            DisableTool(_playerTools.First.Value);

            _playerTools.Clear();
            _playerTools.AddFirst(defaultTool);
            EnableTool(_playerTools.First.Value);
        }
    }

    private void EnableTool(PlayerTool playerTool)
    {
        _coroutineQueue.EnqueueRoutine(EnableToolRoutine(playerTool));
    }

    /// <summary>
    /// Enabling the component triggers the tool's OnEnable. The routine then points the input
    /// module's event executor at the tool and waits until the tool's setup coroutine has finished.
    /// </summary>
    private IEnumerator EnableToolRoutine(PlayerTool playerTool)
    {
        if (playerTool != null)
        {
            playerTool.enabled = true;
            ToolEnabled?.Invoke(playerTool);
            App.Instance.InputModule.EventExecutor.Tool = playerTool;
            yield return playerTool.WaitUntilEnabled();
        }
    }

    private void DisableTool(PlayerTool playerTool)
    {
        _coroutineQueue.EnqueueRoutine(DisableToolRoutine(playerTool));
    }
    
    private IEnumerator DisableToolRoutine(PlayerTool playerTool)
    {
        // Tools that are already disabled are skipped, so no ToolDisabled event is raised twice.
        if (playerTool != null && playerTool.enabled)
        {
            playerTool.enabled = false;

            ToolDisabled?.Invoke(playerTool);

            yield return playerTool.WaitUntilDisabled();
        }
    }

    public PlayerTool GetCurrentTool()
    {
        // Reads the first node, so the stack must hold at least one tool.
        return _playerTools.First.Value;
    }
    #endregion
}
