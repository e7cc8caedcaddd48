/*
 * Shows one page at a time from a list of page objects and runs queued item merges through page
 * 10. EnqueueMerge adds a pair to the queue, and TryShowNextMerge shows the next pair when no
 * popup is open and no combat is active. That step raises the merge event and moves to page 10,
 * remembering the page it left. CloseMergePopup either chains the next merge or returns to that
 * remembered page.
 */
using UnityEngine;
using System.Collections.Generic;

public class TabManager : MonoBehaviour {
    public static TabManager Instance { get; private set; }

    [SerializeField] private List<GameObject> pages = new List<GameObject>();
    [SerializeField] private int startingTabIndex;

    private readonly Queue<(ItemData oldItem, ItemData newItem)> _mergeQueue
        = new Queue<(ItemData, ItemData)>();

    private bool _mergePopupOpen;

    /// <summary>
    /// -1 means no page is shown yet, so the first SetTab call always applies, even for index 0.
    /// </summary>
    private int _currentTabIndex = -1;
    private int _previousTabIndex;

    private void Awake() {
        // A second instance destroys its own GameObject, so the first one stays the singleton.
        if (Instance != null) {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void OnDestroy() {
        if (Instance == this) Instance = null;
    }

    private void Start() {
        SetTab(startingTabIndex);
    }

    public void SetTab(int tabIndex) {
        if (tabIndex < 0 || tabIndex >= pages.Count) {
            Debug.LogWarning($"TabManager: invalid tab index {tabIndex}. Valid range is 0..{pages.Count - 1}.");
            return;
        }
        // Asking for the page already shown fires no event.
        if (_currentTabIndex == tabIndex) return;
        // Leaving page 10 closes the merge popup, so a later merge can show its own.
        if (_currentTabIndex == 10) _mergePopupOpen = false;

        _currentTabIndex = tabIndex;
        UpdatePageVisibility();
        GameEvents.OnTabChanged?.Invoke(tabIndex);
    }

    public void CloseGame() {
        Application.Quit();
    }

    private void UpdatePageVisibility() {
        for (int i = 0; i < pages.Count; i++) {
            // Null entries in pages are skipped.
            if (pages[i] != null)
                pages[i].SetActive(i == _currentTabIndex);
        }
    }

    // -------------------------
    // Queued merge handling
    // -------------------------

    public void EnqueueMerge(ItemData oldItem, ItemData newItem) {
        _mergeQueue.Enqueue((oldItem, newItem));
        TryShowNextMerge();
    }

    private void TryShowNextMerge() {
        if (_mergePopupOpen) return;
        if (_mergeQueue.Count == 0) return;
        // During combat the pair stays queued until ResolvePendingMerge or another call retries.
        if (CombatManager.Instance != null && CombatManager.Instance.isCombatActive) return;

        var (oldItem, newItem) = _mergeQueue.Dequeue();
        _mergePopupOpen = true;

        GameEvents.OnItemMerged?.Invoke(oldItem, newItem);
        // When chaining from page 10, SetTab returns early before its page-10 check, so the flag
        // set above stays true.
        SetTabWithReturn(10);
    }

    public void CloseMergePopup() {
        _mergePopupOpen = false;

        if (_mergeQueue.Count > 0) {
            TryShowNextMerge();
            // During combat the rest stay queued, so the page before comes back meanwhile.
            if (!_mergePopupOpen) ReturnToPreviousTab();
        } else {
            ReturnToPreviousTab();
        }
    }

    public void ResolvePendingMerge() {
        TryShowNextMerge();
    }

    // -------------------------
    // Tab history
    // -------------------------

    public void SetTabWithReturn(int tabIndex) {
        // Page 10 is never recorded as the previous page. For example, merges shown from tab 3 all
        // return to tab 3.
        if (_currentTabIndex != 10 && _currentTabIndex >= 0)
            _previousTabIndex = _currentTabIndex;

        SetTab(tabIndex);
    }

    public void ReturnToPreviousTab() {
        SetTab(_previousTabIndex);
    }

    public int GetCurrentTabIndex() => _currentTabIndex;
}
