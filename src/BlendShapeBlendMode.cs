/*
 * Selects whether a blend shape value adds to or overrides its base value.
 */
using UnityEngine;

/// <summary>
/// ブレンドシェイプの合成方法
/// </summary>
public enum BlendShapeBlendMode
{
    [Tooltip("base値に加算する（目など）")]
    Additive,

    [Tooltip("base値を指定値に上書きする（口など）。weightで補間")]
    Override,
}
