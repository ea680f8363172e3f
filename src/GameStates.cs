/*
 * Declares enumerations naming the top-level game states, the menu screens and the phases within a
 * running game.
 */
namespace Gravitron
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    public enum GameState
    {
        Menu,
        Game,
        Pause,
        Intro,
        Intro1,
        Intro2
    }

    public enum MenuType
    {
        ExitNew,
        ChoosePlayer,
        ChooseLevel,
        HallOfFame,
        EnterHallOfFame,
        Options,
        Info
    }

    public enum InGameState
    {
        Game,
        /// <summary>
        /// During GameOver the all-player camera ignores zoom input and orbits a fixed point.
        /// </summary>
        GameOver,
        ExplodeGraviton,
        Pause,
    }
}
