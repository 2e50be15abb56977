/*
 * Plays a content Song through the static XNA media player, so looping, volume and state are
 * shared with anything else using that player. The isPlaying flag lets Start, Pause and Stop act
 * only from the matching state. IsPlaying clears the flag once the player reports Stopped, as
 * happens when a track ends. SeekTo restarts the track at a millisecond offset.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;

namespace EMMA.Desktop
{
	class DesktopVocalPlayer : MediaPlayer
	{
		bool isPlaying;
		Song track;

		public override bool Looping
		{
			set {
				Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating = value;
			}
			get {
				return Microsoft.Xna.Framework.Media.MediaPlayer.IsRepeating;
			}
		}

		public override float Volume
		{
			set {
				Microsoft.Xna.Framework.Media.MediaPlayer.Volume = value;
			}
		}

		public override int Duration {
			get {
				return (int)track.Duration.TotalMilliseconds;
			}
		}

		public override int CurrentPosition {
			get {
				return (int)Microsoft.Xna.Framework.Media.MediaPlayer.PlayPosition.TotalMilliseconds;
			}
		}

		/// <summary>
		/// Reading this property can change isPlaying, so a finished track reports false and Start
		/// can play it again.
		/// </summary>
		public override bool IsPlaying {
			get {
				if (Microsoft.Xna.Framework.Media.MediaPlayer.State == MediaState.Stopped) {
					this.isPlaying = false;
				}
				return this.isPlaying;
			}
		}

		public DesktopVocalPlayer (Game game, string file)
		{
			file = file.Substring (0, file.LastIndexOf ('.'));
			isPlaying = false;
			track = game.Content.Load<Song> (file);
		}

		public override void Start ()
		{
			if (!isPlaying) {
				Microsoft.Xna.Framework.Media.MediaPlayer.Play (track);
				isPlaying = true;
			}
		}

		public override void Pause ()
		{
			if (isPlaying) {
				Microsoft.Xna.Framework.Media.MediaPlayer.Pause ();
				isPlaying = false;
			}
		}

		public override void Resume ()
		{
			// Both conditions are required, so a track that has ended or was stopped stays
			// stopped.
			if (!isPlaying && Microsoft.Xna.Framework.Media.MediaPlayer.State == MediaState.Paused) {
				Microsoft.Xna.Framework.Media.MediaPlayer.Resume ();
				isPlaying = true;
			}
		}

		public override void Stop ()
		{
			if (isPlaying) {
				Microsoft.Xna.Framework.Media.MediaPlayer.Stop ();
				isPlaying = false;
			}
		}

		/// <summary>
		/// Stop runs only when the track is playing; playback then restarts at the offset. For
		/// example, 90500 starts the track at 1 min 30.5 s.
		/// </summary>
		public override void SeekTo (int position)
		{
			Stop ();
			Microsoft.Xna.Framework.Media.MediaPlayer.Play (track, new TimeSpan (0, 0, 0, 0, position));
			isPlaying = true;
		}

		/// <summary>
		/// The Song was loaded through the ContentManager, which keeps ownership of it.
		/// </summary>
		public override void Dispose ()
		{
			
		}
	}
}
