/*
 * Lets the inspector slider drive the image's fill in edit mode only; in play mode it does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteAlways]
public class FillPreviewer : MonoBehaviour
{
    [SerializeField] private Image fillImage;

    [Range(0f, 1f)]
    public float previewFill = 1f;

    void Update()
    {
        if (!Application.isPlaying && fillImage != null)
        {
            fillImage.fillAmount = previewFill;
        }
    }
}
