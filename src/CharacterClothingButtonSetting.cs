/*
 * Serializable data only: each character setting holds per-posture lists, and each binding pairs a
 * UI button with a blend shape on a SkinnedMeshRenderer and the weight to set. No behavior is
 * defined here.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UIボタンと服のBlendShape値の紐付け設定
/// </summary>

[System.Serializable]
public class ClothingBlendShapeButtonBinding
{
    [Tooltip("押下するUIボタン")]
    public Button button;

    [Tooltip("対象の服のSkinnedMeshRenderer")]
    public SkinnedMeshRenderer renderer;

    [Tooltip("BlendShape名")]
    public string blendShapeName;

    /// <summary>
    /// Range limits only the Inspector slider; values assigned from code are not clamped to 0..100.
    /// </summary>
    [Tooltip("ボタン押下時に適用するBlendShape値（0〜100）")]
    [Range(0f, 100f)]
    public float value;

    [Tooltip("識別用の名前（任意）")]
    public string bindingName = "";
}

[System.Serializable]
public class PostureClothingButtonSetting
{
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    [Tooltip("この体勢で有効なボタン−BlendShapeの紐付け一覧")]
    public ClothingBlendShapeButtonBinding[] bindings;
}

[System.Serializable]
public class CharacterClothingButtonSetting
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("体勢ごとのボタン設定")]
    public PostureClothingButtonSetting[] postureSettings;
}
