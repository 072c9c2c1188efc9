using UnityEngine;

/// <summary>
/// キャラクタープリセットデータ
/// </summary>
[System.Serializable]
public class CharacterPresetData
{
    /// <summary>ベースキャラクターインデックス</summary>
    public int baseCharacterIndex;

    /// <summary>表示名</summary>
    public string characterName;

    /// <summary>体型BlendShape値</summary>
    public float[] bodyBlendShapeValues;

    /// <summary>ボーンサイズ値</summary>
    public float[] boneValues;

    /// <summary>表情BlendShape値</summary>
    public float[] faceBlendShapeValues;

    /// <summary>髪位置</summary>
    public float hairPositionValue;

    /// <summary>瞳の色</summary>
    public Color eyeColor;

    /// <summary>眉の色</summary>
    public Color eyebrowColor;

    /// <summary>髪の色</summary>
    public Color hairColor;

    /// <summary>目テクスチャインデックス</summary>
    public int eyeTextureIndex;

    /// <summary>髪型インデックス</summary>
    public int hairIndex;
}
