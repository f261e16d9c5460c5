/*
 * Declares one contract for implementers: a readable and writable Enabled flag.
 */
namespace JumpnBounce.Interfaces
{
    interface IMakeEnemyTurn
    {
        bool Enabled { get; set; }
    }
}
