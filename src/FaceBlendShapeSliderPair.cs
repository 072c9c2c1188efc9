/*
 * Links one UI slider to a blend shape by name; blendShapeIndices is NonSerialized, so it is never
 * saved and has to be filled at runtime.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// BlendShape連動スライダーのペア設定
/// スライダー値1つでBlendShapeを操作する
/// </summary>
[System.Serializable]
public class FaceBlendShapeSliderPair
{
    [Tooltip("操作するBlendShape名")]
    public string blendShapeName;

    [Tooltip("制御するUIスライダー")]
    public Slider slider;

    [NonSerialized]
    public int[] blendShapeIndices;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "表情設定";
}
