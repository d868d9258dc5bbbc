/*
 * Switches the player's active skill by name, shows only the matching icon, and saves the choice
 * in PlayerPrefs under "CurrentSkill" so Start can restore it the next time the scene loads.
 */
using System;
using UnityEngine;

public class SkillChanger : MonoBehaviour
{
    [Serializable]
    public class SkillData
    {
        public string skillName;
        public GameObject skillIcon;
    }

    [Header("スキル一覧")]
    public SkillData[] skills;
    public PlayerController player;

    private void Start()
    {
        // 保存された現在スキルを復元
        string savedSkill = PlayerPrefs.GetString("CurrentSkill", "");
        // When nothing has been saved yet, no skill is applied and the icons stay as set up in the
        // scene.
        if (!string.IsNullOrEmpty(savedSkill))
        {
            OnSkillButtonClicked(savedSkill);
        }
    }
    //スキルを変更する
    public void OnSkillButtonClicked(string rawName)
    {
        // 受け取った名前・一覧ともに前後空白除去と小文字化で正規化
        string key = rawName.Trim().ToLowerInvariant();

        SkillData found = null;
        foreach (var s in skills)
        {
            // 全アイコン非表示
            if (s.skillIcon != null) s.skillIcon.SetActive(false);

            // Both sides are trimmed and lowercased, so " Fire " matches "fire". Every icon is
            // hidden during this scan even when nothing matches, and if several entries match, the
            // last one wins.
            string skillKey = s.skillName.Trim().ToLowerInvariant();
            if (skillKey == key)
                found = s;
        }

        if (found == null)
        {
            Debug.LogWarning($"登録されていないスキル名: {rawName}");
            return;
        }

        if (found.skillIcon != null) found.skillIcon.SetActive(true);

        if (player != null)
        {
            // The normalized key is sent to the player and saved instead of rawName, and it is
            // saved only when a player is assigned.
            player.SetCurrentSkill(key);

            // ★カレントスキルを保存
            PlayerPrefs.SetString("CurrentSkill", key);
            PlayerPrefs.Save();
        }
        else
        {
            Debug.LogWarning("[SkillChanger] player が設定されていません");
        }

        Debug.Log($"[SkillChanger] スキル切替完了: {key}");
    }
}
