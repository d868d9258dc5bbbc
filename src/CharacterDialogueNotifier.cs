/*
 * Each time this object is enabled, it hands its dialogue asset to the message window, so
 * activating a character swaps the dialogue in use. If a reference is missing, it only logs a
 * warning.
 */
using UnityEngine;

public class CharacterDialogueNotifier : MonoBehaviour
{
    [SerializeField] private DialogueScriptableObject dialogueData;
    [SerializeField] private MessageWindowController messageWindowController;

    void OnEnable()
    {
        // nullチェック
        if (messageWindowController != null && dialogueData != null)
        {
            messageWindowController.SetDialogueData(dialogueData);
        }
        else
        {
            Debug.LogWarning($"[CharacterDialogueNotifier] Missing references on {gameObject.name}. Check dialogueData or messageWindowController.");
        }

    }
}
