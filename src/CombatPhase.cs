/// <summary>
/// The two halves of a combat round: the player aims at the enemy, then the enemy aims at the
/// player.
/// </summary>
public enum CombatPhase
{
    PlayerAttack,
    EnemyAttack
}
