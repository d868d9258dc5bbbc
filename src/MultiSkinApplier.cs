/*  MultiSkinApplier.cs
 *  ----------------------------------------------
 *  Inspector でチェックを入れた複数スキンを
 *  “combined” スキンとして合成して適用するスクリプト。
 *
 *  使い方
 *  1. SkeletonAnimation がアタッチされたオブジェクトに
 *     この MultiSkinApplier を追加。
 *  2. Inspector の Skin Names でスキン名を設定。
 *  3. プレイ開始時に自動で Skeleton.SetSkin() & SetSlotsToSetupPose() を実行。
 */

using UnityEngine;
using Spine.Unity;   // SkeletonAnimation などスパインランタイム

/// <summary>
/// Merges the skins listed in skinNames into one Spine skin named "combined" and puts it on this
/// object's SkeletonAnimation. Awake gets and initializes that component, then Start calls
/// ApplyCombinedSkin.
/// </summary>
[RequireComponent(typeof(SkeletonAnimation))]
public class MultiSkinApplier : MonoBehaviour
{
    private SkeletonAnimation skeletonAnimation;

    // 重複適用を避けるフラグ
    private bool applied = false;


    [Header("同時に表示したいスキン")]
    public string[] skinNames = { "default", "DamageArea", "Weapon", "Weapon2", "Weapon3" };

    // ★ Awake と Start に分けて処理
    private void Awake()
    {
        skeletonAnimation = GetComponent<SkeletonAnimation>();
        // Initialized here so Skeleton and AnimationState exist before Start merges skins.
        skeletonAnimation.Initialize(false);  // 初期化を明示的に行う
    }


    private void Start()
    {
        ApplyCombinedSkin();
    }


    /// <summary>
    /// 任意のタイミングで合成スキンを再適用したい場合は
    /// ApplyCombinedSkin() をそのまま呼び出してください。
    /// </summary>
    public void ApplyCombinedSkin()
    {
        // Once a merge has succeeded, every later call returns here and does nothing.
        if (applied)
            return;

        // An invalid skeleton leaves applied false, so a later call can still retry.
        if (!skeletonAnimation.valid)
            return;

        var data = skeletonAnimation.Skeleton.Data;
        var combined = new Spine.Skin("combined");

        // Names not found are logged and skipped; an empty list gives an empty combined skin.
        foreach (var name in skinNames)
        {
            var skin = data.FindSkin(name);
            if (skin != null)
                combined.AddSkin(skin);
            else
                Debug.LogWarning($"[MultiSkinApplier] Skin '{name}' が見つかりません");
        }

        var skeleton = skeletonAnimation.Skeleton;
        skeleton.SetSkin(combined);
        skeleton.SetSlotsToSetupPose();
        // Re-applies the current animation so the reset setup pose doesn't override it.
        skeletonAnimation.AnimationState.Apply(skeleton);

        applied = true;
    }
}
