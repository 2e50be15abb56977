namespace EMMA
{
    /// <summary>
    /// A player for one sound file, implemented per platform (Desktop.DesktopMediaPlayer for
    /// music, Desktop.DesktopVocalPlayer for voice messages). Times are in milliseconds.
    /// </summary>
    abstract class MediaPlayer
    {
        public abstract bool Looping { get; set; }
        public abstract bool IsPlaying { get; }
        public abstract float Volume { set; }
        public abstract int Duration { get; }
        public abstract int CurrentPosition { get; }

        public abstract void Start();
        public abstract void Stop();
        public abstract void Pause();
        public abstract void Resume();
        public abstract void SeekTo(int position);
        public abstract void Dispose();
    }
}
