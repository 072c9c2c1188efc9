/*
 * Lets several buttons each swap the sprite of one shared Image: Start gives every pair that has
 * both a button and a sprite a click listener that writes that sprite to targetImage, and a later
 * click simply overwrites the previous choice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ImageChanger : MonoBehaviour
{
    [Header("画像を変更したいImageコンポーネント")]
    public Image targetImage;

    // インスペクター上でリスト（配列）を作る
    [Header("ボタンと画像のペアリスト")]
    [Tooltip("＋ボタンを押して、ボタンと画像の組み合わせを追加してください")]
    public List<ButtonSpritePair> buttonSpritePairs = new List<ButtonSpritePair>();

    // 初回のみ
    void Start()
    {
        // 写し替え先が未設定なら
        if (targetImage == null)
        {
            Debug.LogWarning("Target Image が設定されていません。インスペクターを確認してください。");
            // With no target, no listeners are added at all, so the buttons have no effect.
            return; // このスクリプトの処理を中断
        }

        foreach (var pair in buttonSpritePairs)
        {
            if (pair.button != null && pair.sprite != null)
            {
                // Copied into a local captured by the lambda, so each button keeps its own sprite.
                Sprite spriteToSet = pair.sprite;
                pair.button.onClick.AddListener(() => ChangeSourceImage(spriteToSet));
            }
            else
            {
                Debug.LogWarning("未設定のButtonまたはSpriteが含まれているペアがあります。");
            }
        }
    }
    // 画像変更用メソッド
    void ChangeSourceImage(Sprite newSprite)
    {
        targetImage.sprite = newSprite;
    }

    [System.Serializable]
    public class ButtonSpritePair
    {
        [Tooltip("クリックを検知するボタン")]
        public Button button;
        [Tooltip("このボタンを押したときに表示する画像（スプライト）")]
        public Sprite sprite;
    }
}
