/// <summary>
/// Minefield enemies can turn their attack phase into a minefield.
/// </summary>
public enum CombatStyle
{
    Normal,
    Minefield
}
