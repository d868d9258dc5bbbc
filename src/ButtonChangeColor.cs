using UnityEngine;
using UnityEngine.UI;

public class ButtonChangeColor : MonoBehaviour
{
    public Button changeColorButton;  // ボタン
    public SpriteRenderer targetSprite; // 色を変更するスプライト
    
    void Start()
    {
        // ボタンのクリックイベントにメソッドを追加
        changeColorButton.onClick.AddListener(ChangeColor);
    }

    // 色を変える処理
    void ChangeColor()
    {
        targetSprite.color = new Color(Random.value, Random.value, Random.value); // R, G, B にそれぞれ 0 ～ 1 の乱数
    }
}
