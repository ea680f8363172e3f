namespace Gravitron
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the game.
        /// </summary>
        static void Main(string[] args)
        {
            // using disposes the game once Run returns.
            using (GameGravitron game = new GameGravitron())
            {
                game.Run();
            }
        }
    }
}
