using System;
using Microsoft.Xna.Framework.Content;

namespace EMMA
{
    /// <summary>
    /// Plays the music tracks "music/{id}-{part}" in a loop, one at a time. Change(Stop) stops,
    /// Change(Evolve) moves the current track on to its next part; nothing plays while
    /// Configuration.Music is off, but the track asked for is remembered.
    /// </summary>
    class MusicManager
    {
        public const int Stop = -1;
        public const int Evolve = -2;

        private TheGame game;
        private MediaPlayer player;
        private int part;

        public int Current { get; private set; }

        public MusicManager(TheGame game)
        {
            this.game = game;
            Current = Stop;
        }

        public int Change(int id)
        {
            if (id == Evolve)
            {
                if (Current >= 0 && Configuration.Music && play(Current, part + 1))
                    part++;
                return Current;
            }
            if (id == Current && player != null && player.IsPlaying)
                return Current;

            HardStop();
            Current = id;
            part = 1;
            if (id >= 0 && Configuration.Music)
                play(id, part);
            else if (id == Stop)
                Console.WriteLine("Music: stopped");
            return Current;
        }

        private bool play(int id, int part)
        {
            MediaPlayer next;
            try
            {
                next = new Desktop.DesktopMediaPlayer(game, $"music/{id}-{part}.wav");
            }
            catch (ContentLoadException)
            {
                return false;
            }
            HardStop();
            player = next;
            player.Looping = true;
            player.Start();
            Console.WriteLine($"Music: playing track {id}, part {part}");
            return true;
        }

        public void HardStop()
        {
            if (player != null)
            {
                player.Stop();
                player.Dispose();
                player = null;
            }
        }
    }
}
