/// <summary>
/// How an enemy moves on the grid: at random, or away from the player's pattern and toward the
/// player.
/// </summary>
public enum EnemyType
{
    Normal,
    Evasive
}
