/*
 * Keeps two AudioSources on the singleton's object: one for overlapping sound effects and one that
 * loops music. Awake creates both, so the play and mute methods need Awake to have run.
 */
using UnityEngine;

namespace Five
{
    /// <summary>Plays sound effects through one AudioSource and looping music through another.</summary>
    public class AudioManager : Singleton<AudioManager>
    {
        private AudioSource sfxSource;
        private AudioSource musicSource;

        protected override void Awake()
        {
            base.Awake();
            // A duplicate instance stops here and never creates sources.
            if (Instance != this) return;

            sfxSource = gameObject.AddComponent<AudioSource>();
            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
        }

        public void Play(AudioClip clip)
        {
            Play(clip, 1f);
        }

        public void Play(AudioClip clip, float volume)
        {
            if (clip == null) return;
            // PlayOneShot lets effects overlap instead of cutting one another off.
            sfxSource.PlayOneShot(clip, volume);
        }

        public void PlayMusic(AudioClip clip)
        {
            if (clip == null) return;
            // Asking again for the clip that is playing leaves it running; any other clip, or one
            // that is stopped, starts from the beginning.
            if (musicSource.clip == clip && musicSource.isPlaying) return;
            musicSource.clip = clip;
            musicSource.Play();
        }

        /// <summary>
        /// Muting silences a source without stopping it, so music that is unmuted carries on from
        /// its current point.
        /// </summary>
        public void MuteMusic() { musicSource.mute = true; }
        public void UnmuteMusic() { musicSource.mute = false; }
        public void MuteSFX() { sfxSource.mute = true; }
        public void UnmuteSFX() { sfxSource.mute = false; }
    }
}
