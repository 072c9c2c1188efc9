/*
 * Shows, places and animates a companion for whichever base character is current, driven by
 * configurable UI buttons. Start hides every companion and hooks each show, hide and animation
 * button through a stored delegate, so that OnDestroy can remove exactly that delegate. A show
 * click reads the current character and posture, checks the rule's allowed postures and hides all
 * companions. ShowPairCharacter then activates the matching setting's objects, moves them to the
 * posture's targets, updates the Animator and applies accessory visibility for that posture.
 * Settings are matched by the characterIndex and postureIndex values they carry, not by their
 * position in arrays.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 体勢ごとの位置設定（ペアキャラクター・付属オブジェクト共通）
/// </summary>
[System.Serializable]
public class PairPosturePositionSetting
{
    /// <summary>
    /// Matched by value in GetPostureSetting. The first entry with an equal value wins, so array
    /// order matters only when indices are duplicated.
    /// </summary>
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    /// <summary>
    /// Each entry copies world position from its target, and also rotation and local scale when its
    /// sync flags are set.
    /// </summary>
    [Tooltip("ペアキャラクター本体と移動先（複数設定可）")]
    public CharacterObjectPositionPair[] characterObjectPositions;

    [Tooltip("ペアキャラクターに付属するオブジェクトと移動先（複数設定可）")]
    public AccessoryPositionPair[] accessoryPositions;

    /// <summary>
    /// Hashed with Animator.StringToHash and checked with HasState on layer 0 only. A state on
    /// another layer, or a path that does not match, is skipped without any log.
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
    /// GetSetting scans linearly for the first setting with this value. A character with no
    /// matching entry produces only a warning when a show is attempted.
    /// </summary>
    [Tooltip("ベースキャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    /// <summary>
    /// Activated and deactivated together. IsAnyPairObjectActive treats the companion as shown if
    /// any single one of these is active in the hierarchy.
    /// </summary>
    [Tooltip("表示・非表示を切り替えるGameObjectの一覧")]
    public GameObject[] pairObjects;

    /// <summary>
    /// When null, the posture parameter and idle transition are skipped on show, and
    /// ApplyRuleAnimation logs a warning and returns.
    /// </summary>
    [Tooltip("ペアキャラクターのAnimator（省略可）")]
    public Animator pairAnimator;

    [Tooltip("体勢ごとの位置・アニメーション設定")]
    public PairPosturePositionSetting[] postureSettings;

    /// <summary>
    /// Every accessory listed under any posture here is deactivated before the current posture's
    /// entries are applied.
    /// </summary>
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

    /// <summary>
    /// Applied only for the posture whose entry lists this object. After the reset pass, an
    /// accessory missing from that posture's list stays off.
    /// </summary>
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

    /// <summary>
    /// When true, the index list below is ignored.
    /// </summary>
    [Tooltip("trueなら全体勢で表示を許可")]
    public bool allowAllPostures;

    /// <summary>
    /// Null or empty with allowAllPostures false means no posture passes, so the button does
    /// nothing beyond an optional log.
    /// </summary>
    [Tooltip("表示を許可する体勢インデックス一覧（allowAllPostures=false時に使用）")]
    public int[] allowedPostureIndices;

    /// <summary>
    /// When playAnimationOnShow is set, ApplyRuleAnimation runs after the companion is shown. It
    /// writes PostureIndex again, then the int parameter, trigger and direct state below, in that
    /// order.
    /// </summary>
    [Header("表示時アニメーション")]
    [Tooltip("表示直後にアニメーション遷移を実行するか")]
    public bool playAnimationOnShow;

    /// <summary>
    /// Must name a Trigger-type parameter. Otherwise SetTriggerIfExists only logs a warning.
    /// </summary>
    [Tooltip("表示直後に発火するTriggerパラメータ名")]
    public string triggerParameter = "";

    /// <summary>
    /// Must name an Int-type parameter. A name that exists with another type is skipped without a
    /// log.
    /// </summary>
    [Tooltip("表示直後に設定するIntパラメータ名（空なら未使用）")]
    public string intParameter = "";

    [Tooltip("表示直後に設定するInt値")]
    public int intValue;

    /// <summary>
    /// Looked up on layer 0 only. A state that is not found logs a warning instead of failing.
    /// </summary>
    [Tooltip("表示直後に直接遷移するステート名（例: Base Layer/Pair/ActionA）。空なら未使用")]
    public string directStateName = "";

    /// <summary>
    /// Negative values are clamped to 0 before CrossFade.
    /// </summary>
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

    /// <summary>
    /// Any hide rule hides the companions of every character, not only the current one.
    /// </summary>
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
    /// Unlike the show rule, this defaults to allowing every posture.
    /// </summary>
    [Tooltip("trueなら全体勢で遷移を許可")]
    public bool allowAllPostures = true;

    [Tooltip("遷移を許可する体勢インデックス一覧（allowAllPostures=false時に使用）")]
    public int[] allowedPostureIndices;

    /// <summary>
    /// When off, the animation is still sent to the Animator even if the companion objects are
    /// inactive.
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

/// <summary>
/// ベースキャラクターの体勢に連動してペアキャラクターの表示・位置・Animatorを切り替えるコントローラー
/// </summary>
public class PairCharacterController : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;
    /// <summary>
    /// When unassigned, posture 0 is assumed for every show and animation click.
    /// </summary>
    [Tooltip("現在体勢を取得するための参照")]
    [SerializeField] private PostureActionControllerMultiCharacter postureActionController;

    [Header("UIボタン設定")]
    [SerializeField] private PairShowButtonRule[] showButtonRules;
    [SerializeField] private PairHideButtonRule[] hideButtonRules;
    [SerializeField] private PairAnimationButtonRule[] animationButtonRules;

    /// <summary>
    /// Written to the companion Animator both when it is shown and before each rule animation. It
    /// is ignored if the controller has no Int parameter with this name.
    /// </summary>
    [Header("Animatorパラメータ名")]
    [Tooltip("体勢インデックスのIntegerパラメータ名")]
    [SerializeField] private string postureIndexParameter = "PostureIndex";

    [Header("ベースキャラクターごとのペアキャラクター設定")]
    [SerializeField] private PairCharacterSetting[] pairCharacterSettings;

    /// <summary>
    /// Zero or negative places transforms in one step. A positive value starts a coroutine that
    /// interpolates over that many seconds.
    /// </summary>
    [Header("位置移動設定")]
    [Tooltip("位置移動の補間時間（0で即座に移動）。ペアキャラクターは非表示から表示されるため0推奨")]
    [SerializeField] private float movementDuration = 0f;

    [Header("アニメーション設定")]
    [Tooltip("Idle遷移時のCrossFade時間")]
    [SerializeField] private float idleCrossFadeDuration = 0.1f;

    /// <summary>
    /// Also gates the plain Debug.Log calls, including the listing of available postures on every
    /// GetPostureSetting lookup.
    /// </summary>
    [Header("デバッグ設定")]
    [Tooltip("設定不足時に警告ログを表示する")]
    [SerializeField] private bool enableWarningLog = true;

    /// <summary>
    /// At most one movement runs at a time: starting a new one stops the previous one, hiding stops
    /// it, and the coroutine clears this field when it completes.
    /// </summary>
    private Coroutine currentMovementCoroutine;
    /// <summary>
    /// These arrays run parallel to the rule arrays, index for index, so OnDestroy removes the same
    /// delegate instances that were added. A slot stays null for a rule with no button.
    /// </summary>
    private UnityEngine.Events.UnityAction[] showButtonActions;
    private UnityEngine.Events.UnityAction[] hideButtonActions;
    private UnityEngine.Events.UnityAction[] animationButtonActions;

    private void Start()
    {
        // 全ペアキャラクターを非表示にして初期状態に
        HideAllPairCharacters();
        // Each Register method creates its delegate array only when its rule array is non-empty.
        // Otherwise the array stays null and OnDestroy skips that group.
        RegisterShowButtons();
        RegisterHideButtons();
        RegisterAnimationButtons();
    }

    /// <summary>
    /// 指定キャラクターのペアキャラクターを指定体勢で表示する
    /// </summary>
    /// <param name="characterIndex">BaseCharacterSwitcherのインデックス</param>
    /// <param name="postureIndex">表示する体勢のインデックス（0=A, 1=B...）</param>
    public void ShowPairCharacter(int characterIndex, int postureIndex)
    {
        // Other characters' companions are not hidden here; the button handlers call
        // HideAllPairCharacters first. A character with no setting returns before anything is
        // activated.
        PairCharacterSetting setting = GetSetting(characterIndex);
        if (setting == null)
        {
            if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] キャラクター({characterIndex})のペアキャラクター設定がありません");
            return;
        }

        // オブジェクトを表示
        SetObjectsActive(setting, true);

        // 位置を適用
        PairPosturePositionSetting postureSetting = GetPostureSetting(setting, postureIndex);
        // A missing posture setting still leaves the objects shown at their current positions, and
        // the Animator still receives the posture index.
        if (postureSetting == null)
        {
            if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] キャラクター({characterIndex}) 体勢({postureIndex})の位置設定がありません");
        }
        else
        {
            ApplyPositionSetting(postureSetting);
        }

        // Animatorの PostureIndex を更新
        if (setting.pairAnimator != null)
        {
            // Skipped silently if the controller lacks an Int parameter named
            // postureIndexParameter.
            SetIntIfExists(setting.pairAnimator, postureIndexParameter, postureIndex);

            // 対応するIdleステートへ遷移（idleStateNameが設定されている場合のみ）
            if (postureSetting != null && !string.IsNullOrEmpty(postureSetting.idleStateName))
            {
                int stateHash = Animator.StringToHash(postureSetting.idleStateName);
                // Layer 0 only. A state that is not found is skipped without a log.
                if (setting.pairAnimator.HasState(0, stateHash))
                {
                    setting.pairAnimator.CrossFade(stateHash, idleCrossFadeDuration);
                }
            }
        }

        // Accessories are applied last, whether or not a posture setting or an Animator exists.
        ApplyAccessoryVisibility(characterIndex, postureIndex);
    }

    /// <summary>
    /// BaseCharacterSwitcherから体勢変更通知を受ける。
    /// 体勢設定ごとのアクセサリ表示を現在体勢へ適用する用途で使用する。
    /// </summary>
    public void OnPostureChangedForCurrentCharacter(int characterIndex, int postureIndex)
    {
        // Only accessories change. Companion objects, positions and the Animator stay as they are,
        // and accessories are updated even while the companion is hidden.
        ApplyAccessoryVisibility(characterIndex, postureIndex);
    }

    /// <summary>
    /// 指定キャラクターのペアキャラクターを非表示にする
    /// </summary>
    public void HidePairCharacter(int characterIndex)
    {
        PairCharacterSetting setting = GetSetting(characterIndex);
        if (setting == null) return;

        // Stopping the movement first keeps a running interpolation from moving the transforms
        // after they are deactivated.
        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
            currentMovementCoroutine = null;
        }

        SetObjectsActive(setting, false);
    }

    /// <summary>
    /// 全キャラクターの全ペアキャラクターを非表示にする
    /// </summary>
    public void HideAllPairCharacters()
    {
        // The running movement is stopped even when pairCharacterSettings is null.
        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
            currentMovementCoroutine = null;
        }

        if (pairCharacterSettings == null) return;

        for (int i = 0; i < pairCharacterSettings.Length; i++)
        {
            PairCharacterSetting setting = pairCharacterSettings[i];
            if (setting == null) continue;
            SetObjectsActive(setting, false);
        }
    }

    private void RegisterShowButtons()
    {
        if (showButtonRules == null || showButtonRules.Length == 0) return;

        // The array length matches the rules, so slot i always belongs to rule i when OnDestroy
        // walks both arrays.
        showButtonActions = new UnityEngine.Events.UnityAction[showButtonRules.Length];

        for (int i = 0; i < showButtonRules.Length; i++)
        {
            PairShowButtonRule rule = showButtonRules[i];
            if (rule == null || rule.button == null)
            {
                if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] 表示ボタン未設定: Index={i}");
                continue;
            }

            // A per-iteration copy, because the for-loop variable i is shared and a lambda
            // capturing it would see its final value.
            int ruleIndex = i;
            UnityEngine.Events.UnityAction action = () => OnShowButtonClicked(ruleIndex);
            showButtonActions[i] = action;
            rule.button.onClick.AddListener(action);
        }
    }

    private void RegisterHideButtons()
    {
        if (hideButtonRules == null || hideButtonRules.Length == 0) return;

        hideButtonActions = new UnityEngine.Events.UnityAction[hideButtonRules.Length];

        for (int i = 0; i < hideButtonRules.Length; i++)
        {
            PairHideButtonRule rule = hideButtonRules[i];
            if (rule == null || rule.button == null)
            {
                if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] 非表示ボタン未設定: Index={i}");
                continue;
            }

            int ruleIndex = i;
            UnityEngine.Events.UnityAction action = () => OnHideButtonClicked(ruleIndex);
            hideButtonActions[i] = action;
            rule.button.onClick.AddListener(action);
        }
    }

    private void RegisterAnimationButtons()
    {
        if (animationButtonRules == null || animationButtonRules.Length == 0) return;

        animationButtonActions = new UnityEngine.Events.UnityAction[animationButtonRules.Length];

        for (int i = 0; i < animationButtonRules.Length; i++)
        {
            PairAnimationButtonRule rule = animationButtonRules[i];
            if (rule == null || rule.button == null)
            {
                if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] アニメーションボタン未設定: Index={i}");
                continue;
            }

            int ruleIndex = i;
            UnityEngine.Events.UnityAction action = () => OnAnimationButtonClicked(ruleIndex);
            animationButtonActions[i] = action;
            rule.button.onClick.AddListener(action);
        }
    }

    private void OnShowButtonClicked(int ruleIndex)
    {
        if (showButtonRules == null || ruleIndex < 0 || ruleIndex >= showButtonRules.Length) return;

        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog) Debug.LogWarning("[PairCharacterController] BaseCharacterSwitcherが設定されていません");
            return;
        }

        // The character comes from BaseCharacterSwitcher at click time, so the show always targets
        // the current character.
        int characterIndex = baseCharacterSwitcher.CurrentIndex;
        int postureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;
        PairShowButtonRule rule = showButtonRules[ruleIndex];

        if (!IsPostureAllowed(rule, postureIndex))
        {
            if (enableWarningLog) Debug.Log($"[PairCharacterController] 表示条件不一致: Rule={rule.ruleName}, Posture={postureIndex}");
            return;
        }

        // Clears every character's companion first, so only the current character's companion
        // remains visible.
        HideAllPairCharacters();
        ShowPairCharacter(characterIndex, postureIndex);

        if (rule.playAnimationOnShow)
        {
            // Looked up again here. If it is null, ShowPairCharacter has already logged, and no
            // animation runs.
            PairCharacterSetting setting = GetSetting(characterIndex);
            if (setting != null)
            {
                ApplyRuleAnimation(
                    setting.pairAnimator,
                    postureIndex,
                    rule.triggerParameter,
                    rule.intParameter,
                    rule.intValue,
                    rule.directStateName,
                    rule.directStateCrossFade,
                    rule.ruleName);
            }
        }
    }

    private void OnHideButtonClicked(int ruleIndex)
    {
        if (hideButtonRules == null || ruleIndex < 0 || ruleIndex >= hideButtonRules.Length) return;
        // The rule index is only range-checked, because every hide rule does the same thing.
        HideAllPairCharacters();
    }

    private void OnAnimationButtonClicked(int ruleIndex)
    {
        if (animationButtonRules == null || ruleIndex < 0 || ruleIndex >= animationButtonRules.Length) return;

        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog) Debug.LogWarning("[PairCharacterController] BaseCharacterSwitcherが設定されていません");
            return;
        }

        int characterIndex = baseCharacterSwitcher.CurrentIndex;
        int postureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;
        PairAnimationButtonRule rule = animationButtonRules[ruleIndex];

        // Animation rules carry their own allowAllPostures and index list, so the overload that
        // takes raw values is used.
        if (!IsPostureAllowed(rule.allowAllPostures, rule.allowedPostureIndices, postureIndex))
        {
            if (enableWarningLog) Debug.Log($"[PairCharacterController] アニメ条件不一致: Rule={rule.ruleName}, Posture={postureIndex}");
            return;
        }

        PairCharacterSetting setting = GetSetting(characterIndex);
        if (setting == null)
        {
            if (enableWarningLog) Debug.LogWarning($"[PairCharacterController] キャラクター({characterIndex})のペアキャラクター設定がありません");
            return;
        }

        // Visibility is judged by activeInHierarchy, so objects under an inactive parent count as
        // hidden and cause a full re-show, including repositioning.
        if (rule.showPairIfHidden && !IsAnyPairObjectActive(setting))
        {
            HideAllPairCharacters();
            ShowPairCharacter(characterIndex, postureIndex);
        }

        // Runs whether or not the companion was just re-shown.
        ApplyRuleAnimation(
            setting.pairAnimator,
            postureIndex,
            rule.triggerParameter,
            rule.intParameter,
            rule.intValue,
            rule.directStateName,
            rule.directStateCrossFade,
            rule.ruleName);
    }

    /// <summary>
    /// A null rule is treated as not allowed.
    /// </summary>
    private bool IsPostureAllowed(PairShowButtonRule rule, int postureIndex)
    {
        if (rule == null) return false;
        return IsPostureAllowed(rule.allowAllPostures, rule.allowedPostureIndices, postureIndex);
    }

    private bool IsPostureAllowed(bool allowAllPostures, int[] allowedPostureIndices, int postureIndex)
    {
        // Example: with allowAllPostures false and indices {0, 2}, posture 2 passes and posture 1
        // fails.
        if (allowAllPostures) return true;
        if (allowedPostureIndices == null || allowedPostureIndices.Length == 0) return false;

        for (int i = 0; i < allowedPostureIndices.Length; i++)
        {
            if (allowedPostureIndices[i] == postureIndex) return true;
        }

        return false;
    }

    private bool IsAnyPairObjectActive(PairCharacterSetting setting)
    {
        if (setting == null || setting.pairObjects == null) return false;

        for (int i = 0; i < setting.pairObjects.Length; i++)
        {
            GameObject obj = setting.pairObjects[i];
            if (obj != null && obj.activeInHierarchy) return true;
        }

        return false;
    }

    private void ApplyRuleAnimation(
        Animator animator,
        int postureIndex,
        string triggerParameter,
        string intParameter,
        int intValue,
        string directStateName,
        float directStateCrossFade,
        string ruleName)
    {
        if (animator == null)
        {
            if (enableWarningLog) Debug.LogWarning("[PairCharacterController] Rule=" + ruleName + " のAnimatorが未設定です");
            return;
        }

        // The posture parameter is written even when the rule names no parameters of its own. The
        // int parameter, trigger and direct CrossFade follow in that order, and each is skipped
        // when its name is empty.
        SetIntIfExists(animator, postureIndexParameter, postureIndex);

        if (!string.IsNullOrEmpty(intParameter))
        {
            SetIntIfExists(animator, intParameter, intValue);
        }

        if (!string.IsNullOrEmpty(triggerParameter))
        {
            SetTriggerIfExists(animator, triggerParameter);
        }

        if (!string.IsNullOrEmpty(directStateName))
        {
            int stateHash = Animator.StringToHash(directStateName);
            if (animator.HasState(0, stateHash))
            {
                animator.CrossFade(stateHash, Mathf.Max(0f, directStateCrossFade));
            }
            else if (enableWarningLog)
            {
                Debug.LogWarning("[PairCharacterController] Rule=" + ruleName + " state未検出: " + directStateName);
            }
        }
    }

    /// <summary>
    /// Returns the first setting with a matching characterIndex, skipping null entries. It returns
    /// null when the array is null or nothing matches.
    /// </summary>
    private PairCharacterSetting GetSetting(int characterIndex)
    {
        if (pairCharacterSettings == null) return null;

        for (int i = 0; i < pairCharacterSettings.Length; i++)
        {
            PairCharacterSetting setting = pairCharacterSettings[i];
            if (setting != null && setting.characterIndex == characterIndex)
                return setting;
        }
        return null;
    }

    private PairPosturePositionSetting GetPostureSetting(PairCharacterSetting setting, int postureIndex)
    {
        // setting must be non-null, because postureSettings is read without a check.
        // ShowPairCharacter only calls this after GetSetting succeeded.
        if (setting.postureSettings == null)
        {
            if (enableWarningLog) Debug.LogWarning("[PairCharacterController] postureSettings が null です");
            return null;
        }

        if (enableWarningLog)
        {
            // Builds a list such as "0, 1, null" of the configured indices for the log. It is
            // built only when warnings are enabled.
            string available = string.Join(", ", System.Array.ConvertAll(setting.postureSettings, s => s?.postureIndex.ToString() ?? "null"));
            Debug.Log($"[PairCharacterController] 探索: postureIndex={postureIndex}, 利用可能な設定: [{available}]");
        }

        for (int i = 0; i < setting.postureSettings.Length; i++)
        {
            PairPosturePositionSetting s = setting.postureSettings[i];
            if (s != null && s.postureIndex == postureIndex)
                return s;
        }
        return null;
    }

    private PairPostureAccessoryVisibilitySetting GetAccessoryVisibilitySetting(PairCharacterSetting setting, int postureIndex)
    {
        if (setting == null || setting.accessoryVisibilitySettings == null) return null;

        for (int i = 0; i < setting.accessoryVisibilitySettings.Length; i++)
        {
            PairPostureAccessoryVisibilitySetting s = setting.accessoryVisibilitySettings[i];
            if (s != null && s.postureIndex == postureIndex)
                return s;
        }
        return null;
    }

    private void ApplyAccessoryVisibility(int characterIndex, int postureIndex)
    {
        // A character without a setting, or with no accessory settings, leaves every accessory
        // untouched.
        PairCharacterSetting setting = GetSetting(characterIndex);
        if (setting == null) return;
        if (setting.accessoryVisibilitySettings == null || setting.accessoryVisibilitySettings.Length == 0) return;

        // Reset pass: every accessory named under any posture is turned off first. An accessory
        // that appears only in another posture's list is therefore hidden for this posture.
        for (int i = 0; i < setting.accessoryVisibilitySettings.Length; i++)
        {
            PairPostureAccessoryVisibilitySetting cfg = setting.accessoryVisibilitySettings[i];
            if (cfg == null || cfg.accessoryEntries == null) continue;

            for (int j = 0; j < cfg.accessoryEntries.Length; j++)
            {
                PairAccessoryVisibilityEntry e = cfg.accessoryEntries[j];
                if (e == null || e.accessoryObject == null) continue;
                e.accessoryObject.SetActive(false);
            }
        }

        // With no entry for this posture, all listed accessories stay off after the reset pass.
        PairPostureAccessoryVisibilitySetting target = GetAccessoryVisibilitySetting(setting, postureIndex);
        if (target == null)
        {
            if (enableWarningLog) Debug.Log($"[PairCharacterController] アクセサリー表示設定なし: Character={characterIndex}, Posture={postureIndex}");
            return;
        }

        if (target.accessoryEntries == null) return;

        for (int i = 0; i < target.accessoryEntries.Length; i++)
        {
            PairAccessoryVisibilityEntry e = target.accessoryEntries[i];
            if (e == null || e.accessoryObject == null) continue;
            e.accessoryObject.SetActive(e.visible);
        }
    }

    private void SetObjectsActive(PairCharacterSetting setting, bool active)
    {
        if (setting.pairObjects == null) return;
        for (int i = 0; i < setting.pairObjects.Length; i++)
        {
            if (setting.pairObjects[i] != null)
                setting.pairObjects[i].SetActive(active);
        }
    }

    private void ApplyPositionSetting(PairPosturePositionSetting postureSetting)
    {
        // With a zero or negative duration, the running movement coroutine is not stopped. It
        // keeps running and may overwrite the immediate placement on later frames.
        if (movementDuration <= 0f)
        {
            ApplyPositionImmediate(postureSetting);
            return;
        }

        if (currentMovementCoroutine != null)
            StopCoroutine(currentMovementCoroutine);

        // Any previous movement is stopped first, so two coroutines never write the same
        // transforms.
        currentMovementCoroutine = StartCoroutine(ApplyPositionCoroutine(postureSetting));
    }

    /// <summary>
    /// Entries missing either the moving transform or the target are skipped. Position and rotation
    /// are world values, and scale is copied as localScale from the target.
    /// </summary>
    private void ApplyPositionImmediate(PairPosturePositionSetting postureSetting)
    {
        if (postureSetting.characterObjectPositions != null)
        {
            for (int i = 0; i < postureSetting.characterObjectPositions.Length; i++)
            {
                CharacterObjectPositionPair pair = postureSetting.characterObjectPositions[i];
                if (pair == null || pair.characterTransform == null || pair.targetPosition == null) continue;

                pair.characterTransform.position = pair.targetPosition.position;
                if (pair.syncRotation)
                    pair.characterTransform.rotation = pair.targetPosition.rotation;
                if (pair.syncScale)
                    pair.characterTransform.localScale = pair.targetPosition.localScale;
            }
        }

        if (postureSetting.accessoryPositions != null)
        {
            for (int i = 0; i < postureSetting.accessoryPositions.Length; i++)
            {
                AccessoryPositionPair pair = postureSetting.accessoryPositions[i];
                if (pair == null || pair.accessoryTransform == null || pair.targetPosition == null) continue;

                pair.accessoryTransform.position = pair.targetPosition.position;
                if (pair.syncRotation)
                    pair.accessoryTransform.rotation = pair.targetPosition.rotation;
                if (pair.syncScale)
                    pair.accessoryTransform.localScale = pair.targetPosition.localScale;
            }
        }
    }

    private System.Collections.IEnumerator ApplyPositionCoroutine(PairPosturePositionSetting postureSetting)
    {
        Vector3[] charStartPositions = null;
        Quaternion[] charStartRotations = null;
        Vector3[] charStartScales = null;
        Vector3[] accStartPositions = null;
        Quaternion[] accStartRotations = null;
        Vector3[] accStartScales = null;

        // A null array gives a count of 0, which skips both capture and interpolation for that
        // group.
        int charCount = postureSetting.characterObjectPositions?.Length ?? 0;
        int accCount = postureSetting.accessoryPositions?.Length ?? 0;

        if (charCount > 0)
        {
            charStartPositions = new Vector3[charCount];
            charStartRotations = new Quaternion[charCount];
            charStartScales = new Vector3[charCount];
            for (int i = 0; i < charCount; i++)
            {
                var pair = postureSetting.characterObjectPositions[i];
                // Start values are captured once, when the coroutine begins. Each frame then
                // interpolates from those values toward targets that are read fresh that frame.
                if (pair?.characterTransform == null) continue;
                charStartPositions[i] = pair.characterTransform.position;
                charStartRotations[i] = pair.characterTransform.rotation;
                charStartScales[i] = pair.characterTransform.localScale;
            }
        }

        if (accCount > 0)
        {
            accStartPositions = new Vector3[accCount];
            accStartRotations = new Quaternion[accCount];
            accStartScales = new Vector3[accCount];
            for (int i = 0; i < accCount; i++)
            {
                var pair = postureSetting.accessoryPositions[i];
                if (pair?.accessoryTransform == null) continue;
                accStartPositions[i] = pair.accessoryTransform.position;
                accStartRotations[i] = pair.accessoryTransform.rotation;
                accStartScales[i] = pair.accessoryTransform.localScale;
            }
        }

        float elapsed = 0f;
        while (elapsed < movementDuration)
        {
            elapsed += Time.deltaTime;
            // Example: a movementDuration of 0.5 with 0.1 s frames gives t = 0.2, 0.4 and so on up
            // to 1. Clamp01 holds an overshooting last frame at 1.
            float t = Mathf.Clamp01(elapsed / movementDuration);

            for (int i = 0; i < charCount; i++)
            {
                var pair = postureSetting.characterObjectPositions[i];
                if (pair?.characterTransform == null || pair.targetPosition == null) continue;

                pair.characterTransform.position = Vector3.Lerp(charStartPositions[i], pair.targetPosition.position, t);
                if (pair.syncRotation)
                    pair.characterTransform.rotation = Quaternion.Lerp(charStartRotations[i], pair.targetPosition.rotation, t);
                if (pair.syncScale)
                    pair.characterTransform.localScale = Vector3.Lerp(charStartScales[i], pair.targetPosition.localScale, t);
            }

            for (int i = 0; i < accCount; i++)
            {
                var pair = postureSetting.accessoryPositions[i];
                if (pair?.accessoryTransform == null || pair.targetPosition == null) continue;

                pair.accessoryTransform.position = Vector3.Lerp(accStartPositions[i], pair.targetPosition.position, t);
                if (pair.syncRotation)
                    pair.accessoryTransform.rotation = Quaternion.Lerp(accStartRotations[i], pair.targetPosition.rotation, t);
                if (pair.syncScale)
                    pair.accessoryTransform.localScale = Vector3.Lerp(accStartScales[i], pair.targetPosition.localScale, t);
            }

            // Waits one frame between steps.
            yield return null;
        }

        // The final snap writes exact target values, so small lerp gaps are removed.
        ApplyPositionImmediate(postureSetting);
        // Cleared here, so a later HidePairCharacter does not try to stop a finished coroutine.
        currentMovementCoroutine = null;
    }

    /// <summary>
    /// Scans animator.parameters for an Int with this name, so a missing or differently typed
    /// parameter is skipped without calling SetInteger.
    /// </summary>
    private void SetIntIfExists(Animator animator, string parameterName, int value)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName)) return;

        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == parameterName && param.type == AnimatorControllerParameterType.Int)
            {
                animator.SetInteger(parameterName, value);
                return;
            }
        }
    }

    private void SetTriggerIfExists(Animator animator, string parameterName)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName)) return;

        foreach (AnimatorControllerParameter param in animator.parameters)
        {
            if (param.name == parameterName && param.type == AnimatorControllerParameterType.Trigger)
            {
                // Resets any pending trigger of the same name and then sets it again.
                animator.ResetTrigger(parameterName);
                animator.SetTrigger(parameterName);
                return;
            }
        }

        // Reached only when no Trigger-type parameter with this name exists.
        if (enableWarningLog) Debug.LogWarning("[PairCharacterController] Trigger未検出: " + parameterName);
    }

    private void OnDestroy()
    {
        // Removes only the delegates that Start added, leaving other listeners on the same
        // buttons. Each loop assumes the action array has the rule array's length, which the
        // Register methods ensure.
        if (showButtonRules != null && showButtonActions != null)
        {
            for (int i = 0; i < showButtonRules.Length; i++)
            {
                PairShowButtonRule rule = showButtonRules[i];
                UnityEngine.Events.UnityAction action = showButtonActions[i];
                if (rule != null && rule.button != null && action != null)
                    rule.button.onClick.RemoveListener(action);
            }
        }

        if (hideButtonRules != null && hideButtonActions != null)
        {
            for (int i = 0; i < hideButtonRules.Length; i++)
            {
                PairHideButtonRule rule = hideButtonRules[i];
                UnityEngine.Events.UnityAction action = hideButtonActions[i];
                if (rule != null && rule.button != null && action != null)
                    rule.button.onClick.RemoveListener(action);
            }
        }

        if (animationButtonRules != null && animationButtonActions != null)
        {
            for (int i = 0; i < animationButtonRules.Length; i++)
            {
                PairAnimationButtonRule rule = animationButtonRules[i];
                UnityEngine.Events.UnityAction action = animationButtonActions[i];
                if (rule != null && rule.button != null && action != null)
                    rule.button.onClick.RemoveListener(action);
            }
        }
    }
}

/// <summary>
/// A serializable pairing of a character index with an Animator.
/// </summary>
[System.Serializable]
public class CharacterAnimatorPair
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;
    [Tooltip("対象キャラクターに対応するAnimator")]
    public Animator animator;
}

/// <summary>
/// Links one button to one posture index. pairName is a plain label field.
/// </summary>
[System.Serializable]
public class PostureButtonPair
{
    [Tooltip("体勢を切り替えるボタン")]
    public UnityEngine.UI.Button button;
    [Tooltip("体勢インデックス（例: A=0, B=1, C=2...）")]
    public int postureIndex;
    [Tooltip("識別用の名前")]
    public string pairName = "体勢ボタン";
}

/// <summary>
/// Several buttons can share one actionIndex.
/// </summary>
[System.Serializable]
public class ActionButtonPair
{
    [Tooltip("同じactionIndexを再生する共通ボタン（複数設定可）")]
    public UnityEngine.UI.Button[] buttons;
    [Tooltip("アクションインデックス（例: Punch=0, Kick=1 ...）")]
    public int actionIndex;
    [Tooltip("識別用の名前")]
    public string pairName = "アクションボタン";
}

/// <summary>
/// Maps a posture index to an Animator state path, written in the same layer-prefixed form as
/// idleStateName above.
/// </summary>
[System.Serializable]
public class PostureIdleStatePair
{
    [Tooltip("体勢インデックス")]
    public int postureIndex;
    [Tooltip("対応するIdleステート名（例: Base Layer/PostureA/Idle）")]
    public string idleStateName;
}
