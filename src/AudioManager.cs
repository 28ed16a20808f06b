/*
 * Plays a random stone clip through the AudioSource cached from this object at Start.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{

    public AudioClip[] stoneSounds;
    AudioSource audioSource;
    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    public void PlayStoneSound()
    {
        audioSource.Stop();
        // Integer Random.Range excludes its maximum, so every index stays inside the clip array.
        audioSource.clip = stoneSounds[Random.Range(0, stoneSounds.Length)];
        audioSource.Play();
    }

}
