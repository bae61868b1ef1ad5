/*
 * Entry point: creates the game, runs it until it exits, then disposes it.
 */
namespace ValviVan
{
    static class Program
    {
        static void Main(string[] args)
        {
            using (Game1 game = new Game1())
            {
                game.Run();
            }
        }
    }
}
