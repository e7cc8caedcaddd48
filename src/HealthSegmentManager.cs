/*
 * Draws one stat, chosen by segmentType as health, magic or hunger, as a row of Image segments
 * under this transform, one segment per point of the stat's maximum. While enabled it listens to
 * GameEvents.OnStatsChanged, and it also pulls the current stats on enable. Each update first
 * grows or shrinks the segment list to the maximum, then colors the first current-value segments
 * active and the rest inactive.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Manages segmented stat bars (HP, Magic, Hunger) in the Home UI.
/// Spawns/destroys segment prefabs to match character max stats.
/// </summary>
public class HealthSegmentManager : MonoBehaviour
{
    [SerializeField] private GameObject healthSegmentPrefab;
    [SerializeField] private Color activeColor = Color.green;
    [SerializeField] private Color inactiveColor = Color.black;
    [SerializeField] private SegmentType segmentType;

    /// <summary>
    /// Holds only segments that were created with an Image. Its count is the number of segments
    /// actually displayed.
    /// </summary>
    private List<Image> _segments = new List<Image>();

    private void OnEnable()
    {
        GameEvents.OnStatsChanged += HandleStatsChanged;
        // The initial push makes the bar correct without waiting for the next stats event.
        if (CharacterManager.Instance != null && CharacterManager.Instance.Stats != null)
            HandleStatsChanged(CharacterManager.Instance.Stats);
    }

    private void OnDisable()
    {
        // Unsubscribing stops the static event from calling this component while it is disabled.
        GameEvents.OnStatsChanged -= HandleStatsChanged;
    }

    private void HandleStatsChanged(CharacterStats stats)
    {
        if (stats == null) return;
        switch (segmentType)
        {
            case SegmentType.Health:
                // Resizing comes first because UpdateDisplay clamps to the current segment count.
                UpdateMaxSegments(stats.maxHP);
                UpdateDisplay(stats.currentHP);
                break;
            case SegmentType.Magic:
                UpdateMaxSegments(stats.maxMagic);
                UpdateDisplay(stats.currentMagic);
                break;
            case SegmentType.Hunger:
                UpdateMaxSegments(stats.maxHunger);
                UpdateDisplay(stats.currentHunger);
                break;
        }
    }

    private void UpdateDisplay(int currentValue)
    {
        // For example, with 10 segments, a current value of 13 lights all 10, 4 lights indices 0
        // to 3, and -2 lights none.
        int clampedValue = Mathf.Clamp(currentValue, 0, _segments.Count);
        for (int i = 0; i < _segments.Count; i++)
        {
            if (_segments[i] != null)
                _segments[i].color = i < clampedValue ? activeColor : inactiveColor;
        }
    }

    private void UpdateMaxSegments(int newMax)
    {
        while (_segments.Count < newMax)
        {
            // A missing prefab or a prefab without an Image breaks the loop instead of spinning
            // forever. The bar then has fewer segments than the maximum.
            if (healthSegmentPrefab == null)
            {
                Debug.LogError($"[HealthSegmentManager] {name}: healthSegmentPrefab is not assigned.");
                break;
            }
            var segObj = Instantiate(healthSegmentPrefab, transform);
            var segment = segObj.GetComponent<Image>();
            if (segment != null)
            {
                // New segments start inactive; UpdateDisplay recolors them right after.
                segment.color = inactiveColor;
                _segments.Add(segment);
            }
            else
            {
                Debug.LogError($"[HealthSegmentManager] {name}: healthSegmentPrefab has no Image component.");
                Destroy(segObj);
                break;
            }
        }
        // Shrinking removes from the end. A maximum of zero or less removes every segment.
        while (_segments.Count > newMax)
        {
            int last = _segments.Count - 1;
            var seg = _segments[last];
            _segments.RemoveAt(last);
            if (seg != null) Destroy(seg.gameObject);
        }
    }

}
