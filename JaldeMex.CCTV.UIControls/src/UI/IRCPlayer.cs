using System;

namespace JaldeMex.CCTV.UI
{
    /// <summary>
    /// Playback control of a player.
    /// </summary>
    public interface IRCPlayer
    {
        bool CanAdjustSpeed { get; }
        bool CanSetPosition { get; }
        DateTime StartTimeUtc { get; }
        DateTime EndTimeUtc { get; }
        bool IsPausable { get; }
        bool IsPaused { get; }
        double MaxSpeed { get; }
        double MinSpeed { get; }
        double Speed { get; set; }
        DateTime UtcPosition { get; set; }
        void Play();
        void Pause();
        void Resume();
        void Stop();
        void StepOneFrameForward();
        void StepOneIFrameBackward();
        event EventHandler RangeChanged;
        event SyncPlaybackHandler PlaybackNotifications;
    }

    /// <summary>
    /// A player that tells when it has something to play.
    /// </summary>
    public interface IRCPlayerControl : IRCPlayer
    {
        bool IsPlayable { get; }
        event EventHandler PlayableChanged;
    }

    /// <summary>
    /// Controls a set of players.
    /// </summary>
    public interface IRCPlayController
    {
        void AddControl(IRCPlayerControl control);
        void RemoveControl(IRCPlayerControl control);
    }
}
