/*
 * Keeps a single current MusicTrackInstance: PlayMusic ignores the track already playing,
 * otherwise fades out the current one over the default second and spawns a new GameObject whose
 * MusicTrackInstance gets the requested track.
 */
using UnityEngine;
using UnityEngine.Audio;
using MelbeTiaGames.Tools;

/// <summary>
/// MusicManager coordinates Music playback.
/// </summary>
public class MusicManager : Singleton<MusicManager>
{
    private MusicTrackInstance currentMusic;

    public bool IsPlayingTrack(MusicTrack track)
    {
        return this.currentMusic != null && this.currentMusic.MusicTrack == track;
    }

    public void PlayMusic(MusicTrack musicTrack)
    {
        if (this.IsPlayingTrack(musicTrack))
        {
            return;
        }

        this.StopMusic();

        // Create a MusicTrackInstance and load it with the track.
        GameObject go = new GameObject("MUS_" + musicTrack.name);
        MusicTrackInstance track = go.AddComponent<MusicTrackInstance>();
        track.MusicTrack = musicTrack;

        this.currentMusic = track;
    }

    public void StopMusic(float fadeOutDuration = 1f)
    {
        if (this.currentMusic != null)
        {
            this.currentMusic.Stop(fadeOutDuration);
            // Cleared at once, so a track still fading no longer counts as playing and may be
            // requested again.
            this.currentMusic = null;
        }
    }
}
