/*
 * Builds game scenes from level folders under Media/LEVEL, whose names must start with a number
 * and a space followed by a title, and keeps high-score settings on disk. LoadLevel picks the
 * folder matching the menu's level number, adds a heightmap and four players, and sets which
 * players the AI runs. It then reads the folder's data.xsc XML file, passing each player block to
 * ReadPlayerData, or falls back to a default camera, light and random atoms when that file is
 * missing. LoadMenuLevel builds a fixed demo scene for the menu instead. The nested HiScore class
 * loads DataScore from DataFile.dat on first access and rewrites the whole file after each change.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml;
using System.IO;
using System.Xml.Serialization;

namespace Gravitron
{
    /// <summary>
    /// Level Class
    /// </summary>
    [Serializable()]
    public class Level
    {
        /// <summary>
        /// Convert Y and Z Axix
        /// </summary>
        /// <param name="pos"></param>
        static private void T2toGame(ref Vector3 pos)
        {
            // Swaps Y and Z in place so file coordinates match the game's axes, e.g. (1, 2, 3)
            // becomes (1, 3, 2); every position read from XML passes through here before use.
            float fTemp = pos.Y;
            pos.Y = pos.Z;
            pos.Z = fTemp;
        }

        /// <summary>
        /// Get the list of levels in the folder MEDIA\LEVEL\
        /// </summary>
        /// <param name="levelList"></param>
        /// <returns></returns>
        static public bool GetLevelList(ref System.Collections.ArrayList levelList )
        {
            // Fills levelList with titles ordered by the number in each folder name. It adds one
            // empty slot per folder first, so titles can be written by index whatever order
            // GetDirectories returns. Indexing assumes levelList is empty on entry.
            string strLibPath = "Media/LEVEL/";
            string[] Dirs = Directory.GetDirectories(strLibPath);
            foreach (string strD in Dirs)
            {
                levelList.Add("");
            }

            foreach (string strD in Dirs)
            {
                // GetDirectories returns each path with the "Media/LEVEL/" prefix given, so the
                // text after the last '/' is the folder name, e.g. "1 test".
                int x = strD.LastIndexOf('/');
                string nameOnly = strD.Substring(x + 1, strD.Length - x - 1);

                // isole le 1 et "level 1"
                x = nameOnly.IndexOf(' ');
                // A folder name without a space gives x = -1 and Substring throws; a non-numeric
                // prefix makes int.Parse throw FormatException.
                int nb = int.Parse(nameOnly.Substring(0, x));

                string nameT = nameOnly.Substring(x + 1, nameOnly.Length - x -1);
                // Level numbers must lie in 1..folder count or the indexer throws
                // ArgumentOutOfRangeException; with a duplicate number the later folder overwrites
                // the slot and another slot stays "".
                levelList[nb-1] = nameT;
            }

            // Always returns true; bad folder names surface as exceptions instead.
            return true;
        }

        /// <summary>
        /// Get Nb Level
        /// </summary>
        /// <returns></returns>
        static public int GetNbLevel()
        {
            string strLibPath = "Media/LEVEL/";
            string[] Dirs = Directory.GetDirectories(strLibPath);

            // Counts every subdirectory whatever its name; DataScore uses this count for the "all
            // unlocked" case.
            return Dirs.Length;
        }

        /// <summary>
        /// Get the foldername of the levelNumber of the folder MEDIA\LEVEL\
        /// exemple : GetFolderFullName(1) =>  "Media\LEVEL\1 test"
        /// </summary>
        /// <param name="levelNumber"></param>
        /// <returns></returns>
        static private string GetFolderFullName(int levelNumber)
        {
            string strLibPath = "Media/LEVEL/";
            string[] Dirs = Directory.GetDirectories(strLibPath);

            // Parses each folder name exactly as GetLevelList does, so the same naming rules and
            // exceptions apply.
            foreach (string strD in Dirs)
            {
                int x = strD.LastIndexOf('/');
                string nameOnly = strD.Substring(x + 1, strD.Length - x - 1);

                // isole le 1 et "level 1"
                x = nameOnly.IndexOf(' ');
                int nb = int.Parse(nameOnly.Substring(0, x));

                if (levelNumber == nb)
                {
                    // Returns the full path as GetDirectories gave it, e.g. "Media/LEVEL/1 test".
                    return strD;
                }
            }

            // When no folder has that number the result is "", and LoadLevel then builds paths
            // such as "/hm.hm" and "/data.xsc".
            return "";
        }

        /// <summary>
        /// Read all object in the . XML
        /// </summary>
        /// <param name="myScene"></param>
        /// <param name="reader"></param>
        /// <param name="player"></param>
        /// <returns></returns>
        static public bool ReadPlayerData(CScene myScene, XmlReader reader, Player player)
        {
            // START
            if (reader.ReadToFollowing("Start") == false)
            {
                // Without a Start element the player is left untouched and the reader ends at end
                // of file, so every later search in LoadDataFromXml finds nothing.
                return false;
            }

            // Each attribute is reached with MoveToAttribute and read as a float; MoveToElement
            // puts the reader back on the element so the next forward search starts from there.
            reader.MoveToAttribute("X");
            Vector3 posStart;
            posStart.X = reader.ReadContentAsFloat();
            reader.MoveToAttribute("Y");
            posStart.Y = reader.ReadContentAsFloat();
            reader.MoveToAttribute("Z");
            posStart.Z = reader.ReadContentAsFloat();
            reader.MoveToElement();
            T2toGame(ref posStart);

            // ATOMS
            if (reader.ReadToFollowing("Atoms") == false)
            {
                return false;
            }
            
            reader.MoveToAttribute("nb");
            // The nb attribute sets how many Pos children the loop reads; the loop relies on this
            // count rather than on the children actually present.
            int nbAtom = reader.ReadContentAsInt();
            reader.MoveToElement();

            // With a null player the start position and atoms are skipped, but the reader has
            // still moved past Start and Atoms, so the next player's block is searched from there.
            if (player != null && nbAtom > 0)
            {
                
                // Atom scale is taken from the player's color bytes divided by 500, e.g. Color.Red
                // (255, 0, 0) gives (0.51, 0, 0).
                Vector3 scaAtoms = new Vector3(player.Color.R, player.Color.G, player.Color.B);
                scaAtoms /= 500.0f;

                // Moves to the first Pos inside Atoms; the later ones are reached as its siblings.
                reader.ReadToDescendant("Pos");

                for (int i = 0; i < nbAtom; i++)
                {
                    reader.MoveToAttribute("X");
                    Vector3 posAtoms;
                    posAtoms.X = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Y");
                    posAtoms.Y = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Z");
                    posAtoms.Z = reader.ReadContentAsFloat();
                    reader.MoveToElement();
                    T2toGame(ref posAtoms);

                    CAtom atom = new CAtom("Media\\Models\\sphereGoldLittle", posAtoms);
                    // Typing the atom with the player's number and color ties it to that player,
                    // unlike the gold atoms in LoadDataFromXml.
                    atom.SetType(player.PlayerNumber, scaAtoms);
                    atom.Color = player.Color.ToVector3();
                    atom.ScaleF = 2.0f;
                    myScene.AddObject(atom);

                    // The reader advances only between entries, so it reads exactly nbAtom Pos
                    // elements and stays on the last one.
                    if (i + 1 < nbAtom)
                    {
                        reader.ReadToNextSibling("Pos");
                    }
                    
                }
            }



            if (player != null)
            {
                // The file's Start replaces whatever position the graviton had, including the
                // start given to the Player constructor in LoadLevel.
                player.GetGraviton.Pos = posStart;
            }

            // Returns true even when the atom list was skipped for a null player.
            return true;
        }

        /// <summary>
        /// Load Level Data
        /// </summary>
        /// <param name="myScene"></param>
        /// <param name="xmlFileName"></param>
        /// <param name="graphicsManager"></param>
        /// <param name="player1"></param>
        /// <param name="player2"></param>
        /// <param name="player3"></param>
        /// <param name="player4"></param>
        /// <returns></returns>
        static public bool LoadDataFromXml(CScene myScene,
                                            string xmlFileName, GraphicsDeviceManager graphicsManager,
                                                Player player1, Player player2, Player player3, Player player4)
        {
            if (File.Exists(xmlFileName) == false)
            {
                // This is the only false result; once the file exists the method returns true
                // whatever sections it held, so LoadLevel then skips its defaults.
                return false;
            }

            FileStream fs = new FileStream(xmlFileName, FileMode.Open, FileAccess.Read);

            // The root element must be Root or ReadStartElement throws. Sections must appear in
            // the order read below: Camera, Light, Plan, PlanDeath, Player1 to Player4, Atoms.
            // ReadToFollowing only searches forward and leaves the reader at end of file when a
            // name is missing, so one absent section also hides every section after it.
            XmlReader reader = XmlReader.Create(xmlFileName);

            // <Root>
            reader.ReadStartElement("Root");

            // CAMERA
            if (reader.ReadToFollowing("Camera"))
            {
                // Camera holds a Pos element followed by a sibling PosDir; PosDir is a point used
                // as the camera target, not a direction.
                reader.ReadToDescendant("Pos");
                reader.MoveToAttribute("X");
                Vector3 posCam;
                posCam.X = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Y");
                posCam.Y = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Z");
                posCam.Z = reader.ReadContentAsFloat();
                reader.MoveToElement();
                T2toGame(ref posCam);

                reader.ReadToNextSibling("PosDir");
                reader.MoveToAttribute("X");
                Vector3 dirCam;
                dirCam.X = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Y");
                dirCam.Y = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Z");
                dirCam.Z = reader.ReadContentAsFloat();
                reader.MoveToElement();
                T2toGame(ref dirCam);

                CCamera myCam = new CCamera();

                // linkedZoom is set directly here, whereas the default camera in LoadLevel leaves
                // it unset.
                myCam.Type = CamType.All_PLAYER;
                myCam.position = posCam;
                myCam.positionInit = posCam;
                myCam.target = dirCam;
                myCam.linkedZoom = 20.0f;

                // Sized from the preferred back buffer, while the default camera in LoadLevel uses
                // the viewport size.
                myCam.SetData( graphicsManager.PreferredBackBufferWidth, graphicsManager.PreferredBackBufferHeight);
                myCam.Init();
                // The camera is made active on the scene and then also added as a scene object.
                myCam.SetCamActive(myScene);
                
                myScene.AddObject(myCam);
                
            }
            

            // LIGHT
            if (reader.ReadToFollowing("Light"))
            {
                // Light gives two points, Pos and PosDir; the light direction is the unit vector
                // from Pos toward PosDir.
                reader.ReadToDescendant("Pos");
                reader.MoveToAttribute("X");
                Vector3 posLight;
                posLight.X = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Y");
                posLight.Y = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Z");
                posLight.Z = reader.ReadContentAsFloat();
                reader.MoveToElement();
                T2toGame(ref posLight);

                reader.ReadToNextSibling("PosDir");
                reader.MoveToAttribute("X");
                Vector3 dirLight;
                dirLight.X = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Y");
                dirLight.Y = reader.ReadContentAsFloat();
                reader.MoveToAttribute("Z");
                dirLight.Z = reader.ReadContentAsFloat();
                reader.MoveToElement();
                T2toGame(ref dirLight);

                CLight light = new CLight();
                // Example: file Pos (0, 0, 10) becomes (0, 10, 0) and file PosDir (0, 0, 0) stays
                // at the origin, so the direction is (0, -10, 0), normalized to (0, -1, 0).
                dirLight -= posLight;
                dirLight.Normalize();

                light.Dir = dirLight;

                reader.ReadToNextSibling("Color");
                reader.MoveToAttribute("R");
                // dirLight is reused to hold the R, G and B attributes of the sibling Color
                // element, which become the ambient vector as read.
                dirLight.X = reader.ReadContentAsFloat();
                reader.MoveToAttribute("G");
                dirLight.Y = reader.ReadContentAsFloat();
                reader.MoveToAttribute("B");
                dirLight.Z = reader.ReadContentAsFloat();
                reader.MoveToAttribute("A");
                posLight.Z = reader.ReadContentAsFloat();
                reader.MoveToElement();

                light.Ambient = dirLight;

                // The light is set as the scene's active light and also added as an object.
                myScene.ActivLight = light;
                myScene.AddObject(light);
            }

            

            //Hazard
            if (reader.ReadToFollowing("Plan"))
            {
                // Plan holds nb pairs of sibling Pos and PosDir elements laid out Pos, PosDir,
                // Pos, PosDir; the first Pos is found as a descendant and each later one as the
                // next sibling after the previous PosDir.
                reader.MoveToAttribute("nb");
                int nbP = reader.ReadContentAsInt();
                reader.MoveToElement();

                for (int i = 0; i < nbP; i++)
                {
                    if (i == 0) reader.ReadToDescendant("Pos");
                    else reader.ReadToNextSibling("Pos");
                    reader.MoveToAttribute("X");
                    Vector3 posPlan;
                    posPlan.X = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Y");
                    posPlan.Y = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Z");
                    posPlan.Z = reader.ReadContentAsFloat();
                    reader.MoveToElement();
                    T2toGame(ref posPlan);

                    reader.ReadToNextSibling("PosDir");
                    reader.MoveToAttribute("X");
                    Vector3 NormPlan;
                    NormPlan.X = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Y");
                    NormPlan.Y = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Z");
                    NormPlan.Z = reader.ReadContentAsFloat();
                    reader.MoveToElement();
                    T2toGame(ref NormPlan);

                    // The plane normal runs from Pos toward PosDir, e.g. file Pos (0, 0, 0) and
                    // PosDir (0, 0, 1) become game points (0, 0, 0) and (0, 1, 0), giving normal
                    // (0, 1, 0).
                    NormPlan -= posPlan;
                    NormPlan.Normalize();
                    
                    
                    CPlane plan = new CPlane("", posPlan, NormPlan);
                    myScene.AddObject(plan);
                    
                }
                
            }

            // HazardDeath
            if (reader.ReadToFollowing("PlanDeath"))
            {
                // Same Pos/PosDir layout as Plan, but every plane built here is flagged Death.
                reader.MoveToAttribute("nb");
                int nbP = reader.ReadContentAsInt();
                reader.MoveToElement();

                for (int i = 0; i < nbP; i++)
                {
                    if (i == 0) reader.ReadToDescendant("Pos");
                    else reader.ReadToNextSibling("Pos");
                    reader.MoveToAttribute("X");
                    Vector3 posPlan;
                    posPlan.X = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Y");
                    posPlan.Y = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Z");
                    posPlan.Z = reader.ReadContentAsFloat();
                    reader.MoveToElement();
                    T2toGame(ref posPlan);

                    reader.ReadToNextSibling("PosDir");
                    reader.MoveToAttribute("X");
                    Vector3 NormPlan;
                    NormPlan.X = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Y");
                    NormPlan.Y = reader.ReadContentAsFloat();
                    reader.MoveToAttribute("Z");
                    NormPlan.Z = reader.ReadContentAsFloat();
                    reader.MoveToElement();
                    T2toGame(ref NormPlan);

                    NormPlan -= posPlan;
                    NormPlan.Normalize();

                    CPlane plan = new CPlane("", posPlan, NormPlan);
                    // Scaled to 2000 by 2000 on X and Z.
                    plan.Scale = new Vector3(2000, 1, 2000);

                    plan.Death = true;
                    myScene.AddObject(plan);

                    // Only the first death plane adds a sky, placed at that plane's height on the
                    // game's Y axis.
                    if (i == 0)
                    { 
                        CSky sky = new CSky(posPlan.Y);
                        myScene.AddObject(sky);
                    }

                }

            }

            // player1
            if (reader.ReadToFollowing("Player1"))
            {
                // The result of ReadPlayerData is ignored; a missing Start or Atoms inside a
                // player block still leaves the reader at end of file for the later searches.
                ReadPlayerData(myScene, reader, player1);
            }

            // player2
            if (reader.ReadToFollowing("Player2"))
            {
                ReadPlayerData(myScene, reader, player2);
            }
            
            // player3
            if (reader.ReadToFollowing("Player3"))
            {
                ReadPlayerData(myScene, reader, player3);
            }

            // player4
            if (reader.ReadToFollowing("Player4"))
            {
                ReadPlayerData(myScene, reader, player4);
            }

            // ATOMS
            if (reader.ReadToFollowing("Atoms"))
            {
                // This search starts after Player4's own Atoms element, which ReadPlayerData
                // already consumed, so it finds the level-wide gold atom list.
                reader.MoveToAttribute("nb");
                int nbAtom = reader.ReadContentAsInt();
                reader.MoveToElement();

                if (nbAtom > 0)
                {
                    reader.ReadToDescendant("Pos");
                    
                    // Gold atoms get a unit scale vector, yellow color and ScaleF 1.5, smaller
                    // than the 2.0 used for player atoms.
                    Vector3 sca0 = new Vector3(1, 1, 1);

                    for (int i = 0; i < nbAtom; i++)
                    {
                        reader.MoveToAttribute("X");
                        Vector3 posAtoms;
                        posAtoms.X = reader.ReadContentAsFloat();
                        reader.MoveToAttribute("Y");
                        posAtoms.Y = reader.ReadContentAsFloat();
                        reader.MoveToAttribute("Z");
                        posAtoms.Z = reader.ReadContentAsFloat();
                        reader.MoveToElement();
                        T2toGame(ref posAtoms);
                        
                        CAtom atom = new CAtom("Media\\Models\\sphereGoldLittle", posAtoms);
                        atom.ScaleF = 1.5f;
                        atom.Color = Color.Yellow.ToVector3();
                        atom.SetType((int)AtomType.AtomGold, sca0);
                        myScene.AddObject(atom);

                        // As in ReadPlayerData, the reader moves only between entries, so exactly
                        // nbAtom Pos elements are read.
                        if (i + 1 < nbAtom)
                        {
                            reader.ReadToNextSibling("Pos");
                        }
                        
                    }
                }
                
            }
            
            // BUMPER
            reader.ReadToFollowing("Bumper");

            // Close Read
            reader.Close();
            // Both the XmlReader and the FileStream opened at the start are closed before
            // returning.
            fs.Close();

            return true;
            
        }

        /// <summary>
        /// Load an actual Level in the menu selection
        /// </summary>
        /// <param name="myScene"></param>
        /// <param name="menuData"></param>
        /// <param name="graphicsManager"></param>
        /// <returns></returns>
        static public bool LoadLevel(CScene myScene, MenuData menuData, GraphicsDeviceManager graphicsManager )
        {
            // More than one player turns on multiplayer mode, which also lengthens the level time
            // below.
            myScene.NbPlayers = menuData.NbPlayers;

            if (menuData.NbPlayers > 1)
            {
                myScene.MultiPlayerMode = true;
            }
            else
            {
                myScene.MultiPlayerMode = false;
            }

            // menuData.Level is the 1-based number at the start of the folder name.
            string strLevelFolder = GetFolderFullName(menuData.Level);

            System.Collections.ArrayList levelList = new System.Collections.ArrayList();
            GetLevelList(ref levelList);
            // The title list is 0-based, so Level must lie in 1..folder count or the indexer
            // throws.
            myScene.LevelName = levelList[menuData.Level - 1] as string;

            double timeLvl = 50.0f;
            // Time grows by 25 s per level after the first, e.g. level 3 gives 50 + 2 × 25 = 100
            // s, or 280 s in multiplayer.
            timeLvl += (menuData.Level - 1.0f) * 25.0f;

            if (myScene.MultiPlayerMode == true)
            {
                timeLvl += 180.0f;
            }

            myScene.LevelGameTime = TimeSpan.FromSeconds(timeLvl);


            // Both heightmap paths sit inside the chosen folder: "hm.hm" joined with '/' and "hm"
            // joined with '\'.
            CHeightmap hMap = new CHeightmap(strLevelFolder + ("/hm.hm"), strLevelFolder + "\\hm");
            myScene.AddObject(hMap);
            myScene.Sol = hMap;

            // Player
            Vector3 posStart1 = new Vector3(62, 3, 62);
	        // All four players are built whatever NbPlayers is, each with a pad index from
	        // menuData.Pad cast to PlayerIndex. Their starts form a square 4 units apart around
	        // (64, 3, 64), which data.xsc may replace.
	        Player player1 = new Player( (PlayerIndex)menuData.Pad[0], 0,
                                            Color.Red, posStart1, 5.0f);
	        player1.Scene = myScene;
            myScene.AddObject(player1);
            
            Vector3 posStart2 = new Vector3(62, 3, 66);
	        Player player2 = new Player( (PlayerIndex)menuData.Pad[1], 1,
                                    Color.Green, posStart2, 5.0f);
	        player2.Scene = myScene;
            myScene.AddObject(player2);

            Vector3 posStart3 = new Vector3(66, 3, 62);
	        Player player3 = new Player( (PlayerIndex)menuData.Pad[2], 2,
                                        Color.Blue, posStart3, 5.0f);
            myScene.AddObject(player3);
            player3.Scene = myScene;

            Vector3 posStart4 = new Vector3(66, 3, 66);
	        Player player4 = new Player( (PlayerIndex)menuData.Pad[3], 3,
                                        Color.Purple, posStart4, 5.0f);
            myScene.AddObject(player4);
            player4.Scene = myScene;

            // IA CONFIG
            switch(menuData.NbPlayers)
            {
                // The AI runs every slot above the human count: 1 human leaves players 2 to 4 to
                // the AI, 3 humans only player 4, and 4 or any other count none.
                case 1:
                    player2.Ia = true;
                    player3.Ia = true;
                    player4.Ia = true;
                    break;

                case 2:
                    player3.Ia = true;
                    player4.Ia = true;
                    break;

                case 3:
                    player4.Ia = true;
                    break;
            }
            

            // LOAD USER DATA
            if (LoadDataFromXml(myScene, string.Concat(
                strLevelFolder, "/data.xsc"), graphicsManager,
                                player1, player2, player3, player4))
            {
                // The default setup below runs only when data.xsc is missing, since
                // LoadDataFromXml returns false in no other case.
                return true;
            }

            // LOAD DEFAULT CONFIG
            //DEFAULT CAMERA
            if (myScene.ActivCam == null)
            {
                // A default camera is added only when no camera is active yet, placed at (128, 50,
                // 128) and sized from the viewport.
                CCamera myCam = new CCamera();
                myCam.SetData(graphicsManager.GraphicsDevice.Viewport.Width, graphicsManager.GraphicsDevice.Viewport.Height);
                myCam.Init();
                myCam.Type = CamType.All_PLAYER;
                myCam.position.X = 128;
                myCam.position.Y = 50;
                myCam.position.Z = 128;

                myCam.SetCamActive(myScene);
                myScene.AddObject(myCam);
            }

            //DEFAULT LIGHT
            CLight light = new CLight();
            // The same fixed light direction is used by LoadMenuLevel; it is normalized before
            // use.
            Vector3 vec = new Vector3(0.075590365f, -0.23656619f, 0.9686706f);
            vec.Normalize();
            light.Dir = vec;
            myScene.AddObject(light);

            // addind atoms at random positions
            Random rand = new Random(18);
            // Seed 18 gives the same 20 positions on every run; Next(1, 127) excludes its upper
            // bound, so X and Z lie in 1..126 at height 3.
            Vector3 poss; poss.Y = 3;
            for (int i = 0; i < 20; i++)// 20 atoms here
            {
                poss.X = rand.Next(1, 127);
                poss.Z = rand.Next(1, 127);

                // This constructor takes a third argument and SetType is not called, unlike the
                // atoms read from XML.
                CAtom atom = new CAtom("Media\\Models\\sphereGoldLittle",
                                        poss,
                                        2.0f);
                atom.ScaleF = 1.5f;
                atom.Color = Color.Yellow.ToVector3();

                myScene.AddObject(atom);
            }

            // Called after the 20 gold atoms, with arguments 10 and 2.0f.
            myScene.AddPlayersAtoms(10, 2.0f);

            // The default path also reports success.
            return true;
        }

        /// <summary>
        /// Load the level for the menu
        /// </summary>
        /// <param name="myScene"></param>
        /// <param name="graphicsManager"></param>
        static public void LoadMenuLevel(CScene myScene, GraphicsDeviceManager graphicsManager )
        {
            
            // Level 1's folder supplies the heightmap's second path, while the first path is the
            // fixed "Media/LEVEL/hm.hm" outside any level folder.
            string strLevelFolder = GetFolderFullName(1);
            
            // An empty level name marks the menu scene.
            myScene.LevelName = "";

            CLight light = new CLight();
            Vector3 vec = new Vector3(0.075590365f, -0.23656619f, 0.9686706f);
            vec.Normalize();
            light.Dir = vec;

            myScene.AddObject(light);

            CHeightmap hMap = new CHeightmap("Media/LEVEL/hm.hm", strLevelFolder + "\\hm");
            myScene.AddObject(hMap);
            myScene.Sol = hMap;


            CCamera myCam = new CCamera();

            myCam.SetData(graphicsManager.PreferredBackBufferWidth, graphicsManager.PreferredBackBufferHeight);
            myCam.Init();

            // The camera rotates around a target at (128, 12, 128) from (128, 20, 128); linkedZoom
            // is set after the camera is made active.
            myCam.Type = CamType.ROTATE_ARROUND_PLAYER;
            myCam.position.X = 128;
            myCam.position.Y = 20;
            myCam.position.Z = 128;
            myCam.target.X = 128;
            myCam.target.Y = 12;
            myCam.target.Z = 128;
            myCam.positionInit.Y = 10;
            
            myCam.SetCamActive(myScene);
            myCam.linkedZoom = 20.0f;
            myScene.AddObject(myCam);
            


            // Player
            {

                Vector3 posStart1 = new Vector3(200, 3, 80);
                // Every menu player gets pad index -1, a value outside the named PlayerIndex
                // members, and is in demo mode; players 2 to 4 also run under the AI, player 1
                // does not.
                Player player1 = new Player((PlayerIndex)(-1), 0,
                                                    Color.Red, posStart1, 5.0f);
                player1.Scene = myScene;
                myScene.AddObject(player1);

                player1.DemoMode = true;

                Vector3 posStart2 = new Vector3(203, 3, 82);
                Player player2 = new Player((PlayerIndex)(-1), 1,
                                                    Color.Green, posStart2, 7.0f);
                myScene.AddObject(player2);
                player2.Scene = myScene;
                player2.DemoMode = true;
                player2.Ia = true;

                Vector3 posStart3 = new Vector3(192, 3, 70);
                Player player3 = new Player((PlayerIndex)(-1), 2,
                                                    Color.Blue, posStart3, 3.0f);
                myScene.AddObject(player3);
                player3.Scene = myScene;
                player3.DemoMode = true;
                player3.Ia = true;

                Vector3 posStart4 = new Vector3(160, 3, 60);
                Player player4 = new Player((PlayerIndex)(-1), 3,
                                                    Color.Purple, posStart4, 3.0f);
                player4.Scene = myScene;
                myScene.AddObject(player4);
                player4.DemoMode = true;
                player4.Ia = true;
            }

            //Mur niveau 1
            CPlane wall1 = new CPlane("", new Vector3(0, 0, 210), -1 * Vector3.UnitZ);
            // The four walls enclose X and Z between 40 and 210 with normals pointing inward, e.g.
            // the wall at z = 210 faces -Z; the walls at z = 210 and x = 40 have friction 0, the
            // other two 0.1.
            wall1.Friction = 0.0f;
            myScene.AddObject(wall1);

            CPlane wall2 = new CPlane("", new Vector3(0, 0, 40), Vector3.UnitZ);
            wall2.Friction = 0.1f;
            myScene.AddObject(wall2);

            CPlane wall3 = new CPlane("", new Vector3(210, 0, 0), Vector3.Negate(Vector3.UnitX));
            wall3.Friction = 0.1f;
            myScene.AddObject(wall3);

            CPlane wall4 = new CPlane("", new Vector3(40, 0, 0), Vector3.UnitX);
            wall4.Friction = 0.0f;
            myScene.AddObject(wall4);

            // Sol
            CPlane sol = new CPlane("", new Vector3(0, 40, 0), Vector3.UnitY);
            // A death floor at height 40 facing +Y, moved to (128, 40, 128) and scaled to 2000 by
            // 2000 after construction.
            sol.Death = true;
            sol.Pos = new Vector3(128 , 40, 128);
            sol.Scale = new Vector3(2000, 1, 2000);

            myScene.AddObject(sol);

            // The sky height matches the death floor, as the XML loader does with its first death
            // plane.
            CSky sky = new CSky(40);
            myScene.AddObject(sky);

            // Atom
            Random rand = new Random(2);
            // Seed 2 gives the same 60 atoms on every run; X and Z come from Next(40, 200), i.e.
            // 40..199, inside the walls, at height 3.
            Vector3 val;
            val.Y = 3;
            
            for (int i = 0; i < 60; i++)
            {
                val.X = rand.Next(40, 200);
                val.Z = rand.Next(40, 200);
               

                CAtom atom = new CAtom("Media\\Models\\sphereGoldLittle", val, 2.0f);
                atom.ScaleF = 1.5f;
                Vector3 sca = new Vector3();
                // Channel values are integers divided by 255, e.g. X from 100..149 gives about
                // 0.392..0.584; the same vector serves as the SetType scale and the color.
                sca.X = rand.Next(100, 150) / 255.0f;
                sca.Y = rand.Next(10, 150) / 255.0f;
                sca.Z = rand.Next(10, 150) / 255.0f;

                atom.SetType(5, sca);
                atom.Color = sca;

                myScene.AddObject(atom);
            }
            return;
        }

        /// <summary>
        /// Highscore Mgnt Class
        /// </summary>
        [Serializable()]
        public class DataScore
        {
            /// <summary>
            /// Raw stored value written by XmlSerializer; -1 means every level is unlocked and 0 is
            /// the starting value.
            /// </summary>
            public int _unlockedLevel = 0;
            /// <summary>
            /// XmlIgnore keeps the property out of the file, so only _unlockedLevel is saved and -1
            /// survives a round trip; the getter maps -1 to the current folder count.
            /// </summary>
            [XmlIgnore]
            public int unlockedLevel
            {
                get
                {
                    // Level -1 <=> All Unlocked
                    if (_unlockedLevel == -1)
                    {
                        return GetNbLevel();
                    }
                    return _unlockedLevel;
                }
                set
                {
                     _unlockedLevel = value; 
                }
            }
            /// <summary>
            /// XmlArrayItem lets the serializer write and read the untyped ArrayList elements as
            /// Score objects.
            /// </summary>
            [XmlArrayItem(typeof(Score))]
            public System.Collections.ArrayList scores = new System.Collections.ArrayList();
            /// <summary>
            /// Maps each player slot to a pad index; the constructor sets the identity mapping 0,
            /// 1, 2, 3 before any file is read.
            /// </summary>
            public int[] _pad = new int[4];
            public DataScore() { _pad[0] = 0; _pad[1] = 1; _pad[2] = 2; _pad[3] = 3; }
        }

        [Serializable()]
        public class Score
        {
            /// <summary>
            /// One high-score entry: the value ranks it and the name is shown with it.
            /// </summary>
            public int val;
            public string name;
        }

        /// <summary>
        /// One shared HiScore instance, so every caller sees the same lazily loaded DataScore.
        /// </summary>
        static public HiScore _HiScore = new HiScore();

        public class HiScore
        {
            protected DataScore _dataScore = new DataScore();
            /// <summary>
            /// Stays true until the first read of the DataScore property.
            /// </summary>
            protected bool _needRead = true;

            public DataScore DataScore
            {
                get 
                {
                    // The file is read only on the first get; later gets return the object in
                    // memory, so changes made to the file after that are not seen.
                    if ( _needRead == true )
                    {
                        UnSerialize();
                        _needRead = false;
                    }
                    return _dataScore; 
                }
            }

            /// <summary>
            /// Set the pad n° numPad with the num value
            /// </summary>
            /// <param name="numPad"></param>
            /// <param name="value"></param>
            public void SetPad(int numPad, int value)
            {
                // Going through the DataScore property loads the file before the write; numPad
                // must be 0..3 or the array throws. The whole DataScore is then saved.
                DataScore._pad[numPad] = value;
                Serialize();
            }
            /// <summary>
            /// Get the joypadIndex used by player numPad
            /// </summary>
            /// <param name="numPad"></param>
            /// <returns></returns>
            public int GetPad(int numPad)
            {
                // Also triggers the first load when called before any other member.
                return DataScore._pad[numPad];
            }

            /// <summary>
            /// Set the Max Level the player can play
            /// </summary>
            /// <param name="level"></param>
            public void SetUnlockedLevel(int level)
            {
                // Only raises the limit, e.g. stored 2 and SetUnlockedLevel(1) changes and writes
                // nothing. When -1 is stored the comparison uses the folder count, so only a
                // larger level replaces -1.
                if (level > DataScore.unlockedLevel)
                {
                    DataScore.unlockedLevel = level;
                    Serialize();
                }
            }

            /// <summary>
            /// Change the name of a Score
            /// </summary>
            /// <param name="indice"></param>
            /// <param name="name"></param>
            public void SetScoreName( int indice, string name )
            {
                // Reading Count through the property loads the file first, so the direct
                // _dataScore access below sees loaded data; an index past the end is ignored
                // without saving.
                int nbElm = DataScore.scores.Count;
                if (indice >= nbElm)
                {
                    return;
                }
                
                (_dataScore.scores[indice] as Score).name = name;
                Serialize();
            }

            /// <summary>
            /// Add a new score to the Level.DataScore.scores
            /// </summary>
            /// <param name="name"></param>
            /// <param name="val"></param>
            /// <returns>-1 = not added, else return the index where the value have been added</returns>
            public int AddScore(string name, int val)
            {
                // As in SetScoreName, reading through the property ensures the file is loaded
                // before _dataScore is used directly.
                int nbElm = DataScore.scores.Count;
                if ( nbElm == 0 )
                {
                    // An empty list always takes the first score, at index 0.
                    Score sc = new Score();
                    sc.name = name;
                    sc.val = val;
                    _dataScore.scores.Add(sc);
                    Serialize();
                    return _dataScore.scores.Count - 1;
                }

                int i;
                int ret = -1;
                // The list is kept in descending order of val with at most 5 entries, scanned from
                // the lowest entry up. Example: [90, 70, 50] with val 60: at i = 2, 60 >= 50 and
                // 60 <= 70, so it is inserted at 2, giving [90, 70, 60, 50], and 2 is returned.
                for (i = nbElm - 1; i >= 0; i--)
                {
                    Score elmI = (_dataScore.scores[i] as Score);

                    if (elmI != null)
                    {
                        bool insert = false;
                        // Appending below the last entry happens only on the first pass, when val
                        // is lower than every score and fewer than 5 are kept.
                        bool add = (i == nbElm - 1 && val < elmI.val && nbElm < 5);

                        if ( i == 0 )
                        {
                            if ( val >= elmI.val )
                            {
                                insert = true;
                            }
                        }
                        else
                        {
                            Score elmTemp = (_dataScore.scores[i - 1] as Score);
                            
                            // A score fits between its neighbours; on a tie it goes above the
                            // existing equal entry, e.g. val 50 in [90, 70, 50] lands at index 2.
                            if ( val >= elmI.val && val <= elmTemp.val )
                            {
                                insert = true;
                            }
                        }
                        
                        
                        if ( insert == true || add == true)
                        {
                            Score sc = new Score();
                            sc.name = name;
                            sc.val = val;
                            if (insert == true)
                            {
                                _dataScore.scores.Insert(i, sc);
                                ret = i;
                            }
                            else
                            {
                                _dataScore.scores.Add(sc);
                                ret = _dataScore.scores.Count - 1;
                            }
                            // After an insert into a full list the sixth entry, the lowest score,
                            // is dropped; the inserted index is always below 5, so the returned
                            // index stays valid.
                            if ( _dataScore.scores.Count > 5)
                            {
                                _dataScore.scores.RemoveAt(5);
                            }
                            break;
                        }
                        
                    }
                    
                }

                // The file is rewritten even when nothing was added, in which case -1 is returned.
                Serialize();
                
                return ret;
            }

            /// <summary>
            /// Save this HiScore to file
            /// </summary>
            protected void Serialize()
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataScore));
                // DataFile.dat is resolved against the working directory; FileMode.Create replaces
                // any existing file.
                FileStream stream = new FileStream("DataFile.dat", FileMode.Create);
                serializer.Serialize(stream, _dataScore);
                stream.Close();
            }

            /// <summary>
            /// Read LevelInfo File
            /// </summary>
            protected void UnSerialize()
            {
                XmlSerializer serializer = new XmlSerializer(typeof(DataScore));

                if (File.Exists("DataFile.dat") == false)
                {
                    // With no file, the DataScore built at construction is kept.
                    return;
                }

                FileStream stream = new FileStream("DataFile.dat", FileMode.Open);
                try
                {
                    // XmlSerializer reports malformed content as InvalidOperationException, which
                    // is caught so the previous DataScore stays in use; the stream is closed
                    // either way.
                    _dataScore = (DataScore)serializer.Deserialize(stream);
                }
                catch (InvalidOperationException)
                {
                }
                finally
                {
                    stream.Close();
                }
            }
        }
    }
}
