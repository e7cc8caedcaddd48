using UnityEngine;

/// <summary>
/// Deactivates this GameObject at startup when the selected mode is
/// <see cref="GameMode.Self"/>.
/// </summary>
public class ManualModeEncounter : MonoBehaviour
{
    [SerializeField] private EncounterManager encounterManager;

    void Start()
    {
        if (encounterManager == null)
        {
            Debug.LogWarning($"ManualModeEncounter: encounterManager is not assigned on {name}.");
            return;
        }

        // The check runs once at Start, so a later change of mode does not bring this object back.
        if (encounterManager.Mode == GameMode.Self)
        {
            gameObject.SetActive(false);
        }
    }
}
