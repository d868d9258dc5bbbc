/*
 * Instantiates the AudioManager prefab in Awake when no AudioManager instance exists yet.
 */
using UnityEngine;

public class AudioManagerLoader : MonoBehaviour
{
    [SerializeField] private GameObject audioManagerPrefab;

    private void Awake()
    {
        if (AudioManager.Instance == null)
        {
            Instantiate(audioManagerPrefab);
        }
    }
}
