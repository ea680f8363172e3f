/*
 * Wraps XNA's XACT audio (an engine, a wave bank and a sound bank) behind one call per game sound.
 * Init must run first, since every play method reads SoundBank, and UpdateInput should then be
 * called regularly to service the engine. Most one-shot sounds remember their last Cue in a field:
 * the whoosh and win methods skip the call while that cue still plays, and the others stop it and
 * start a fresh cue. The graviton jet and heartbeat cues are returned to the caller instead of
 * being stored.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace Gravitron
{
    public class AudioManager 
    {
        private AudioEngine _audioEngine;
        private WaveBank _waveBank;
        /// <summary>
        /// Null until Init loads it, so a play call made before Init fails here.
        /// </summary>
        public SoundBank SoundBank;
        

        /// <summary>
        /// Each field keeps the most recent cue of one sound, so the next call can check IsPlaying,
        /// stop it or, for the menu music, pause and resume it.
        /// </summary>
        private Cue _gravitonColision;
        private Cue _gravitonDeath;
        private Cue _gravitonFat;
        private Cue _gravitonExplode;
        private Cue _gravitonGetAtom;
        private Cue _atomGold;
        private Cue _levelWin;
        private Cue _menuMusic;
        private Cue _menuMove;
        private Cue _introWhoosh;

        public void PlayIntroWhoosh()
        {
            // An already playing whoosh is left to finish and no second copy starts, unlike the
            // stop-and-restart methods below.
            if (_introWhoosh != null && _introWhoosh.IsPlaying == true)
                return;

            _introWhoosh = SoundBank.GetCue("Whoosh");
            if (_introWhoosh != null)
                _introWhoosh.Play();
        }
        public void PlayLevelWin()
        {
            if (_levelWin != null && _levelWin.IsPlaying == true)
                return;

           _levelWin = SoundBank.GetCue("Winner");
           if (_levelWin != null)
               _levelWin.Play();

        }


        /// <summary>
        /// play the sound when an atom is catch by a player
        /// </summary>
        public void PlayAtomCatch()
        {
            // A catch sound that is still playing is stopped as authored and a new cue is fetched,
            // so rapid catches restart the sound instead of layering copies.
            if (_gravitonGetAtom != null && _gravitonGetAtom.IsPlaying == true)
                _gravitonGetAtom.Stop(AudioStopOptions.AsAuthored);

            _gravitonGetAtom = SoundBank.GetCue("GetAtom");
            if (_gravitonGetAtom != null)
                _gravitonGetAtom.Play();

        }

        public void PlayAtomGetFat()
        {
            if (_gravitonFat != null && _gravitonFat.IsPlaying == true)
                _gravitonFat.Stop(AudioStopOptions.AsAuthored);


            _gravitonFat = SoundBank.GetCue("Fat");
            if (_gravitonFat != null)
                _gravitonFat.Play();

        }

        public void PlayMenuMove()
        {
            if (_menuMove != null && _menuMove.IsPlaying == true)
                _menuMove.Stop(AudioStopOptions.AsAuthored);


            _menuMove = SoundBank.GetCue("MenuMove");
            if (_menuMove != null)
                _menuMove.Play();

        }

        public void PlayExplosion()
        {
            if (_gravitonExplode != null && _gravitonExplode.IsPlaying == true)
                _gravitonExplode.Stop(AudioStopOptions.AsAuthored);

            _gravitonExplode = SoundBank.GetCue("Explode");
            if (_gravitonExplode != null)
                _gravitonExplode.Play();

        }

        public void PlayGravitonDeath()
        {
            if (_gravitonDeath != null && _gravitonDeath.IsPlaying == true)
                _gravitonDeath.Stop(AudioStopOptions.AsAuthored);

            _gravitonDeath = SoundBank.GetCue("Death");
            if (_gravitonDeath != null)
                _gravitonDeath.Play();

        }

        public bool IsPlayingMenuMusic()
        {
            if (_menuMusic != null && _menuMusic.IsPlaying == true)
                return true;

            return false;
        }

        /// <summary>
        /// With val true, a playing cue is stopped and replaced by a fresh one, a paused cue is
        /// resumed and the method returns, and an absent or stopped cue gets a new one. With val
        /// false the music is only paused, and only if it is playing. For example, pause then
        /// PlayMenuMusic(true) resumes from the same point instead of restarting.
        /// </summary>
        public void PlayMenuMusic(bool val)
        {
            if (val)
            {
                if (_menuMusic != null && _menuMusic.IsPlaying == true)
                    _menuMusic.Stop(AudioStopOptions.AsAuthored);
                else if (_menuMusic != null && _menuMusic.IsPaused == true)
                {
                    _menuMusic.Resume();
                    return;
                }
                
                _menuMusic = SoundBank.GetCue("MenuMusic");
                if (_menuMusic != null)
                    _menuMusic.Play();
            }
            else 
            { 
                if (_menuMusic != null && _menuMusic.IsPlaying == true)
                    _menuMusic.Pause(); 
            }
        }

        public void PlayAtomGold()
        {
            if (_atomGold != null && _atomGold.IsPlaying == true)
                _atomGold.Stop(AudioStopOptions.AsAuthored);

            _atomGold = SoundBank.GetCue("Bonus");
            if (_atomGold != null)
                _atomGold.Play();

        }

        public void PlayColision()
        {
            if (_gravitonColision != null && _gravitonColision.IsPlaying == true )
                _gravitonColision.Stop(AudioStopOptions.AsAuthored);

            _gravitonColision = SoundBank.GetCue("Colision");
            if (_gravitonColision != null)
                _gravitonColision.Play();

        }

        /// <summary>
        /// The cue is not kept in a field, so the caller holds the only reference and must stop it
        /// itself.
        /// </summary>
        public  Cue PlayGraviton()
        {
            Cue gravitonJet = SoundBank.GetCue("Graviton");
            gravitonJet.Play();
            return gravitonJet;
        }

        public  Cue PlayHeartBeat()
        {
            Cue heartBeat = SoundBank.GetCue("Heartbeat");
            heartBeat.Play();
            return heartBeat;
        }

        /// <summary>
        /// The engine is created first because the wave bank and sound bank both take it; the paths
        /// are relative to the working directory.
        /// </summary>
        public void Init()
        {
            _audioEngine = new AudioEngine(@"Media\Audio\AudioData.xgs");
            _waveBank = new WaveBank(_audioEngine,@"Media\Audio\Wave Bank.xwb");
            SoundBank = new SoundBank(_audioEngine, @"Media\Audio\Sound Bank.xsb");

        }



        /// <summary>
        /// Needs Init to have created _audioEngine first.
        /// </summary>
        public void UpdateInput()
        {
            // Perform regular periodic sound engine maintenance.
            _audioEngine.Update();
        }
    }




}
