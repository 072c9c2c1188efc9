/*
 * Holds inspector data for visibility toggles: each pair links one button to per-character object
 * lists, indexed by character number, with a name and a starting visibility.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class CharacterToggleObjectSet
{
    [Tooltip("このキャラクターに対応するトグル対象オブジェクト（複数可）")]
    public List<GameObject> targetObjects = new List<GameObject>();
}

[System.Serializable]
public class ObjectTogglePair
{
    [Tooltip("表示/非表示を切り替えるボタン")]
    public Button toggleButton;
    [Tooltip("キャラクター別のトグル対象オブジェクト（インデックス=キャラクター番号）")]
    public CharacterToggleObjectSet[] characterTargetObjects;
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "トグル設定";
    [Tooltip("初期状態（trueで表示、falseで非表示）")]
    public bool initialVisibility = true;
}
