/*
 * Holds no playback code itself: whatever assigns the Action fields does the actual playing, and
 * Init, Play, Pause, Seek, Stop and ShowControls only forward to them. Status flows back through
 * PlaybackStatusChanged and Finished, which raise the public events.
 */
using System;
using Xamarin.Forms;

namespace Com.BribeRa.LiveMeetings.Core.Controls
{
  public class VideoPlayer : View
  {
    public static readonly BindableProperty UrlSourceProperty = BindableProperty.Create("UrlSource", typeof(string), typeof(VideoPlayer), "");
    public Action<double> InitAction;
    public Action PlayAction;
    public Action PauseAction;
    public Action<double> SeekAction;
    public Action StopAction;
    public Action<bool> ShowControlsAction;
    public bool IsPlaying { get; set; } = false;
    public string UrlSource
    {
      get => (string)GetValue(UrlSourceProperty);
      set => SetValue(UrlSourceProperty, value);
    }

    public event EventHandler<double> PlaybackStarted;
    public event EventHandler<double> PlaybackPaused;
    public event EventHandler PlaybackFinished;

    public VideoPlayer()
    {
    }

    public void Init(double currentTime = 0)
    {
      // Seconds are rounded to three decimals and scaled to milliseconds, e.g. 12.34567 becomes
      // 12.346 then about 12346.
      InitAction?.Invoke(Math.Round(currentTime, 3) * 1000);
    }

    public void Play()
    {
      // IsPlaying is kept here, not read from the player; Play while already marked playing is
      // ignored, and nothing changes while PlayAction is null.
      if (PlayAction != null && !IsPlaying)
      {
        IsPlaying = true;
        PlayAction.Invoke();
      }
    }


    public void Pause()
    {
      if (PauseAction != null)
      {
        IsPlaying = false;
        PauseAction.Invoke();
      }
    }

    public void Stop()
    {
      if (StopAction != null)
      {
        IsPlaying = false;
        StopAction.Invoke();
      }
    }

    public void Seek(double currentTime)
    {
      SeekAction?.Invoke(Math.Round(currentTime, 3) * 1000);
    }

    public void ShowControls(bool show)
    {
      ShowControlsAction?.Invoke(show);
    }

    public void PlaybackStatusChanged(bool isPlaying, double playbackTime)
    {
      // isPlaying chooses the event; if that event has no handlers, nothing is raised.
      if (PlaybackStarted != null && isPlaying)
        PlaybackStarted.Invoke(this, playbackTime);
      else if (PlaybackPaused != null && !isPlaying)
        PlaybackPaused.Invoke(this, playbackTime);
    }

    public void Finished()
    {
      PlaybackFinished?.Invoke(this, new EventArgs());
    }
  }
}
