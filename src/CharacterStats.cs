/*
 * Serializable plain data for one character. Current HP, magic and hunger default to zero, so a
 * caller must fill them.
 */
using UnityEngine;

[System.Serializable]
public class CharacterStats
{
    public int maxHP = 5;
    public int currentHP;
    public int attack = 1;
    public int defense;
    public int maxMagic = 5;
    public int currentMagic;
    public int money;
    public int maxHunger = 10;
    public int currentHunger;
    public int level = 1;
    public int currentXP;
    public int xpToNextLevel = 10;

    /// <summary>Grid position on the overworld map (0-indexed).</summary>
    public Vector2Int gridPosition;

    public bool IsAlive     => currentHP > 0;
    /// <summary>
    /// Example: with a maxHunger of 10, hunger of 2 or less counts as hungry.
    /// </summary>
    public bool IsHungry    => currentHunger < 0.3f * maxHunger;
    public bool HasMana     => currentMagic > 0;
}
