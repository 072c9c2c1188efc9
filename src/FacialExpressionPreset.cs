/*
 * Describes an expression as an asset: a named list of blend shape entries. Each entry either adds
 * to the base weight or overrides it, depending on its mode.
 */
using UnityEngine;

/// <summary>
/// 表情プリセット（BlendShape変化量のリスト）
/// </summary>
[CreateAssetMenu(fileName = "NewFacialExpression", menuName = "Character/Facial Expression")]
public class FacialExpressionPreset : ScriptableObject
{
    [Tooltip("加算するBlendShapeの変化量リスト")]
    public BlendShapeDelta[] deltas;

    [Tooltip("表情名（識別用）")]
    public string expressionName = "新しい表情";
}

/// <summary>
/// 1つのBlendShapeに対する変化量の定義
/// </summary>
[System.Serializable]
public class BlendShapeDelta
{
    [Tooltip("操作するBlendShape名")]
    public string blendShapeName;

    [Tooltip("Additive=base値に加算 / Override=base値を上書き（weightで補間）")]
    public BlendShapeBlendMode mode;

    [Tooltip("Additiveのとき: 加算量 / Overrideのとき: 目標値（0〜100）")]
    [Range(-100f, 100f)]
    public float deltaValue = 0f;
}
