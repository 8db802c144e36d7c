/*
 * Keeps pages in a linked list and shows at most one current page, deactivating the others;
 * cycling wraps at both ends. PageCountUpdated fires with the new count after every add, remove or
 * clear, and once in Awake. That first event fires before listeners that subscribe later. Start
 * hides every initial page but the first and makes the first current.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Paginator : MonoBehaviour
{
    [SerializeField] private GameObject[] _initialPages;

    private LinkedList<GameObject> _pages;
    private LinkedListNode<GameObject> _currentPage;

    public event Action<int> PageCountUpdated;

    public int PageCount
    {
        get { return _pages.Count; }
    }

    public GameObject CurrentPage
    {
        get { return _currentPage != null ? _currentPage.Value : null; }
    }

    private void Awake()
    {
        _pages = new LinkedList<GameObject>(_initialPages);
        TriggerPageCountUpdatedEvent();
    }

    /// <summary>
    /// Index 0 is skipped because SetCurrentPage activates the first node right after.
    /// </summary>
    private void Start()
    {
        for (int i = 0; i < _initialPages.Length; ++i)
        {
            if (i != 0)
            {
                DisablePage(_initialPages[i]);
            }
        }

        if (_pages.First != null)
        {
            SetCurrentPage(_pages.First);
        }
    }

    public void HandleClick(PlayerTool.ButtonType button, DollyPointerEventData eventData)
    {
        switch (button)
        {
            case PlayerTool.ButtonType.Left:
                CycleToPreviousPage();
                eventData.Use();
                break;

            case PlayerTool.ButtonType.Right:
                CycleToNextPage();
                eventData.Use();
                break;
        }
    }

    /// <summary>
    /// Example with A, B, C and C current: next gives A, and previous from A gives C. With zero or
    /// one page, or no current page, nothing changes.
    /// </summary>
    private void CycleToNextPage()
    {
        if (_currentPage == null || _pages.Count <= 1)
        {
            return;
        }

        if (_currentPage == _pages.Last)
        {
            SetCurrentPage(_pages.First);
        }
        else
        {
            SetCurrentPage(_currentPage.Next);
        }
    }

    private void CycleToPreviousPage()
    {
        if (_currentPage == null || _pages.Count <= 1)
        {
            return;
        }

        if (_currentPage == _pages.First)
        {
            SetCurrentPage(_pages.Last);
        }
        else
        {
            SetCurrentPage(_currentPage.Previous);
        }
    }

    /// <summary>
    /// The old page is deactivated before the new one is activated; the node must not be null.
    /// </summary>
    private void SetCurrentPage(LinkedListNode<GameObject> page)
    {
        if (_currentPage != null)
        {
            DisablePage(_currentPage.Value);
        }

        _currentPage = page;
        EnablePage(page.Value);
    }

    /// <summary>
    /// The first page added while nothing is current becomes current; later pages start hidden.
    /// </summary>
    public void AddPage(GameObject page)
    {
        var newNode = _pages.AddLast(page);
        TriggerPageCountUpdatedEvent();

        if (_currentPage == null)
        {
            SetCurrentPage(newNode);
        }
        else
        {
            DisablePage(page);
        }
    }

    public void AddPageList(List<GameObject> pages)
    {
        for (int i = 0; i < pages.Count; i++)
        {
            AddPage(pages[i]);
        }
    }

    /// <summary>
    /// The successor is chosen before removal, wrapping to the first node. Example: A, B, C with C
    /// current gives A. A page that is not listed is still deactivated and still fires the event;
    /// with duplicates, LinkedList.Remove drops the first match.
    /// </summary>
    public void RemovePage(GameObject page)
    {
        bool removingCurrent = _currentPage != null && page == _currentPage.Value;
        var nextPage = removingCurrent ? (_currentPage.Next ?? _pages.First) : null;

        DisablePage(page);
        _pages.Remove(page);

        TriggerPageCountUpdatedEvent();

        if (_pages.Count == 0)
        {
            _currentPage = null;
        }
        else
        {
            if (removingCurrent)
            {
                // Clearing first stops SetCurrentPage from touching the detached node.
                _currentPage = null;
                SetCurrentPage(nextPage);
            }
        }
    }

    public void RemoveAllPages()
    {
        foreach (var p in _pages)
        {
            DisablePage(p);
        }

        _pages.Clear();

        TriggerPageCountUpdatedEvent();

        _currentPage = null;
    }

    /// <summary>
    /// Virtual hooks for subclasses. OnEnablePage is sent without requiring a receiver, so pages
    /// that lack a handler are fine.
    /// </summary>
    protected virtual void EnablePage(GameObject page)
    {
        if (page != null)
        {
            page.SetActive(true);
            page.SendMessage("OnEnablePage", SendMessageOptions.DontRequireReceiver);
        }
    }

    protected virtual void DisablePage(GameObject page)
    {
        if (page != null)
        {
            page.SetActive(false);
        }
    }

    /// <summary>
    /// No subscribers means a null delegate, hence the check.
    /// </summary>
    private void TriggerPageCountUpdatedEvent()
    {
        if (PageCountUpdated != null)
        {
            PageCountUpdated(_pages.Count);
        }
    }
}
