/*
 * Each frame, fills the HP bar with current over max HP, clamped to 0–1; if either reference is
 * unset, it does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    public Image hpFillImage;
    public PlayerStats playerStats;
    private void Update()
    {
        if (playerStats == null || hpFillImage == null) return;

        float currentHP = playerStats.currentHP;
        float maxHP = playerStats.maxHP;

        float fill = currentHP / maxHP;
        hpFillImage.fillAmount = Mathf.Clamp01(fill);
    }
}
