/*
 * Marks an object the player can interact with. ShowUI and HideUI just switch MapUIManager's
 * interaction panel, and HideUI skips when that manager is already gone.
 */
using UnityEngine;

public class InteractableObject : MonoBehaviour
{
    // プレイヤーが範囲内に入ったら表示
    public void ShowUI()
    {
        MapUIManager.Instance.SetInteractionUI(true);
    }

    // プレイヤーが範囲外（ゲームオブジェクトが破棄される）になったら非表示
    public void HideUI()
    {
        if (MapUIManager.Instance == null)
        {
            Debug.LogWarning("HideUI() called, but MapUIManager.Instance is null! Skipping.");
            return;
        }

        MapUIManager.Instance.SetInteractionUI(false);
    }
}
