using UnityEngine;

/// <summary>
/// The game scene's sound player. Each sound plays its own clip once through the AudioSource.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class SFXController : MonoBehaviour
{
    public AudioClip launchClip;
    public AudioClip explodeClip;
    public AudioClip fakeClip;
    public AudioClip breakDamageClip;
    public AudioClip bonusClip;
    public AudioClip continueClip;

    private static SFXController m_instance;

    private AudioSource m_audioSource;

    /// <summary>
    /// The live instance, or null when there is none (a destroyed one compares equal to null).
    /// </summary>
    public static SFXController GetInstance()
    {
        return m_instance;
    }

    private void Start()
    {
        m_audioSource = GetComponent<AudioSource>();
        m_instance = this;
    }

    public void PlayLaunch(float volume)
    {
        m_audioSource.PlayOneShot(launchClip, volume);
    }

    public void PlayExplode(float volume)
    {
        m_audioSource.PlayOneShot(explodeClip, volume);
    }

    public void PlayFake(float volume)
    {
        m_audioSource.PlayOneShot(fakeClip, volume);
    }

    public void PlayBreakDamage(float volume)
    {
        m_audioSource.PlayOneShot(breakDamageClip, volume);
    }

    public void PlayBonus()
    {
        m_audioSource.PlayOneShot(bonusClip);
    }

    public void PlayContinue()
    {
        m_audioSource.PlayOneShot(continueClip);
    }
}
