/*
 * Drives a dialogue window by walking a DialogueScriptableObject character by character and line
 * by line: each line's localized text is shown, its voice clip played, and motion, facial and lip
 * sync animations set on tracks 0, 1 and 2 of the first active Spine skeleton. SetDialogueData
 * resets the position and shows the first line; clicks in Update, the auto-play coroutine and
 * AdvanceDialogue then move forward, skipping characters with no lines. The shared position is
 * currentCharacterIndex and currentLineIndex, and reaching the end leaves currentCharacterIndex
 * equal to the number of characters. Input can be gated with SetInputEnabled or one frame skipped
 * with SuppressNextClick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Spine.Unity;
using Spine;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MessageWindowController : MonoBehaviour
{


    [SerializeField] private TextMeshProUGUI messageText;
    [SerializeField] private TextMeshProUGUI characterNameText;
    [SerializeField] private GameObject messageWindow;

    /// <summary>
    /// Searched in list order by GetActiveSkeleton; the first one whose GameObject is active in the
    /// hierarchy receives all animation calls.
    /// </summary>
    [SerializeField] private List<SkeletonAnimation> skeletonAnimations = new List<SkeletonAnimation>(); // 複数のSkeletonを保持

    private DialogueScriptableObject dialogueData;
    /// <summary>
    /// Index into dialogueData.characterDialogues; equals its Count once every line has been shown.
    /// </summary>
    private int currentCharacterIndex;
    /// <summary>
    /// Index into the current character's lines, reset to 0 whenever the character changes.
    /// </summary>
    private int currentLineIndex;

    public void SetDialogueData(DialogueScriptableObject newDialogueData)
    {
        if (newDialogueData == null)
        {
            Debug.LogError("[MessageWindowController] 設定するDialogueDataがnullです！");
            return;
        }

        // UIのnullチェックを追加し、もしnullなら一旦Awakeでの初期化を徹底してくださいってログを出しておく
        if (characterNameText == null || messageText == null || messageWindow == null)
        {
            Debug.LogError("[MessageWindowController] UI要素が未設定です！SetDialogueDataの前にAwakeで設定しておいてください");
            return;
        }
        // Stored only after both checks pass; the indices are then reset so any earlier position
        // is discarded, and the first line is shown at once.
        dialogueData = newDialogueData;

        currentCharacterIndex = 0;
        currentLineIndex = 0;

        ShowDialogue();
    }
    /// <summary>
    /// Runs in the editor when the component is loaded or changed in the Inspector, so missing
    /// references are reported before play mode.
    /// </summary>
    private void OnValidate()
    {
        // UI要素が未設定な場合、Inspectorで警告
        if (messageText == null)
        {
            Debug.LogWarning("[MessageWindowController] MessageTextが設定されていません", this);
        }
        if (characterNameText == null)
        {
            Debug.LogWarning("[MessageWindowController] CharacterNameTextが設定されていません", this);
        }
        if (messageWindow == null)
        {
            Debug.LogWarning("[MessageWindowController] MessageWindowが設定されていません", this);
        }
    }
    void Start()
    {
        // 安全ガード　これでメッセージウィンドウが非アクティブならIdle再生して終了
        if (!Application.isPlaying) return;

        // A hidden window means no dialogue is shown; the first PeakCharacterController found is
        // put into idle only if its character is active.
        if (messageWindow != null && !messageWindow.activeSelf)
        {
            var mainChar = FindObjectOfType<PeakCharacterController>();
            if (mainChar != null && mainChar.IsMyCharacterActive())
            {
                mainChar.PlayIdle();
            }
            return;
        }

        var skeletonAnim = GetActiveSkeleton();
        if (skeletonAnim != null)
        {
            Debug.Log($"=== 利用可能なSpineアニメーション一覧 ({skeletonAnim.name}) ===");
            foreach (var anim in skeletonAnim.Skeleton.Data.Animations)
            {
                Debug.Log($"▶ {anim.Name}");
            }
        }
        else
        {
            Debug.LogWarning("[Start] アクティブなSkeletonAnimationが見つかりません。");
        }
        // If SetDialogueData has not been called yet, ShowDialogue logs an error and hides the
        // window.
        ShowDialogue();

    }
    /// <summary>
    /// Plays a named animation on any track of the active skeleton without the mix time, speed and
    /// loop range that SetCharacterAnimation applies; unknown names are logged and ignored rather
    /// than passed to Spine.
    /// </summary>
    public void PlayModeAnimationTrack(int trackIndex, string animationName, bool loop = true)
    {
        var skeleton = GetActiveSkeleton();
        if (skeleton == null)
        {
            Debug.LogWarning($"[PlayModeAnimationTrack] Skeletonが見つかりません。Track {trackIndex}");
            return;
        }

        if (skeleton.Skeleton.Data.FindAnimation(animationName) == null)
        {
            Debug.LogWarning($"[PlayModeAnimationTrack] アニメーション '{animationName}' は存在しません。Track {trackIndex}");
            return;
        }

        // 指定したトラックにアニメーションを設定
        skeleton.AnimationState.SetAnimation(trackIndex, animationName, loop);

    }
    /// <summary>
    /// The input gate is checked first, then a pending suppression is consumed: it is cleared on
    /// the first enabled frame after it was set, and that frame's input is ignored whether or not a
    /// click happened.
    /// </summary>
    void Update() // プレイヤーがクリックしたら時間送り更新　
    {



        if (!isInputEnabled)
        {
            return;
        }
        if (suppressNextClick)
        {
            suppressNextClick = false;
            return;
        }
        if (Input.GetMouseButtonDown(0))
        {
            // UI上でのクリック判定
            var pointerData = new PointerEventData(EventSystem.current)
            {
                position = Input.mousePosition
            };

            var results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pointerData, results);

            // クリックしたUI要素がChangeButtonかMessageWindowかを確認
            bool isMessageWindowClicked = false;
            bool isChangeButtonClicked = false;

            // A hit on the change button or any of its children ends the scan at once, so the
            // button wins even when the window was hit too.
            foreach (var result in results)
            {
                // ChangeButtonのクリック判定を最優先
                if (result.gameObject == changeButton ||
                    (changeButton != null && result.gameObject.transform.IsChildOf(changeButton.transform)))
                {
                    isChangeButtonClicked = true;
                    break;
                }

                // MessageWindowのクリック判定
                if (result.gameObject == messageWindow ||
                    messageWindow.transform.IsChildOf(result.gameObject.transform) ||
                    result.gameObject.transform.IsChildOf(messageWindow.transform))
                {
                    isMessageWindowClicked = true;
                }
            }

            // ChangeButtonがクリックされた場合は処理を行わない
            if (isChangeButtonClicked)
            {
                // Setting suppression here makes the following enabled frame ignore input as well.
                suppressNextClick = true;
                return; // Button上でのクリックは処理を行わない
            }

            // MessageWindowがクリックされた場合は次の台詞があるときだけ進める
            if (isMessageWindowClicked && results.Count > 0)
            {
                if (HasNextDialogue())
                {
                    AdvanceDialogue();
                }

                return;
            }
            // UI上でのクリックでない場合はスキップを実行
            else if (results.Count == 0)
            {
                // A click on empty space advances without the HasNextDialogue check; at the end
                // AdvanceDialogue only logs a warning.
                AdvanceDialogue();
            }
        }
    }
    /// <summary>
    /// Lets other click handlers keep the same click from advancing the dialogue, since the flag is
    /// consumed on the next enabled Update.
    /// </summary>
    public void SuppressNextClick()
    {
        suppressNextClick = true;
        Debug.Log("SuppressNextClick() 呼び出し：次のクリックがスキップされます");
    }
    /// <summary>
    /// Renders the line at the current indices; callers must keep currentCharacterIndex below the
    /// character count, since it indexes the list directly.
    /// </summary>
    private void ShowDialogue()
    {
        if (dialogueData == null || dialogueData.characterDialogues.Count == 0)
        {
            Debug.LogError("[MessageWindowController] dialogueData が null または空です！");
            messageWindow.SetActive(false);
            return;
        }

        var currentCharacter = dialogueData.characterDialogues[currentCharacterIndex];
        // A character with no lines hands off to AdvanceDialogue, which moves to the next
        // character that has lines and calls back here.
        if (currentCharacter.lines.Count == 0) { AdvanceDialogue(); return; } // 台詞の無いキャラクターは飛ばす
        var currentLine = currentCharacter.lines[currentLineIndex];

        // UI更新
        characterNameText.text = currentCharacter.character ?? "???";
        // The line's textKey is resolved through LanguageManager, so the displayed text follows
        // the current language.
        string dialogueText = LanguageManager.Instance.GetDialogue(currentLine.textKey);
        // 1. 改行のエスケープを実際の改行に変換
        dialogueText = dialogueText.Replace("\\n", "\n");

        // 2. 角括弧を除去
        dialogueText = dialogueText.TrimStart('[').TrimEnd(']');

        // 3. TMP_Text に反映
        messageText.text = dialogueText;


        // Voice再生
        dialogueData.PlayVoice(currentLine.voiceClip);


        // アニメーション再生
        SetCharacterAnimation(currentLine.facialAnimation, 1, currentLine.loopFacial, currentLine.facialTransitionDuration, 1f, currentLine.facialLoopStart, currentLine.facialLoopEnd);
        // Track 1 carries the facial animation at fixed speed 1, track 0 the motion and track 2
        // the lip sync; the lip sync reuses the motion's transition time and speed and plays its
        // full length because its range is 0 to 0.
        SetCharacterAnimation(currentLine.motionAnimation, 0, currentLine.loopMotion, currentLine.motionTransitionDuration, currentLine.animationSpeed, currentLine.motionLoopStart, currentLine.motionLoopEnd);
        SetCharacterAnimation(currentLine.lipSyncAnimation, 2, currentLine.loopLipSync, currentLine.motionTransitionDuration, currentLine.animationSpeed, 0f, 0f);
    }

    /// <summary>
    /// Moves to the next line, or to the first line of the next character that has lines, and shows
    /// it. With line counts 2, 0, 1 at position (0,1): the first character is exhausted, character
    /// 1 has no lines so the loop passes over it, and display resumes at (2,0).
    /// </summary>
    private void AdvanceDialogue()
    {
        if (dialogueData == null)
        {
            return;
        }
        while (currentCharacterIndex < dialogueData.characterDialogues.Count)
        {
            var currentCharacter = dialogueData.characterDialogues[currentCharacterIndex];

            if (currentLineIndex < currentCharacter.lines.Count - 1)
            {
                currentLineIndex++;
                break;
            }
            else
            {
                currentLineIndex = 0;
                currentCharacterIndex++;

                if (currentCharacterIndex >= dialogueData.characterDialogues.Count)
                    break;

                // 次のキャラクターが台詞を持っていれば表示、持っていなければスキップ
                var nextCharacter = dialogueData.characterDialogues[currentCharacterIndex];
                if (nextCharacter.lines != null && nextCharacter.lines.Count > 0)
                    break;
            }
        }

        // Past the last character the indices stay at the end and nothing is redrawn, so the final
        // line remains on screen; HasNextDialogue and the auto-play coroutine check for this
        // state.
        if (currentCharacterIndex >= dialogueData.characterDialogues.Count)
        {
            Debug.LogWarning("[MessageWindowController] すべてのキャラクターの台詞が終了しました。");
            return;
        }

        ShowDialogue();
    }

    /// <summary>
    /// Starts an animation on one track of the active skeleton with a crossfade from whatever that
    /// track was playing, a playback speed and an optional sub-range; a missing skeleton, an empty
    /// name or an unknown name is logged and skipped.
    /// </summary>
    private void SetCharacterAnimation(string animationName, int trackIndex, bool loop, float transitionDuration, float speed = 1f, float loopStart = 0f, float loopEnd = 0f)
    {
        var skeleton = GetActiveSkeleton(); // Skeletonが null の場合 → Animation に直接アクセスできない
        if (skeleton == null || string.IsNullOrEmpty(animationName))
        {
            Debug.LogWarning($"[SetCharacterAnimation] Skeletonがnullかアニメーション名が空: {animationName}");
            return;
        }
        if (skeleton.Skeleton.Data.FindAnimation(animationName) == null)
        {
            Debug.LogWarning($"[SetCharacterAnimation] アニメーション '{animationName}' は存在しません。対象: {skeleton.name}");
            return;
        }

        var state = skeleton.AnimationState;
        var currentAnim = state.GetCurrent(trackIndex)?.Animation;
        // The mix duration is written into the AnimationStateData taken from the
        // SkeletonDataAsset, so it stays set there for later transitions between the same pair of
        // animations.
        var stateData = skeleton.SkeletonDataAsset.GetAnimationStateData();
        if (currentAnim != null && !string.IsNullOrEmpty(currentAnim.Name)) // currentAnim.Name を使えるのはcurrentAnimがnullでないとき
        {
            stateData.SetMix(currentAnim.Name, animationName, transitionDuration);
        }

        var trackEntry = state.SetAnimation(trackIndex, animationName, loop);
        if (trackEntry != null)
        {
            trackEntry.TimeScale = speed;

            // AnimationStart and AnimationEnd bound the part that plays or loops; a loopEnd of 0
            // or less means the full duration, so loopStart 0.5 with loopEnd 0 on a 2 second
            // animation plays from 0.5 to 2 seconds.
            trackEntry.AnimationStart = loopStart;
            trackEntry.AnimationEnd = loopEnd > 0 ? loopEnd : trackEntry.Animation.Duration;
        }
    }

    /// <summary>
    /// Returns the first listed skeleton that is not null and active in the hierarchy, so list
    /// order decides which character is driven when several are active; returns null with a warning
    /// when none is.
    /// </summary>
    public SkeletonAnimation GetActiveSkeleton()
    {
        foreach (var skeleton in skeletonAnimations)
        {
            if (skeleton != null && skeleton.gameObject.activeInHierarchy)
            {
                return skeleton;
            }
        }
        Debug.LogWarning($"[MessageWindowController] アクティブなSkeletonAnimationが見つかりませんでした。");
        return null;
    }

    /// <summary>
    /// Auto-play state; autoCoroutine holds the running coroutine so it can be stopped when auto
    /// mode is turned off.
    /// </summary>
    private bool isAutoMode = false;
    private Coroutine autoCoroutine;

    /// <summary>
    /// Each call flips auto mode; turning it on starts a new coroutine, turning it off stops the
    /// stored one.
    /// </summary>
    public void ToggleAutoMode()
    {
        isAutoMode = !isAutoMode;

        if (isAutoMode)
        {
            autoCoroutine = StartCoroutine(AutoPlayCoroutine());
        }
        else
        {
            if (autoCoroutine != null)
                StopCoroutine(autoCoroutine);
        }
    }

    /// <summary>
    /// The first advance comes 2 seconds after starting; once the position passes the last
    /// character the loop clears auto mode and ends, so the next toggle turns auto mode on again.
    /// </summary>
    private IEnumerator AutoPlayCoroutine()
    {
        while (isAutoMode)
        {
            yield return new WaitForSeconds(2f); // 自動送り間隔（秒）

            AdvanceDialogue();

            // 最後の台詞に到達したら自動停止
            if (dialogueData != null && currentCharacterIndex >= dialogueData.characterDialogues.Count)
            {

                isAutoMode = false;
                break;
            }
        }
    }

    /// <summary>
    /// Set by SuppressNextClick or a change button click, and cleared by Update.
    /// </summary>
    private bool suppressNextClick = false;

    // これを HideButton に接続
    bool isWindowVisible = true;

    /// <summary>
    /// The flag flips before the null check, so it changes even when the window is missing;
    /// SetMessageWindowVisible and ShowDialogue hiding the window do not update it, so it reflects
    /// only this method's own toggles.
    /// </summary>
    public void ToggleWindowVisibility()
    {
        Debug.Log("[HideButton] ToggleWindowVisibility called");

        isWindowVisible = !isWindowVisible;

        if (messageWindow == null)
        {
            Debug.LogError("[HideButton] messageWindow が null です！");
            return;
        }

        Debug.Log($"[HideButton] messageWindow.SetActive({isWindowVisible}) を実行");
        messageWindow.SetActive(isWindowVisible);
    }
    /// <summary>
    /// Same checks and effect as PlayModeAnimationTrack, with track 0 as the default and no mix
    /// duration set here.
    /// </summary>
    public void PlaySpineAnimation(string animationName, int trackIndex = 0, bool loop = true)
    {
        var skeleton = GetActiveSkeleton(); // アクティブなSkeletonのみ取得

        if (skeleton == null)
        {
            Debug.LogWarning("[PlaySpineAnimation] アクティブなSkeletonが見つかりません。");
            return;
        }

        if (skeleton.Skeleton.Data.FindAnimation(animationName) == null)
        {
            Debug.LogWarning($"[PlaySpineAnimation] アニメーション '{animationName}' は存在しません。");
            return;
        }

        skeleton.AnimationState.SetAnimation(trackIndex, animationName, loop);
    }
    /// <summary>
    /// Shows or hides the window directly; ignored when the window reference is missing.
    /// </summary>
    public void SetMessageWindowVisible(bool visible)
    {
        if (messageWindow != null)
        {
            messageWindow.SetActive(visible);
        }
    }

    /// <summary>
    /// The first set whose characterKey exactly equals the active skeleton's GameObject name wins;
    /// null entries are passed over.
    /// </summary>
    [SerializeField] private List<CharacterAnimationSet> characterAnimationSets;
    /// <summary>
    /// Returns null when no skeleton is active or no set matches, the latter with a warning.
    /// </summary>
    public CharacterAnimationSet GetCurrentCharacterAnimationSet()
    {
        var skeleton = GetActiveSkeleton();
        if (skeleton == null) return null;

        string active = skeleton.name;
        foreach (var set in characterAnimationSets)
        {
            if (set != null && set.characterKey == active)
            {
                return set;
            }
        }

        Debug.LogWarning($"[MessageWindowController] '{active}' に対応するアニメーションセットが見つかりませんでした。");
        return null;
    }
    /// <summary>
    /// Disabling input makes Update return before anything else, so a pending suppression stays set
    /// until input is enabled again.
    /// </summary>
    public void SetInputEnabled(bool enabled)
    {
        isInputEnabled = enabled;
    }

    private bool isInputEnabled = true;

    /// <summary>
    /// Walks the same path as AdvanceDialogue on copies of the indices without changing them, and
    /// returns true as soon as a later line exists in the current character or in the next
    /// character that has lines.
    /// </summary>
    private bool HasNextDialogue()
    {
        if (dialogueData == null) return false;

        int tempCharacterIndex = currentCharacterIndex;
        int tempLineIndex = currentLineIndex;

        while (tempCharacterIndex < dialogueData.characterDialogues.Count)
        {
            var currentCharacter = dialogueData.characterDialogues[tempCharacterIndex];

            // 次のセリフがまだ存在するか判定
            if (tempLineIndex < currentCharacter.lines.Count - 1)
            {
                return true; // 次の台詞がある
            }

            // 次のキャラクターに移る
            tempCharacterIndex++;
            tempLineIndex = 0;

            // 次のキャラクターが存在し、かつ空でないなら進める
            if (tempCharacterIndex < dialogueData.characterDialogues.Count)
            {
                var nextCharacter = dialogueData.characterDialogues[tempCharacterIndex];
                if (nextCharacter.lines != null && nextCharacter.lines.Count > 0)
                {
                    return true; // 次の台詞がある
                }
            }
        }

        return false; // もう次の台詞はない
    }
    /// <summary>
    /// Depends only on whether the change button is active in the hierarchy, not on the flag set by
    /// SetMode.
    /// </summary>
    public bool IsMessageWindowStoryMode()
    {
        return changeButton != null && changeButton.activeInHierarchy;
    }

    [SerializeField] private GameObject changeButton;
    /// <summary>
    /// Stored by SetMode and read back by IsStoryMode; nothing else in this class reads it.
    /// </summary>
    private bool isStoryMode = true;
    public void SetMode(bool storyMode)
    {
        isStoryMode = storyMode;
    }
    public bool IsStoryMode()
    {
        return isStoryMode;
    }



}
