/*
 * Entry point: creates the game, runs its loop, and disposes it once Run returns.
 */
namespace JumpnBounce
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (JumpnBounce game = new JumpnBounce())
            {
                game.Run();
            }
        }
    }
}
