/*
 * Switches between story and play modes by swapping two UI groups, telling the message window the
 * mode and its visibility, and refreshing a label. Entering story mode force-stops every
 * PeakCharacterController in the scene. Entering play mode plays idle on the first controller
 * whose character is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ChangeButtonController : MonoBehaviour
{
    [SerializeField] private GameObject storyModeGroup;
    [SerializeField] private GameObject playModeGroup;

    [SerializeField] private MessageWindowController messageWindowController;

    [Header("表示切替用のテキスト")]
    [SerializeField] private TMP_Text modeLabelText;

    /// <summary>
    /// Starts in story mode, so the first toggle switches to play.
    /// </summary>
    private bool isStoryMode = true;
    public void ToggleMode()
    {
        isStoryMode = !isStoryMode;

        // UIグループの表示切替
        if (storyModeGroup != null && playModeGroup != null)
        {
            storyModeGroup.SetActive(isStoryMode);
            playModeGroup.SetActive(!isStoryMode);

            // モードをMessageWindowControllerに通知
            if (messageWindowController != null)
            {
                messageWindowController.SetMode(isStoryMode);
                messageWindowController.SetMessageWindowVisible(isStoryMode);
            }

            UpdateModeText();
        }

        // 全PeakCharacterControllerの取得
        var controllers = FindObjectsOfType<PeakCharacterController>();

        if (isStoryMode)
        {
            // ストーリーモードに切り替わったので全キャラクターを強制停止
            foreach (var controller in controllers)
            {
                controller.ForceStopFilling();
            }
        }
        else
        {
            // ストーリーモードキャラのSkeletonを取得
            var activeSkeleton = messageWindowController.GetActiveSkeleton();

            foreach (var controller in controllers)
            {
                // Only the first controller reporting an active character plays idle; the break
                // leaves the rest untouched.
                if (controller.IsMyCharacterActive())
                {
                    controller.PlayIdle();
                    break;
                }
            }
        }
    }
    private void UpdateModeText()
    {
        if (modeLabelText == null) return;

        // ストーリーモードとプレイモードの状態を直接チェック
        bool isStory = storyModeGroup != null && storyModeGroup.activeSelf;
        bool isPlay = playModeGroup != null && playModeGroup.activeSelf;

        if (isStory && !isPlay)
        {
            modeLabelText.text = "Story";
        }
        else if (!isStory && isPlay)
        {
            modeLabelText.text = "Play";
        }
        else
        {
            // どちらかがアクティブじゃない or 両方アクティブ → 空文字に
            modeLabelText.text = "";
        }

        Debug.Log($"[ChangeButton] 表示テキスト更新: {modeLabelText.text}");
    }
    void Start()
    {
        UpdateModeText();
    }
}
