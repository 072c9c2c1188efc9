/*
 * Routes shared animation triggers and parameter changes to the Animator of whichever character a
 * BaseCharacterSwitcher reports as current. Character settings map a characterIndex to an
 * Animator. Each call reads CurrentIndex at that moment and takes the first setting whose index
 * matches, so switching characters needs no rebinding. Start binds each button pair to
 * OnButtonClicked by pair index and keeps the delegates in clickActions, so OnDestroy removes only
 * those listeners. Trigger calls without a switcher, a matching Animator or a trigger name log a
 * warning, while the parameter setters return silently.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// キャラクター別Animator設定
/// BaseCharacterSwitcher の characterInstances と対応するインデックスごとに Animator を紐づける
/// </summary>
[System.Serializable]
public class CharacterAnimatorSetting
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("対象キャラクターに対応するAnimator")]
    public Animator animator;
}

/// <summary>
/// ボタンと共通トリガーのペア設定
/// 操作先の Animator はクリック時に BaseCharacterSwitcher から動的に解決する
/// </summary>
[System.Serializable]
public class ButtonCommonAnimationPair
{
    [Tooltip("操作するボタン")]
    public Button button;

    [Tooltip("全キャラクター共通で発火させるトリガー名")]
    public string triggerName;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "共通アニメーション設定";
}

/// <summary>
/// 複数キャラクター対応版の Animator 制御クラス
/// BaseCharacterSwitcher から現在のキャラクターインデックスを取得し、
/// characterIndex == CurrentIndex に一致する CharacterAnimatorSetting の Animator
/// のみを対象にトリガー操作を行う。
/// </summary>
public class UIAnimationManagerMultiCharacter : MonoBehaviour
{
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("キャラクター別Animator設定")]
    [SerializeField] private CharacterAnimatorSetting[] characterAnimators;

    [Header("ボタンと共通トリガー設定")]
    [SerializeField] private ButtonCommonAnimationPair[] buttonAnimationPairs;

    /// <summary>
    /// Button.onClick.AddListener で登録したハンドラ（OnDestroy で個別に RemoveListener するために保持）
    /// </summary>
    private UnityEngine.Events.UnityAction[] clickActions;

    void Start()
    {
        // 任意: BaseCharacterSwitcher が未設定なら警告のみ
        if (baseCharacterSwitcher == null)
        {
            // Start goes on binding buttons regardless; without a switcher, clicks only log a
            // warning and change nothing.
            Debug.LogWarning("[UIAnimationManagerMultiCharacter] BaseCharacterSwitcherが設定されていません");
        }

        if (buttonAnimationPairs == null || buttonAnimationPairs.Length == 0)
        {
            // With no pairs, clickActions stays null, which OnDestroy treats as nothing to remove.
            return;
        }

        clickActions = new UnityEngine.Events.UnityAction[buttonAnimationPairs.Length];

        // 各ペアのボタンにイベントリスナーを登録（クロージャ用に index をローカルへ退避）
        for (int i = 0; i < buttonAnimationPairs.Length; i++)
        {
            int pairIndex = i;
            Button button = buttonAnimationPairs[i].button;
            if (button == null)
            {
                // A skipped slot leaves a null delegate at this index, and OnDestroy skips it as
                // well.
                continue;
            }

            // pairIndex is a fresh copy for each iteration, whereas capturing i would bind every
            // button to the value i has after the loop.
            UnityEngine.Events.UnityAction action = () => OnButtonClicked(pairIndex);
            clickActions[i] = action;
            button.onClick.AddListener(action);
        }
    }

    /// <summary>
    /// ボタンがクリックされた時の処理
    /// 現在キャラクターの Animator にのみ共通トリガーを発火する
    /// </summary>
    private void OnButtonClicked(int pairIndex)
    {
        // 範囲外・未設定は何もしない
        if (buttonAnimationPairs == null ||
            pairIndex < 0 ||
            pairIndex >= buttonAnimationPairs.Length)
        {
            return;
        }

        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[UIAnimationManagerMultiCharacter] BaseCharacterSwitcherが設定されていません");
            return;
        }

        ButtonCommonAnimationPair pair = buttonAnimationPairs[pairIndex];

        if (string.IsNullOrEmpty(pair.triggerName))
        {
            Debug.LogWarning($"[UIAnimationManagerMultiCharacter] 共通トリガー名が未設定です: {pair.pairName}");
            return;
        }

        // Read on every click rather than cached, so the trigger follows the current character.
        // For example, with settings {0: A, 2: B} and CurrentIndex 2, B receives the trigger,
        // while CurrentIndex 1 finds no match and only logs.
        int currentIndex = baseCharacterSwitcher.CurrentIndex;

        // characterIndex == CurrentIndex のみヒット
        Animator targetAnimator = GetAnimatorForCharacter(currentIndex);
        if (targetAnimator == null)
        {
            Debug.LogWarning(
                $"[UIAnimationManagerMultiCharacter] 現在キャラクター({currentIndex})向けAnimator未設定");
            return;
        }

        targetAnimator.SetTrigger(pair.triggerName);
    }

    /// <summary>
    /// 指定キャラクターインデックスに対応する Animator を返す
    /// </summary>
    private Animator GetAnimatorForCharacter(int characterIndex)
    {
        if (characterAnimators == null)
        {
            return null;
        }

        for (int j = 0; j < characterAnimators.Length; j++)
        {
            CharacterAnimatorSetting setting = characterAnimators[j];
            // A linear scan that returns the first match and skips null settings; a match whose
            // animator is null returns null, exactly like no match.
            if (setting != null && setting.characterIndex == characterIndex)
            {
                return setting.animator;
            }
        }

        return null;
    }

    /// <summary>
    /// アニメータートリガーを発火する（外部からも呼び出し可能・現在キャラクターの Animator のみ）
    /// </summary>
    public void TriggerAnimation(string triggerName)
    {
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[UIAnimationManagerMultiCharacter] BaseCharacterSwitcherが設定されていません");
            return;
        }

        Animator target = GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
        if (target == null)
        {
            Debug.LogWarning("[UIAnimationManagerMultiCharacter] 現在キャラクター向けAnimatorが設定されていません");
            return;
        }

        // Unlike OnButtonClicked, the name is checked after the Animator lookup, so a missing
        // Animator is reported first.
        if (string.IsNullOrEmpty(triggerName))
        {
            Debug.LogWarning("[UIAnimationManagerMultiCharacter] トリガー名が空です");
            return;
        }

        target.SetTrigger(triggerName);
    }

    /// <summary>
    /// Boolパラメータを設定する（現在キャラクターの Animator のみ）
    /// </summary>
    public void SetBool(string paramName, bool value)
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }

        Animator target = GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
        if (target == null)
        {
            return;
        }

        // The lookup runs per call, so the parameter lands only on the current character's
        // Animator, and the other characters keep their earlier values.
        target.SetBool(paramName, value);
    }

    /// <summary>
    /// Intパラメータを設定する（現在キャラクターの Animator のみ）
    /// </summary>
    public void SetInt(string paramName, int value)
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }

        Animator target = GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
        if (target == null)
        {
            return;
        }

        target.SetInteger(paramName, value);
    }

    /// <summary>
    /// Floatパラメータを設定する（現在キャラクターの Animator のみ）
    /// </summary>
    public void SetFloat(string paramName, float value)
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }

        Animator target = GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
        if (target == null)
        {
            return;
        }

        target.SetFloat(paramName, value);
    }

    /// <summary>
    /// トリガーをリセットする（現在キャラクターの Animator のみ）
    /// </summary>
    public void ResetTrigger(string triggerName)
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }

        Animator target = GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
        if (target == null)
        {
            return;
        }

        target.ResetTrigger(triggerName);
    }

    /// <summary>
    /// 現在キャラクターに対応する Animator の登録を差し替える（UIAnimationManager のメソッド名に合わせた便宜 API）
    /// </summary>
    public void SetTargetAnimator(Animator animator)
    {
        // A null animator is ignored rather than clearing the mapping.
        if (baseCharacterSwitcher == null || animator == null)
        {
            return;
        }

        int currentIndex = baseCharacterSwitcher.CurrentIndex;
        bool updated = false;

        if (characterAnimators != null)
        {
            for (int j = 0; j < characterAnimators.Length; j++)
            {
                CharacterAnimatorSetting setting = characterAnimators[j];
                // Only the first matching setting is replaced, which is the one
                // GetAnimatorForCharacter returns; no new setting is added when none matches.
                if (setting != null && setting.characterIndex == currentIndex)
                {
                    setting.animator = animator;
                    updated = true;
                    break;
                }
            }
        }

        if (!updated)
        {
            Debug.LogWarning($"[UIAnimationManagerMultiCharacter] 現在キャラクター({currentIndex})のAnimator設定が見つかりません");
        }
    }

    /// <summary>
    /// 現在キャラクターに対応する Animator を取得する（UIAnimationManager のメソッド名に合わせた便宜 API）
    /// </summary>
    public Animator GetTargetAnimator()
    {
        if (baseCharacterSwitcher == null)
        {
            return null;
        }

        // Returns null both when no setting matches and when the matching setting has no Animator.
        return GetAnimatorForCharacter(baseCharacterSwitcher.CurrentIndex);
    }

    private void OnDestroy()
    {
        // イベントリスナーを解除
        if (buttonAnimationPairs == null || clickActions == null)
        {
            return;
        }

        // clickActions was sized from buttonAnimationPairs at Start, so the indices line up with
        // the pairs.
        for (int i = 0; i < buttonAnimationPairs.Length; i++)
        {
            Button button = buttonAnimationPairs[i].button;
            UnityEngine.Events.UnityAction action = clickActions[i];

            if (button != null && action != null)
            {
                // RemoveListener takes off only the delegate added in Start and leaves other
                // listeners on the button in place.
                button.onClick.RemoveListener(action);
            }
        }
    }
}
