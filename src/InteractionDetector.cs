/*
 * Sits on the player and turns 2D trigger contacts into map UI. Touching a GoArena-tagged trigger
 * opens the arena panel. Touching any other object that has InteractableObject shows the
 * interaction prompt and stores that object, so that leaving it hides the prompt again.
 */
using UnityEngine;

public class InteractionDetector : MonoBehaviour
{
    private InteractableObject currentObject;

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.gameObject.CompareTag("GoArena"))
        {
            // 先にnullチェックを行う
            if (MapUIManager.Instance != null)
            {
                Debug.Log("Player entered GoArena trigger -> Opening GoArena UI");
                MapUIManager.Instance.OpenGoArenaUI();
            }
        }
        else
        {
            // インタラクション可能なオブジェクトのみ反応させる
            if (other.TryGetComponent(out InteractableObject interactable))
            {
                currentObject = interactable;
                currentObject.ShowUI();
            }
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("GoArena") && MapUIManager.Instance != null)
        {
            Debug.Log("Player exited GoArena trigger -> Closing GoArena UI");

            // goArenaPanel が破棄されていないか nullチェック
            if (MapUIManager.Instance.goArenaPanel != null) 
            {
                MapUIManager.Instance.CloseGoArenaUI();
            }
            else
            {
                Debug.LogWarning("goArenaPanel is already destroyed or null. Skipping CloseGoArenaUI().");
            }
        }
        // カードのトリガー領域から出たらUIを隠す
        else if (currentObject != null && other.gameObject == currentObject.gameObject)
        {
            currentObject.HideUI();
            currentObject = null;
        }
    }
}
