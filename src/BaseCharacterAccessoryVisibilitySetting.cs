/*
 * Serializable data only, nesting per-character settings, selected by characterIndex, into
 * per-posture lists keyed by postureIndex. A posture can list accessory GameObjects with a visible
 * flag, or group rules that tie one or more buttons to target objects. Separate apply-button
 * entries pair a button with a label. Nothing in these types reads or acts on the values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 体勢ごとのアクセサリー表示設定の個別エントリ
/// </summary>
[Serializable]
public class BaseAccessoryVisibilityEntry
{
    [Tooltip("表示を切り替えるアクセサリーGameObject")]
    public GameObject accessoryObject;

    [Tooltip("この体勢で表示するか")]
    public bool visible = true;
}

/// <summary>
/// 1体勢分のアクセサリー表示設定
/// </summary>
[Serializable]
public class BasePostureAccessoryVisibilitySetting
{
    /// <summary>
    /// A plain int with no range check here; nothing prevents two entries from sharing an index.
    /// </summary>
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex = 0;

    [Tooltip("この体勢でのアクセサリー表示設定")]
    public BaseAccessoryVisibilityEntry[] accessoryEntries;
}

/// <summary>
/// ベースキャラクター1体あたりの
/// 体勢ごとのアクセサリー表示設定
/// </summary>
[Serializable]
public class BaseCharacterAccessoryVisibilitySetting
{
    [Tooltip("ベースキャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex = 0;

    [Tooltip("体勢ごとのアクセサリー表示設定（常時表示／非表示）")]
    public BasePostureAccessoryVisibilitySetting[] postureSettings;

    /// <summary>
    /// Kept separate from postureSettings, so a posture's fixed visibility entries and its button
    /// rules are matched by their own postureIndex values independently.
    /// </summary>
    [Tooltip("体勢ごとの「ボタン押下で排他表示するオブジェクト群」設定")]
    public BasePostureButtonGroup[] postureButtonGroups;
}

/// <summary>
/// 1つの「発火ボタン → 表示対象オブジェクト群」ルール。
/// 複数ボタンを targetObjects に対応付けられ、同じ体勢内で排他的に動作する（他のルールの targetObjects はすべて非表示になる）。
/// </summary>
[Serializable]
public class BasePostureExclusiveButtonRule
{
    [Tooltip("発火させるボタン（複数設定可）")]
    public Button[] buttons;

    [Tooltip("このボタンを押した時に表示するオブジェクト（複数可）。同体勢内の他ルールの targetObjects は全て非表示になる。")]
    public GameObject[] targetObjects;

    [Tooltip("識別用の名前")]
    public string ruleName = "排他表示ボタン";
}

/// <summary>
/// 1体勢分の「ボタン押下 → 排他的表示切替」設定
/// </summary>
[Serializable]
public class BasePostureButtonGroup
{
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex = 0;

    [Tooltip("この体勢で有効な「ボタン → 表示オブジェクト」ルール一覧（同体勢内で排他表示）")]
    public BasePostureExclusiveButtonRule[] buttonRules;
}

/// <summary>
/// アクセサリー表示反映ボタンとして登録するUIボタンの単位
/// </summary>
[Serializable]
public class BaseAccessoryApplyButtonRule
{
    [Tooltip("アクセサリー表示を反映するUIボタン")]
    public Button button;

    [Tooltip("識別用の名前")]
    public string ruleName = "アクセサリー反映ボタン";
}
