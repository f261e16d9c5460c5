/*
 * Enumerates the game's object kinds: blocks, start and end markers, breakables, enemies, pickups,
 * checkpoints, five point values and sprites.
 */
namespace JumpnBounce
{
    /// <summary>
    /// Les types d'objets du jeu
    /// </summary>
    public enum WOType
    {
        WO_BLOCK,
        WO_PLAYERSTART,
        WO_LEVELEND,
        WO_BREAKABLE,
        WO_ENEMY_1,
        WO_ENEMY_2,
        WO_ENEMY_3,
        WO_INVISIBLEENEMY,
        WO_EXTRABALL,
        WO_SPEED,
        WO_CHECKPOINT,
        WO_POINTS_1,
        WO_POINTS_2,
        WO_POINTS_3,
        WO_POINTS_4,
        WO_POINTS_5,
        WO_SPRITE,
    }
}
