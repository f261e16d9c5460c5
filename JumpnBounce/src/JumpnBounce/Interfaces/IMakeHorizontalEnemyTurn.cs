/*
 * Declares a single property contract: a settable boolean Enabled flag.
 */
namespace JumpnBounce.Interfaces
{
    interface IMakeHorizontalEnemyTurn
    {
        bool Enabled { get; set; }
    }
}
