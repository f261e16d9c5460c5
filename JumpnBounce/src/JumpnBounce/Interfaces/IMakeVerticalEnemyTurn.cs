/*
 * Requires implementing types to expose a get/set boolean Enabled property.
 */
namespace JumpnBounce.Interfaces
{
    interface IMakeVerticalEnemyTurn
    {
        bool Enabled { get; set; }
    }
}
