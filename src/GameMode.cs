/// <summary>
/// How encounters are started and hunger is regained. Normal comes first, since it is the default
/// of EncounterManager's mode and the mode slider's value 0.
/// </summary>
public enum GameMode
{
    Normal,
    FullManual,
    Work,
    ManualHunger,
    Self
}
