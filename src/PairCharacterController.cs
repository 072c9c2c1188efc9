using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 体勢ごとの位置設定（ペアキャラクター・付属オブジェクト共通）
/// </summary>
[System.Serializable]
public class PairPosturePositionSetting
{
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    [Tooltip("ペアキャラクター本体と移動先（複数設定可）")]
    public CharacterObjectPositionPair[] characterObjectPositions;

    [Tooltip("ペアキャラクターに付属するオブジェクトと移動先（複数設定可）")]
    public AccessoryPositionPair[] accessoryPositions;

    /// <summary>
    /// An empty name means the posture change triggers no state change. The full layer path format
    /// is shown in the example.
    /// </summary>
    [Tooltip("この体勢に対応するIdleステート名（例: Base Layer/PairPostureA/Idle）。空の場合は遷移しない")]
    public string idleStateName;
}

/// <summary>
/// ベースキャラクター毎のペアキャラクター設定
/// </summary>
[System.Serializable]
public class PairCharacterSetting
{
    /// <summary>
    /// This index is compared against BaseCharacterSwitcher's index, not against the position in
    /// the settings array.
    /// </summary>
    [Tooltip("ベースキャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("表示・非表示を切り替えるGameObjectの一覧")]
    public GameObject[] pairObjects;

    [Tooltip("ペアキャラクターのAnimator（省略可）")]
    public Animator pairAnimator;

    [Tooltip("体勢ごとの位置・アニメーション設定")]
    public PairPosturePositionSetting[] postureSettings;

    [Tooltip("体勢ごとのアクセサリー表示設定")]
    public PairPostureAccessoryVisibilitySetting[] accessoryVisibilitySettings;
}

/// <summary>
/// アクセサリー1つの表示エントリ
/// </summary>
[System.Serializable]
public class PairAccessoryVisibilityEntry
{
    [Tooltip("表示を切り替えるアクセサリーGameObject")]
    public GameObject accessoryObject;

    [Tooltip("この体勢で表示するか")]
    public bool visible = true;
}

/// <summary>
/// 体勢ごとのアクセサリー表示設定
/// </summary>
[System.Serializable]
public class PairPostureAccessoryVisibilitySetting
{
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    [Tooltip("この体勢でのアクセサリー表示設定")]
    public PairAccessoryVisibilityEntry[] accessoryEntries;
}

/// <summary>
/// 表示ボタンのルール設定
/// </summary>
[System.Serializable]
public class PairShowButtonRule
{
    [Tooltip("識別用の名前")]
    public string ruleName = "表示ボタン";

    [Tooltip("ペアキャラクターを表示するUIボタン")]
    public Button button;

    [Tooltip("trueなら全体勢で表示を許可")]
    public bool allowAllPostures;

    /// <summary>
    /// Ignored when allowAllPostures is true. When it is false and this list is empty or null, no
    /// posture qualifies.
    /// </summary>
    [Tooltip("表示を許可する体勢インデックス一覧（allowAllPostures=false時に使用）")]
    public int[] allowedPostureIndices;

    [Header("表示時アニメーション")]
    [Tooltip("表示直後にアニメーション遷移を実行するか")]
    public bool playAnimationOnShow;

    [Tooltip("表示直後に発火するTriggerパラメータ名")]
    public string triggerParameter = "";

    [Tooltip("表示直後に設定するIntパラメータ名（空なら未使用）")]
    public string intParameter = "";

    [Tooltip("表示直後に設定するInt値")]
    public int intValue;

    /// <summary>
    /// When directStateName is set, it is played through CrossFade with the duration below, in
    /// seconds.
    /// </summary>
    [Tooltip("表示直後に直接遷移するステート名（例: Base Layer/Pair/ActionA）。空なら未使用")]
    public string directStateName = "";

    [Tooltip("directStateNameを使う場合のCrossFade時間")]
    public float directStateCrossFade = 0.05f;
}

/// <summary>
/// 非表示ボタンのルール設定
/// </summary>
[System.Serializable]
public class PairHideButtonRule
{
    [Tooltip("識別用の名前")]
    public string ruleName = "非表示ボタン";

    [Tooltip("ペアキャラクターを非表示にするUIボタン")]
    public Button button;
}

/// <summary>
/// アニメーションボタンのルール設定
/// </summary>
[System.Serializable]
public class PairAnimationButtonRule
{
    [Tooltip("識別用の名前")]
    public string ruleName = "アニメーションボタン";

    [Tooltip("アニメーション遷移を実行するUIボタン")]
    public Button button;

    /// <summary>
    /// Defaults to true, unlike the show rule, so animation buttons work in every posture unless
    /// restricted.
    /// </summary>
    [Tooltip("trueなら全体勢で遷移を許可")]
    public bool allowAllPostures = true;

    [Tooltip("遷移を許可する体勢インデックス一覧（allowAllPostures=false時に使用）")]
    public int[] allowedPostureIndices;

    /// <summary>
    /// When false and the pair is hidden, the transition acts on a hidden pair.
    /// </summary>
    [Tooltip("ペアキャラクターが非表示なら表示してから遷移する")]
    public bool showPairIfHidden;

    [Tooltip("遷移時に発火するTriggerパラメータ名")]
    public string triggerParameter = "";

    [Tooltip("遷移時に設定するIntパラメータ名（空なら未使用）")]
    public string intParameter = "";

    [Tooltip("遷移時に設定するInt値")]
    public int intValue;

    [Tooltip("直接遷移するステート名（例: Base Layer/Pair/ActionB）。空なら未使用")]
    public string directStateName = "";

    [Tooltip("directStateNameを使う場合のCrossFade時間")]
    public float directStateCrossFade = 0.05f;
}
