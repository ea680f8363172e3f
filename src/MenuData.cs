namespace Gravitron
{
    #region "data of the menu : different choice of the player"
    /// <summary>
    /// data send to the next game about name choice by the player
    /// </summary>
    public class MenuData
    {
        /// <summary>
        /// number of the level selected
        /// </summary>
        public int Level = 0;

        /// <summary>
        /// number of player
        /// </summary>
        public int NbPlayers;

        /// <summary>
        /// determine for each player witch pad is used
        /// </summary>
        public int[] Pad = new int[4];

        #region "construct"
        /// <summary>
        /// construct
        /// </summary>
        public MenuData()
        {
            // by default each player uses the pad of the same number
            Pad[0] = 0;
            Pad[1] = 1;
            Pad[2] = 2;
            Pad[3] = 3;
        }
        #endregion

        /// <summary>
        /// text shown for a pad number: -1 gives "KEY" and 0 to 3 give "PAD 0" to "PAD 3"
        /// </summary>
        public string GetPadStr(int numPad)
        {
            if (numPad == -1) return "KEY";
            if (numPad == 0) return "PAD 0";
            if (numPad == 1) return "PAD 1";
            if (numPad == 2) return "PAD 2";
            if (numPad == 3) return "PAD 3";
            // any other number, such as 4 or -2, falls through to "NO" instead of throwing
            return "NO";
        }

    }
    #endregion
}
