/*
 * Plays a content sound effect through one SoundEffectInstance behind the MediaPlayer interface.
 * The content name is the file name without its extension, and the duration is read at load. The
 * playing flag follows Start, Stop, Pause and Resume, and IsPlaying also checks the instance
 * state. CurrentPosition returns 0 and SeekTo does nothing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;

namespace EMMA.Desktop
{
	class DesktopMediaPlayer : MediaPlayer
	{
		SoundEffectInstance song;
		bool playing;
		int duration;

		public override bool Looping
		{
			set {
				song.IsLooped = value;
			}
			get {
				return song.IsLooped;
			}
		}

		public override bool IsPlaying {
			get {
				// A sound that doesn't loop stops on its own at its end.
				return playing && song.State != SoundState.Stopped;
			}
		}

		public override float Volume {
			set {
				song.Volume = value;
			}
		}

		public DesktopMediaPlayer (Game game, string file)
		{
			// For example, "music/theme.ogg" becomes "music/theme". A name with no '.' makes
			// LastIndexOf return -1, and Substring throws.
			file = file.Substring (0, file.LastIndexOf ('.'));
			SoundEffect loaded = game.Content.Load<SoundEffect>(file);
			song = loaded.CreateInstance ();
			duration = (int)loaded.Duration.TotalMilliseconds;
		}

		public override void Start ()
		{
			song.Play ();
			playing = true;
		}

		public override void Stop()
		{
			song.Stop ();
			playing = false;
		}

		public override void Pause ()
		{
			song.Pause ();
			playing = false;
		}

		public override void Resume ()
		{
			// A paused sound continues from where it was; any other state starts the sound from
			// the beginning.
			if (song.State == SoundState.Paused) {
				song.Resume ();
			} else {
				Start ();
			}
			playing = true;
		}

		public override int Duration {
			get {
				return duration;
			}
		}

		public override int CurrentPosition {
			get {
				return 0;
			}
		}

		public override void SeekTo (int position)
		{
		}

		public override void Dispose ()
		{
			song.Dispose ();
		}
	}
}
