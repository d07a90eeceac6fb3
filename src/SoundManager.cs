/*
 * Plays one-shot sound effects through a single AudioSource. A static instance set in Awake lets
 * other scripts call the named Play methods, and each of them forwards its clip to PlaySound.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    public static SoundManager instance;

    [Header("Audio Source")]
    public AudioSource sfxSource;  // 1 Audio source for all sounds

    [Header("Game Sounds")]
    public AudioClip buttonOff;
    public AudioClip click;
    public AudioClip newRound;
    public AudioClip second;
    public AudioClip spinner;
    public AudioClip win;

    /// <summary>
    /// The first SoundManager to wake becomes instance; any later one destroys its whole
    /// GameObject, so only one stays reachable.
    /// </summary>
    void Awake()
    {
        if (instance == null)
            instance = this;
        else
            Destroy(gameObject);
    }   

    /// <summary>
    /// PlayOneShot lets clips overlap on the same source; a null clip or source is logged as an
    /// error and nothing is played.
    /// </summary>
    public void PlaySound(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
        {
            sfxSource.PlayOneShot(clip);
        }
        else
        {
            Debug.LogError("AudioSource ya Clip missing!");
        }
    }


    /*****************************************************SOUND*************************************************************************/

    public void PlayButtonOff()
    {
        PlaySound(buttonOff);
    }

    public void PlayClick()
    {
        PlaySound(click);
    }

    public void PlayNewRound()
    {
        PlaySound(newRound);
    }

    public void PlaySecond()
    {
        PlaySound(second);
    }

    public void PlaySpinner()
    {
        PlaySound(spinner);
    }

    public void PlayWin()
    {
        PlaySound(win);
    }
}
