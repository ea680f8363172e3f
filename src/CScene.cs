using System;
using System.Collections;

using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Gravitron
{
    /// <summary>
    /// Players, cameras and other objects live in separate lists. Atoms and lights sit in the
    /// object list.
    /// </summary>
    public class CScene : CObject
    {

        /// <summary>
        /// Constructor, links a scene to a game
        /// </summary>
        /// <param name="game">game</param>
        public CScene(GameGravitron game)
        {
            _game = game;
        }


        #region data
        /// <summary>
        /// the gravity applied to all objects on the scene
        /// </summary>
        public static Vector3 Gravity = new Vector3(0, -1.0f, 0);

        /// <summary>
        /// used to shift the time flow, could be modified by an object, for example, to implement a slow motion
        /// </summary>
        public static float TimeStep = 0.1f;


        /// <summary>
        /// true when the bonus atom is still in the level
        /// </summary>
        protected bool _stillBonusAtom = true;
        #endregion
        #region Properties

        public bool StillBonusAtom
        {
            get { return _stillBonusAtom; }
        }

        /// <summary>
        /// the current state of the scene
        /// </summary>
        public InGameState InGameState {
            get { return _inGameState; }
            set { _inGameState = value; }
        }

        /// <summary>
        /// true if it is a level to be played by multiple human player (no timer, no atom bonus and the graviton can eat atoms of other players)
        /// </summary>
        public bool MultiPlayerMode
        {
            get { return _multiPlayerMode;}
            set { _multiPlayerMode = value;}
        }

        /// <summary>
        /// the number of players in the level
        /// </summary>
        public  int NbPlayers 
        {
            get { return _nbPlayers;}
            set { _nbPlayers = value;}
        }

        /// <summary>
        /// the level name
        /// </summary>
        public string LevelName
        {
            get { return _levelName; }
            set { _levelName = value; }
        }

        /// <summary>
        /// the level timer
        /// </summary>
        public TimeSpan LevelGameTime {
            get { return _levelGameTime; } 
            set { _levelGameTime = value; } 
        }

        #endregion

        #region members
        protected string _levelName;
        /// <summary>
        /// times elapsed since the beginning of the game
        /// </summary>
        protected TimeSpan _levelTimeSpan = TimeSpan.Zero;

        /// <summary>
        /// time remaining for the player
        /// </summary>
        protected TimeSpan _levelGameTime = TimeSpan.Zero;

        /// <summary>
        /// a level multiplayer mode have no timer, no atom bonus and the graviton can eat atoms of other players
        /// </summary>
        protected bool _multiPlayerMode;

        /// <summary>
        /// number of players
        /// </summary>
        protected int _nbPlayers;

        protected GameGravitron _game;

        /// <summary>
        /// main object, the floor
        /// </summary>
        public CObject3D Sol;

        /// <summary>
        /// array of Static Objects
        /// </summary>
        private ArrayList _objects = new ArrayList();

        /// <summary>
        /// array of player's graviton
        /// </summary>
        private ArrayList _players = new ArrayList();


        /// <summary>
        /// array of cameras 
        /// the first is the one visible
        /// </summary>
        private ArrayList _cameras = new ArrayList();

        /// <summary>
        /// currently used camera
        /// </summary>
        public CCamera ActivCam;


        /// <summary>
        /// currently used light
        /// </summary>
        public CLight ActivLight;

        /// <summary>
        /// font used on the scene
        /// </summary>
        public CFont Font = new CFont();

        /// <summary>
        /// bsphere of all objects of the scene
        /// </summary>
        private BoundingSphere _bSphereObjects = new BoundingSphere();

        /// <summary>
        /// winner of the scene
        /// </summary>
        private Player _winner;

        /// <summary>
        /// array used to know if the player has collided with another (to prevent a two time detection)
        /// </summary>
        private bool[,] _colDone;


        /// <summary>
        /// list of Atome to be removed after gravity step
        /// </summary>
        protected ArrayList _atomToRemove = new ArrayList();


        /// <summary>
        /// state of the game
        /// </summary>
        private InGameState _inGameState;

        /// <summary>
        /// used when a player as to explode
        /// </summary>
        private Player _explodePlayer;
        #endregion

        /// <summary>
        /// returns all the players
        /// </summary>
        /// <returns>array of players</returns>
        public ArrayList Players() { return _players; }

        /// <summary>
        /// returns all the objects but players and cameras
        /// </summary>
        /// <returns>array of objects</returns>
        public ArrayList Objects() { return _objects; }


        /// <summary>
        /// allow to clear a scene for a reinit
        /// </summary>
        public void Clear()
        {
            _atomToRemove.Clear();
            _objects.Clear();
            _players.Clear();
            _cameras.Clear();
            Sol = null;
            ActivCam = null;
            ActivLight = null;
            _colDone = null;
            _winner = null;
            // Empty rather than null, because Draw reads its Length.
            _levelName = "";
            _levelTimeSpan = TimeSpan.Zero;
            CSprite.ClearStaticSprite();
            _multiPlayerMode = false;
        }

        /// <summary>
        /// add an object to the scene (CCamera or CLight are stored on the right list
        /// </summary>
        /// <param name="newObject">the object to add</param>
        public void AddObject(CObject newObject)
        {
            Player p = newObject as Player;
            CCamera c = newObject as CCamera;
            CLight l = newObject as CLight;
            // A light is both made active and kept with the objects, so it is updated like them.
            // The last light added is the active one.
            if (c != null) _cameras.Add(newObject);
            else if (p != null) _players.Add(newObject);
            else if (l != null) { ActivLight = l; _objects.Add(newObject); }
            else _objects.Add(newObject);
        }


        /// <summary>
        /// remove an object from the scene
        /// </summary>
        /// <param name="oldObject">the object to remove</param>
        public void RemoveObject(CObject oldObject)
        {
            Player p = oldObject as Player;
            CCamera c = oldObject as CCamera;
            if (c != null) _cameras.Remove(oldObject);
            else if (p != null) _players.Remove(oldObject);
            else _objects.Remove(oldObject);
        }

        /// <summary>
        /// used to load the resources  (XNA) of the scene
        /// </summary>
        /// <param name="gDevice">the graphics devide</param>
        /// <param name="content">content manager</param>
        public override void LoadResources(GraphicsDeviceManager gDevice, ContentManager content)
        {

            foreach (CObject o in _objects) o.LoadResources(gDevice, content);
            foreach (Player o in _players) o.LoadResources(gDevice, content);

            // Sized by the player count at this point. Every player must be added before this
            // call, since the collision loops index it by player.
            _colDone = new bool[_players.Count, _players.Count];
            CSprite.LoadResources(gDevice, content);
        }

        /// <summary>
        /// adds atom for each player
        /// </summary>
        /// <param name="nbAtomByPlayer">the number of atoms for each player for this level</param>
        public void AddPlayersAtoms(int nbAtomByPlayer , float scale )
        {
            // Fixed seed, so atoms land on the same spots every run. X and Z fall in 1..126
            // because Next excludes its upper bound, and Y 3 is a start height before Snap. One
            // generator serves all players, so each player's spots depend on the players before
            // it.
            System.Random rnd = new Random(8);
            Vector3 Position;
            Position.Y = 3;

            foreach (Player p in _players)
            {
                for (int i = 0; i < nbAtomByPlayer; i++)
                {
                    Position.X = rnd.Next(1, 127);
                    Position.Z = rnd.Next(1, 127);
                    CAtom a = new CAtom("Media\\Models\\sphereGoldLittle", Position);
                    a.SetType(p.PlayerNumber, p.Color.ToVector3());
                    a.Color = p.Color.ToVector3();
                    a.ScaleF = scale;
                    AddObject(a);
                }
            
            }

        }

        /// <summary>
        /// build the shadow buffer
        /// </summary>
        /// <param name="scene">the current scene</param>
        /// <param name="view">light view matrix</param>
        /// <param name="projection">light project matrix</param>
        /// <param name="technique">effect used to build the shadow buffer</param>
        public override void DrawShadow(CScene scene, Matrix view, Matrix projection, string technique)
        {
            // only atoms have shadow
            foreach (CObject o in _objects) 
                if (o as CAtom != null)
                    o.DrawShadow(scene, view, projection, technique);

            // Gravitons cast shadows whether or not their player is dead.
            foreach (Player o in _players) o.GetGraviton.DrawShadow(scene, view, projection, technique);
        }


        /// <summary>
        /// draw the scene
        /// </summary>
        /// <param name="gDevice">graphic device manager</param>
        /// <param name="scene">scene</param>
        public override void Draw(GraphicsDeviceManager gDevice, CScene scene)
        {
            // The shadow pass runs first so objects drawn next read this frame's ShadowMap.
            // ActivLight must be set.
            ActivLight.UpdateShadow(scene, gDevice.GraphicsDevice);

            foreach (CObject o in _objects) o.Draw(gDevice, scene);
            foreach (CObject o in _players) o.Draw(gDevice, scene);

            // draw sprite
            CSprite.DrawStaticSprites(gDevice, this);

            Vector2 centerRatio;
            centerRatio.X = -1.0f;
            centerRatio.Y = -1.0f;

            Font.Begin();

            // Any demo player hides the timer below.
            bool demoMode = false;

            foreach (Player p in _players)
            {
                if (p.DemoMode == false)
                    Font.Draw(Font._font80, p.ScorePosX, p.ScorePosY, p.Points.ToString(), p.Color, Color.Black, Font.DecalShadow);
                else demoMode = true;
                
            }
            if (InGameState == InGameState.GameOver)
            {
                // _winner stays cached until Clear, so newWinner is true only on the first game
                // over frame and the win jingle plays once. When nobody wins it stays null and is
                // looked up again each frame.
                bool newWinner = _winner == null;
                if (_winner == null) _winner = GetWinner();
                Font.SetOption(CFont.DrawOption.XCenter, true);
                Font.YRatio = 1.0f/3.0f;
                Font.SetOption(CFont.DrawOption.YCenter_Ratio, true);
                string strWin;
                
                if (_winner == null) strWin = "NOBODY WINS  DRAW";
                else if (_multiPlayerMode)
                {
                    // Player numbers are shown counting from 1.
                    if (_winner.Ia) strWin = "COMPUTER " + (_winner .PlayerNumber+ 1)+ " WIN";
                    else strWin = "PLAYER " + (_winner.PlayerNumber+ 1)+ " WIN";
                }
                else if (_winner.Dead || _winner.Ia || _stillBonusAtom == true) strWin = "GAME OVER";
                else
                {
                    // GOAL needs a living human winner and no bonus atom left; any other single
                    // player ending shows GAME OVER.
                    strWin = "GOAL";
                    if (newWinner) GameGravitron.AudioManager.PlayLevelWin();
                }

                if (_winner != null)
                    Font.Draw(Font._font80, 0, 0, strWin, _winner.Color, Color.Black, centerRatio);
                else 
                    Font.Draw(Font._font80, 0, 0, strWin, Color.Black, Color.Beige, centerRatio);
                Font.SetOption(CFont.DrawOption.XCenter, false);
                Font.SetOption(CFont.DrawOption.YCenter_Ratio, false);
            }
            // Name and total score show during the first five seconds of the level.
            if (_levelName.Length > 0 && _levelTimeSpan.Minutes ==0 && _levelTimeSpan.Seconds <5)
            {
                Font.SetOption(CFont.DrawOption.XCenter, true);
                Font.YRatio =  1.0f / 3.0f;
                Font.SetOption(CFont.DrawOption.YCenter_Ratio, true);
                Font.Draw(Font._font80, 0, 0, _levelName, Color.Black, Color.Beige, centerRatio);
                Font.YRatio =  2.0f / 3.0f;
                string strScore = "SCORE "+_game.TotalPoints.ToString();
                Font.Draw(Font._font80, 0, 0, strScore, Color.Black, Color.Beige, centerRatio);
               
                Font.SetOption(CFont.DrawOption.YCenter_Ratio, false);
                Font.SetOption(CFont.DrawOption.XCenter, false);
            }
            
            
            if ( !demoMode && !_multiPlayerMode)
            {
                Font.SetOption(CFont.DrawOption.XCenter, true);
                // Seconds are not zero padded: 1 minute 5 seconds reads "1.5".
                string str = _levelGameTime.Minutes.ToString();
                str += ".";
                str += _levelGameTime.Seconds.ToString();
                Font.Draw(Font._font80, 0, 10, str, Color.Black, Color.Beige, centerRatio);
                Font.SetOption(CFont.DrawOption.XCenter, false);
            }
            Font.End();

        }

        /// <summary>
        /// return the winner of the scene
        /// </summary>
        /// <returns>the player winers</returns>
        public Player GetWinner()
        {
            // The first living player is kept, and only a strictly higher score replaces it, so a
            // tie goes to the earlier player. Computer players count. Returns null when all are
            // dead.
            bool first = true;
            Player p = null;
            foreach (Player o in _players)
            {
                if (first)
                {
                    if (o.Dead == false) { p = o; first = false; }
                }
                else if (o.Dead == false && o.Points > p.Points) p = o;
            }
            return p;
        }

        /// <summary>
        /// returns the human player who has the highest score;
        /// </summary>
        /// <returns></returns>
        public Player GetPlayerHiScore()
        {
            // Same as GetWinner over human players, dead or alive. Returns null when there are
            // none.
            bool first = true;
            Player p = null;
            foreach (Player o in _players)
            {
                if (first)
                {
                    if (o.Ia==false) { p = o; first = false;}
                }
                else if (o.Ia == false && o.Points > p.Points) p = o;
            }
            return p;
        }


        /// <summary>
        /// snap an object on the floor
        /// </summary>
        /// <param name="offset">the offset above the floor</param>
        public void Snap(float offset)
        {
            // Only atoms and gravitons are snapped; Sol must be set.
            foreach (CObject o in _objects)
            {
                CAtom a = o as CAtom;
                if (a != null)
                    a.Snap(Sol, offset);
            }

            foreach (Player o in _players)
                o.GetGraviton.Snap(Sol, offset);

        }

        /// <summary>
        /// used to update all the players, the camera, the graviton and all objects (apply a gravity step)
        /// </summary>
        /// <param name="gameTime">time elapsed since last call</param>
        public void Update(GameTime gameTime)
        {

            // While a graviton explodes, timers, players and atoms wait. Only the active camera,
            // turning around the graviton, is updated.
            if (_inGameState == InGameState.ExplodeGraviton && _explodePlayer!=null)
            {
                ActivCam.Type = CamType.ROTATE_ARROUND;
                ActivCam.target = _explodePlayer.GetBSphere().Center;
                // just update graviton explosion
                if (_explodePlayer.GetGraviton.FinishExposion)
                {
                    _explodePlayer = null;
                    _inGameState = InGameState.Game;
                    // Back to the game with the camera following the players.
                    ActivCam.Type = CamType.All_PLAYER;
                }
                else
                {
                    ActivCam.Update(this, gameTime);
                    _explodePlayer.GetGraviton.Explode();
                }
            }
            else
            {
                _levelTimeSpan += gameTime.ElapsedGameTime;
                if (!MultiPlayerMode)
                    _levelGameTime -= gameTime.ElapsedGameTime;
                // Ends up as the number of living human players.
                int alivePlayersNumber = _players.Count;
                foreach (Player player in _players)
                {
                    player.UpdateGamePad(ActivCam, this);
                    if (player.Dead || player.Ia) alivePlayersNumber--;
                }


                // update gravitons

                // check collision before moving
                _atomToRemove.Clear();

                // Atoms are only collected while _objects is enumerated and are removed after the
                // loop, since an ArrayList cannot change while a foreach runs over it.
                foreach (CObject o in _objects)
                {
                    CObject3D o3D = o as CObject3D;
                    if (o3D != null)
                    {
                        CAtom a = o as CAtom;
                        // Atoms whose owner's player is dead leave the level.
                        if (a != null && a.Owner != null && a.Owner._ownerPlayer.Dead)
                        {
                            _atomToRemove.Add(a);
                            continue;
                        }
                        foreach (Player p in _players)
                        {
                            // The first living player touching the object takes it; later players
                            // in the list are not checked.
                            if (!p.Dead && o3D.Collide(p.GetGraviton))
                            {
                                // collision with an atom
                                if (a == null) break; // in fact another graviton, nothing to do
                                else if (a.Type == (int)AtomType.AtomGold)//bonus atome
                                {
                                    p.Points++;
                                    _atomToRemove.Add(a);
                                    GameGravitron.AudioManager.PlayAtomGold();
                                }
                                else if (a.Type == p.PlayerNumber)
                                {
                                    a.DrawFlare(false);
                                    _atomToRemove.Add(a);
                                    // Each of the player's own atoms adds 0.2 to scale and 1 to
                                    // mass.
                                    p.GetGraviton.ScaleF += 0.2f;
                                    p.GetGraviton.Mass += 1.0f;
                                    // Dead is read before and after AccelerationDec is set. A
                                    // change between the reads means this atom killed the player,
                                    // which starts the explosion state.
                                    bool wasDead = p.Dead;
                                    p.AccelerationDec = 0.1f;
                                    if (!wasDead && p.Dead)
                                    {
                                        _inGameState = InGameState.ExplodeGraviton;
                                        _explodePlayer = p;
                                        GameGravitron.AudioManager.PlayExplosion();
                                    }
                                    else GameGravitron.AudioManager.PlayAtomGetFat();

                                }
                                else
                                {
                                    // An atom of another type is linked to this graviton.
                                    p.GetGraviton.LinkAtom(a);
                                    GameGravitron.AudioManager.PlayAtomCatch();
                                }
                                break;
                            }
                        }

                    }
                }

                foreach (CAtom a in _atomToRemove)
                {
                    a.DrawFlare(false);
                    _objects.Remove(a);
                }



                // check collision between gravitons
                int iNbPlayer = _players.Count;
                
                for (int i = 0; i < iNbPlayer; i++)
                {
                    Player o1 = _players[i] as Player;
                    if (o1 != null && o1.Dead == false)
                    {
                        for (int j = 0; j < iNbPlayer; j++)
                        {
                            // A pair marked here is not tested again this frame, so Collide runs
                            // and the sound plays once per pair.
                            if (i != j && _colDone[i, j] == false)
                            {
                                Player o2 = _players[j] as Player;
                                if (o2 != null && o2.Dead == false)
                                    if (o1.GetGraviton.Collide(o2.GetGraviton))
                                    {
                                        _colDone[i, j] = true;
                                        _colDone[j, i] = true;
                                       GameGravitron.AudioManager.PlayColision();
                                    }

                            }
                        }
                    }
                }

                // All marks are cleared for the next frame.
                for (int i = 0; i < iNbPlayer; i++)
                {
                    for (int j = 0; j < iNbPlayer; j++)
                    {
                        _colDone[i, j] = false;
                        _colDone[j, i] = false;
                    }
                }



                // update gravitons directions and speed knowing collisions
                bool isThereDemoPlayer=false;
                foreach (Player p in _players)
                {
                   p.Update(this, gameTime);
                   if (p.DemoMode) isThereDemoPlayer = true;
                }
                // update all object on the scene : atom, cameras
                _stillBonusAtom = false;
                // Recomputed each frame: stays true while any gold atom is left.
                foreach (CObject o in _objects)
                {
                    o.Update(this, gameTime);
                    CAtom a = o as CAtom;
                    if (a != null && a.Type == (int)AtomType.AtomGold) _stillBonusAtom = true;
                }
               // A demo player keeps the level from ending on bonus atoms.
               if (isThereDemoPlayer) _stillBonusAtom = true;

                foreach (CCamera o in _cameras) o.Update(this, gameTime);

                // A demo never ends. Minutes and Seconds truncate toward zero, so the timer counts
                // as run out with under one second left, for example 0.9 s.
                if (!isThereDemoPlayer && ( alivePlayersNumber <= 0 //all human players are dead
                     || _stillBonusAtom == false    // or bonnues atom are gone
                    || (!MultiPlayerMode && _levelGameTime.Minutes <= 0 && _levelGameTime.Seconds <= 0) ))        // or the timer reach 0
                {
                    InGameState = InGameState.GameOver; 
                }
            }
        }


        /// <summary>
        /// returns the bsphere of the scene 
        /// I) bsphere around all object 3D
        /// </summary>
        /// <returns></returns>
        public override BoundingSphere GetBSphere()
        {
            // Unit sphere at the origin when there is no 3D object. The field is shared with
            // GetPlayersBSphere and each call overwrites it; callers get a copy, since
            // BoundingSphere is a struct.
            _bSphereObjects.Center = Vector3.Zero;
            _bSphereObjects.Radius = 1;
            // first becomes true once a sphere has been taken; the rest are merged into it.
            bool first = false;

            foreach (CObject o in _objects)
            {
                CObject3D o3D = o as CObject3D;
                if (o3D != null)
                {
                    if (first)
                    {
                        _bSphereObjects = BoundingSphere.CreateMerged(_bSphereObjects, o.GetBSphere());

                    }
                    else
                    {
                        _bSphereObjects = o.GetBSphere();
                        first = true;
                    }
                }
            }


            return _bSphereObjects;

        }


        /// <summary>
        /// returns the bsphere of all players
        /// </summary>
        /// <returns></returns>
        public BoundingSphere GetPlayersBSphere()
        {



            // Only living human players count. With none, the camera gets the unit sphere at the
            // origin.
            _bSphereObjects.Center = Vector3.Zero;
            _bSphereObjects.Radius = 1;
            bool first = false;

            foreach (Player o in _players)
            {
                if (first)
                {
                    if (!o.Dead && !o.Ia)
                        _bSphereObjects = BoundingSphere.CreateMerged(_bSphereObjects, o.GetBSphere());
                }
                else
                {
                    if (!o.Dead && !o.Ia)
                    {
                        _bSphereObjects = o.GetBSphere();
                        first = true;
                    }
                }
            }


            return _bSphereObjects;

        }



    }
}
