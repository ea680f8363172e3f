// Stand-in for XNA's XACT audio (Microsoft.Xna.Framework.Audio): the sound device is a plain stand-in and plays
// nothing. The engine file lists the variable names and the sound bank the cue names, one a line.
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public enum AudioStopOptions { AsAuthored, Immediate }

    public class AudioEngine
    {
        internal readonly HashSet<string> Variables;

        public AudioEngine(string settingsFile) { Variables = new HashSet<string>(ReadNames(settingsFile)); }

        internal static string[] ReadNames(string file)
        {
            List<string> names = new List<string>();
            foreach (string line in File.ReadAllLines(file.Replace('\\', '/')))
                if (line.Trim().Length > 0) names.Add(line.Trim());
            return names.ToArray();
        }

        public void Update() { }
    }

    public class WaveBank
    {
        public WaveBank(AudioEngine engine, string waveBankFile)
        {
            if (!File.Exists(waveBankFile.Replace('\\', '/'))) throw new FileNotFoundException(waveBankFile);
        }
    }

    public class SoundBank
    {
        readonly AudioEngine _engine;
        readonly HashSet<string> _cues;

        public SoundBank(AudioEngine engine, string soundBankFile)
        {
            _engine = engine;
            _cues = new HashSet<string>(AudioEngine.ReadNames(soundBankFile));
        }

        public Cue GetCue(string name)
        {
            if (!_cues.Contains(name)) throw new InvalidOperationException("no cue named " + name);
            return new Cue(_engine);
        }
    }

    public class Cue
    {
        readonly AudioEngine _engine;
        bool _playing, _paused;

        internal Cue(AudioEngine engine) { _engine = engine; }

        public bool IsPlaying { get { return _playing; } }
        public bool IsPaused { get { return _paused; } }

        /// <summary>
        /// Play, Stop, Pause and Resume only set flags and make no sound, unlike XNA's cues, which
        /// drive playback; Stop also ignores its option.
        /// </summary>
        public void Play() { _playing = true; _paused = false; }
        public void Stop(AudioStopOptions options) { _playing = false; _paused = false; }
        public void Pause() { if (_playing) { _playing = false; _paused = true; } }
        public void Resume() { if (_paused) { _playing = true; _paused = false; } }

        public void SetVariable(string name, float value)
        {
            // The value is dropped here, whereas XNA sets it on the cue.
            if (!_engine.Variables.Contains(name)) throw new InvalidOperationException("no variable named " + name);
        }
    }
}
