/*
 * Keeps the first instance alive across scene loads and destroys any later copy when it wakes.
 */
using UnityEngine;

public class PersistentAudioObject : MonoBehaviour
{
    private static PersistentAudioObject instance;

    void Awake()
    {
        
        if (instance == null)
        {
            instance = this;
        }

        if (instance != null && instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }
}
