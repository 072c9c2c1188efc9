/*
 * Holds inspector data grouping the toggle pairs that belong to one outfit under a name.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 服装の組み合わせごとのトグルグループ
/// </summary>
[System.Serializable]
public class OutfitToggleGroup
{
    [Tooltip("この服装グループの名前（識別用）")]
    public string groupName = "服装グループ";
    [Tooltip("この服装に含まれるトグルペアリスト")]
    public List<ObjectTogglePair> togglePairs = new List<ObjectTogglePair>();
}
