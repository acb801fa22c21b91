/*
 * A single audio player kept across scene loads, with one source for music and one for sound
 * effects. The button sound plays through the same effect source as any other clip.
 */
using UnityEngine;
using TeltaNix.Utils;

namespace TeltaNix.Audio
{
    public class AudioPlayer : Singleton<AudioPlayer>
    {
        public AudioSource musicSource;

        public AudioSource sfxSource;

        public AudioClip buttonClip;

        protected override void Awake()
        {
            base.Awake();

            DontDestroyOnLoad(gameObject);
        }

        public void PlayMusic()
        {
            musicSource.Play();
        }

        /// <summary>
        /// PlayOneShot lets the button clip overlap sounds already playing on the effect source.
        /// </summary>
        public void PlaySFX(float volume)
        {
            PlaySFX(buttonClip, volume);
        }

        public void PlaySFX(AudioClip clip, float volume)
        {
            sfxSource.PlayOneShot(clip, volume);
        }
    }
}
