/*
 * Turns UI button clicks into Animator parameter changes on the character that the
 * BaseCharacterSwitcher currently reports. It also passes posture changes on to the position,
 * pair-character and clothing controllers. Start hooks up the buttons and runs a first sync.
 * Update then polls the switcher's CurrentIndex, so any character change resets the new character
 * to the default posture, whether or not OnBaseCharacterChanged is called. Posture clicks run
 * ExecutePostureChange either directly or inside the transition coordinator's callback. Action
 * clicks write the action index and fire a trigger. The current posture index is state shared with
 * other components through CurrentPostureIndex.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// キャラクター切り替え対応の体勢・アクション制御
/// ボタンイベントから現在キャラクターのAnimatorを制御
/// SetCurrentCharacterから受け取るキャラクターインデックスと連動
/// </summary>
public class PostureActionControllerMultiCharacter : MonoBehaviour
{
    /// <summary>
    /// The switcher's CurrentIndex is read on every sync, posture change and Animator lookup. When
    /// the switcher is unassigned, Start only logs a warning, and all character-dependent work is
    /// skipped.
    /// </summary>
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("連携参照")]
    [Tooltip("体勢変更時に位置移動も同時実行するコントローラー")]
    [SerializeField] private PosturePositionControllerMultiCharacter posturePositionController;

    [Tooltip("体勢ボタン押下時にペアキャラクターの表示・位置・アニメーションを制御するコントローラー")]
    [SerializeField] private PairCharacterController pairCharacterController;

    [Tooltip("体勢変更時にフェード暗転と一括変更を行うコーディネーター（任意）")]
    [SerializeField] private PostureTransitionCoordinator transitionCoordinator;

    [Tooltip("体勢変更時に服のBlendShapeを切り替えるコントローラー（任意）")]
    [SerializeField] private ClothingBlendShapeController clothingBlendShapeController;

    [Tooltip("体勢変更時にボタン経由の服BlendShapeをリセットするコントローラー（任意）")]
    [SerializeField] private ClothingBlendShapeButtonController clothingBlendShapeButtonController;

    /// <summary>
    /// Entries are matched by characterIndex, not by array position, so they may appear in any
    /// order. When two entries name the same character, only the earlier one is used.
    /// </summary>
    [Header("キャラクター別Animator設定")]
    [SerializeField] private CharacterAnimatorPair[] characterAnimators;

    /// <summary>
    /// The position of a pair in this array is the pair index that its click handler captures. The
    /// posture index actually applied comes from the pair itself.
    /// </summary>
    [Header("体勢ボタン設定（全キャラクター共通）")]
    [SerializeField] private PostureButtonPair[] postureButtonPairs;

    /// <summary>
    /// A pair may list several buttons, and every one of them plays the same action index.
    /// </summary>
    [Header("共通アクションボタン設定（全キャラクター共通）")]
    [SerializeField] private ActionButtonPair[] actionButtonPairs;

    [Header("初期化設定")]
    [Tooltip("キャラクター表示時に適用する初期体勢（A=0を推奨）")]
    [SerializeField] private int defaultPostureIndex;
    [Tooltip("キャラクター表示時に適用する初期アクションインデックス")]
    [SerializeField] private int defaultActionIndex;

    [Tooltip("体勢ごとのIdleステート名。設定されていれば初期化時/体勢変更時にIdleへ遷移")]
    [SerializeField] private PostureIdleStatePair[] postureIdleStates;

    [Header("Animatorパラメータ名")]
    [SerializeField] private string postureIndexParameter = "PostureIndex";
    [SerializeField] private string actionIndexParameter = "ActionIndex";
    [SerializeField] private string playActionTrigger = "PlayAction";

    [Tooltip("Idleへ遷移する際のCrossFade時間")]
    [SerializeField] private float idleCrossFadeDuration = 0.1f;

    /// <summary>
    /// Delegates are stored at the same indices as their buttons so that OnDestroy removes exactly
    /// what was added. Slots for missing buttons stay null.
    /// </summary>
    private UnityAction[] postureActions;
    private UnityAction[][] actionActions;
    /// <summary>
    /// Starts at -1 so that the first sync in Start differs from the switcher's index and runs
    /// initialization, unless the switcher itself reports -1.
    /// </summary>
    private int lastCharacterIndex = -1;
    /// <summary>
    /// Read by PosturePositionControllerMultiCharacter for camera resets and limits. It must
    /// therefore follow every posture change and character reset.
    /// </summary>
    private int currentPostureIndex;

    public int CurrentPostureIndex => currentPostureIndex;

    private void Start()
    {
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[PostureActionControllerMultiCharacter] BaseCharacterSwitcherが設定されていません");
        }

        currentPostureIndex = defaultPostureIndex;

        RegisterPostureButtons();
        RegisterActionButtons();
        // Registration comes first, so the buttons are live by the time the first character is
        // initialized.
        SyncCurrentCharacter();
    }

    private void Update()
    {
        // Polling catches character changes that bypass OnBaseCharacterChanged. It costs only one
        // comparison per frame while the index stays the same.
        SyncCurrentCharacter();
    }

    private void RegisterPostureButtons()
    {
        if (postureButtonPairs == null || postureButtonPairs.Length == 0)
        {
            return;
        }

        postureActions = new UnityAction[postureButtonPairs.Length];
        for (int i = 0; i < postureButtonPairs.Length; i++)
        {
            // A per-iteration copy is needed because the lambda captures variables. Capturing i
            // directly would make every handler see the loop's final value.
            int pairIndex = i;
            PostureButtonPair pair = postureButtonPairs[i];
            if (pair.button == null)
            {
                Debug.LogWarning($"[PostureActionControllerMultiCharacter] 体勢ボタンが未設定です: Index={i}");
                continue;
            }

            UnityAction action = () => OnPostureButtonClicked(pairIndex);
            postureActions[i] = action;
            pair.button.onClick.AddListener(action);
        }
    }

    private void RegisterActionButtons()
    {
        if (actionButtonPairs == null || actionButtonPairs.Length == 0)
        {
            return;
        }

        actionActions = new UnityAction[actionButtonPairs.Length][];

        for (int i = 0; i < actionButtonPairs.Length; i++)
        {
            int pairIndex = i;
            ActionButtonPair pair = actionButtonPairs[i];
            // A pair without buttons leaves a null row in actionActions, and OnDestroy skips such
            // rows.
            if (pair.buttons == null || pair.buttons.Length == 0)
            {
                Debug.LogWarning($"[PostureActionControllerMultiCharacter] アクションボタンが未設定です: Index={i}");
                continue;
            }

            actionActions[i] = new UnityAction[pair.buttons.Length];

            for (int bIndex = 0; bIndex < pair.buttons.Length; bIndex++)
            {
                var button = pair.buttons[bIndex];
                if (button == null)
                {
                    Debug.LogWarning($"[PostureActionControllerMultiCharacter] アクションボタンにnullがあります: PairIndex={i}, ButtonIndex={bIndex}");
                    continue;
                }

                // Every button in the pair captures the same pair index, so they all trigger the
                // same action.
                UnityAction action = () => OnActionButtonClicked(pairIndex);
                actionActions[i][bIndex] = action;
                button.onClick.AddListener(action);
            }
        }
    }

    private void SyncCurrentCharacter()
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }

        int current = baseCharacterSwitcher.CurrentIndex;
        // Returns without work when the index is unchanged. Initialization runs once per change,
        // not once per frame.
        if (current == lastCharacterIndex)
        {
            return;
        }

        lastCharacterIndex = current;
        // SetCurrentCharacterWithoutEventで変更された場合も、ここでAnimator初期化を確実に実行する。
        InitializeCurrentCharacterAnimator();
    }

    /// <summary>
    /// BaseCharacterSwitcherのイベントから呼ばれる（キャラクタ切り替え時）
    /// </summary>
    public void OnBaseCharacterChanged(int characterIndex)
    {
        // Recording the index first stops the next Update poll from initializing a second time.
        // The Animator and other lookups still use the switcher's CurrentIndex, not this argument.
        lastCharacterIndex = characterIndex;
        InitializeCurrentCharacterAnimator();
    }

    private void OnPostureButtonClicked(int pairIndex)
    {
        // Guards against an index that no longer fits the array, for example after the array is
        // reassigned at runtime.
        if (postureButtonPairs == null || pairIndex < 0 || pairIndex >= postureButtonPairs.Length)
        {
            return;
        }

        var pair = postureButtonPairs[pairIndex];

        // 体勢変更をコルーチンに委譲（フェード設定に応じて暗転→一括変更→復帰）
        if (transitionCoordinator != null)
        {
            // The change is deferred into the coordinator's callback. The current character and
            // the Animator are therefore resolved when the callback runs, not at click time.
            transitionCoordinator.RunTransition(() => ExecutePostureChange(pair));
        }
        else
        {
            // コーディネーター未設定時は従来通り即時変更
            ExecutePostureChange(pair);
        }
    }

    private void ExecutePostureChange(PostureButtonPair pair)
    {
        // Updated even when no Animator is found, so position and clothing still follow the chosen
        // posture.
        currentPostureIndex = pair.postureIndex;

        // 体勢インデックスをAnimatorに設定
        Animator animator = GetCurrentCharacterAnimator();
        if (animator != null)
        {
            SetIntIfExists(animator, postureIndexParameter, currentPostureIndex);
            MoveToIdleForPosture(animator, currentPostureIndex);
        }

        if (posturePositionController != null)
        {
            // Moves objects for the new posture, using the character index that the position
            // controller reads from its own switcher reference.
            posturePositionController.MoveToPosturePosition(currentPostureIndex);
        }

        // 赤ちゃん・抱っこの切り替え（PairCharacterControllerに委譲）
        if (pairCharacterController != null && baseCharacterSwitcher != null)
        {
            pairCharacterController.OnPostureChangedForCurrentCharacter(
                baseCharacterSwitcher.CurrentIndex,
                currentPostureIndex);
        }

        // 服BlendShape切り替え（ClothingBlendShapeController）
        if (clothingBlendShapeController != null && baseCharacterSwitcher != null)
        {
            // The clothing controller and the clothing button controller both receive the same
            // character and posture, in the same order as during character initialization.
            clothingBlendShapeController.ApplyForCharacter(
                baseCharacterSwitcher.CurrentIndex,
                currentPostureIndex);
        }

        // ボタン経由の服BlendShape保持をリセット
        if (clothingBlendShapeButtonController != null && baseCharacterSwitcher != null)
        {
            clothingBlendShapeButtonController.ApplyForCharacter(
                baseCharacterSwitcher.CurrentIndex,
                currentPostureIndex);
        }
    }

    private void OnActionButtonClicked(int pairIndex)
    {
        if (actionButtonPairs == null || pairIndex < 0 || pairIndex >= actionButtonPairs.Length)
        {
            return;
        }

        // With no Animator for the current character, an action click does nothing; unlike posture
        // clicks, it has no side effects elsewhere.
        Animator animator = GetCurrentCharacterAnimator();
        if (animator == null)
        {
            return;
        }

        var pair = actionButtonPairs[pairIndex];

        // 体勢インデックスを現在値に保ってからアクションを実行
        SetIntIfExists(animator, postureIndexParameter, currentPostureIndex);
        SetIntIfExists(animator, actionIndexParameter, pair.actionIndex);
        SetTriggerIfExists(animator, playActionTrigger);
    }

    private void InitializeCurrentCharacterAnimator()
    {
        Animator animator = GetCurrentCharacterAnimator();
        if (animator != null)
        {
            // Posture and action parameters are both reset, so a new character starts from the
            // defaults rather than from values left by earlier clicks.
            currentPostureIndex = defaultPostureIndex;
            SetIntIfExists(animator, postureIndexParameter, defaultPostureIndex);
            SetIntIfExists(animator, actionIndexParameter, defaultActionIndex);
            MoveToIdleForPosture(animator, defaultPostureIndex);
        }
        else if (baseCharacterSwitcher != null)
        {
            Debug.LogWarning($"[PostureActionControllerMultiCharacter] キャラクター({baseCharacterSwitcher.CurrentIndex})のAnimatorが未設定です");
        }

        // キャラクター表示時に初期体勢の位置へ移動
        currentPostureIndex = defaultPostureIndex;
        if (posturePositionController != null)
        {
            posturePositionController.MoveToPosturePosition(defaultPostureIndex);
        }

        // キャラクター表示時は常に初期体勢で赤ちゃん・抱っこを表示する
        // （前のキャラが体勢切り替えしたとしても引き継がない）
        if (pairCharacterController != null)
        {
            // Hiding all pair characters first keeps those shown for the previous character from
            // staying visible. Only the default posture's pair characters are then shown again.
            pairCharacterController.HideAllPairCharacters();
            if (baseCharacterSwitcher != null)
            {
                pairCharacterController.OnPostureChangedForCurrentCharacter(
                    baseCharacterSwitcher.CurrentIndex,
                    defaultPostureIndex);
            }
        }

        // 服BlendShape初期化
        if (clothingBlendShapeController != null && baseCharacterSwitcher != null)
        {
            clothingBlendShapeController.ApplyForCharacter(
                baseCharacterSwitcher.CurrentIndex,
                defaultPostureIndex);
        }

        // ボタン経由の服BlendShape保持をリセット
        if (clothingBlendShapeButtonController != null && baseCharacterSwitcher != null)
        {
            clothingBlendShapeButtonController.ApplyForCharacter(
                baseCharacterSwitcher.CurrentIndex,
                defaultPostureIndex);
        }
    }

    /// <summary>
    /// Linear search keyed by the switcher's CurrentIndex. Null entries are skipped, and the result
    /// is null when no entry matches or the matching entry has no Animator.
    /// </summary>
    private Animator GetCurrentCharacterAnimator()
    {
        if (baseCharacterSwitcher == null || characterAnimators == null)
        {
            return null;
        }

        int current = baseCharacterSwitcher.CurrentIndex;
        for (int i = 0; i < characterAnimators.Length; i++)
        {
            var pair = characterAnimators[i];
            if (pair == null)
            {
                continue;
            }

            if (pair.characterIndex == current)
            {
                return pair.animator;
            }
        }

        return null;
    }

    private void MoveToIdleForPosture(Animator animator, int postureIndex)
    {
        if (animator == null || postureIdleStates == null)
        {
            return;
        }

        for (int i = 0; i < postureIdleStates.Length; i++)
        {
            var pair = postureIdleStates[i];
            // Skips entries for other postures and entries without a state name. The first usable
            // entry ends the search.
            if (pair == null || pair.postureIndex != postureIndex || string.IsNullOrEmpty(pair.idleStateName))
            {
                continue;
            }

            int stateHash = Animator.StringToHash(pair.idleStateName);
            // Only layer 0 is checked. When that layer lacks the state, nothing happens and later
            // entries for the same posture are not tried, because the method returns after this
            // check.
            if (animator.HasState(0, stateHash))
            {
                animator.CrossFade(stateHash, idleCrossFadeDuration, 0);
            }

            return;
        }
    }

    /// <summary>
    /// Writes only when the controller has an Int parameter of this exact name. Characters whose
    /// controllers lack some parameters can then share this component.
    /// </summary>
    private void SetIntIfExists(Animator animator, string parameterName, int value)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName))
        {
            return;
        }

        if (!HasParameter(animator, parameterName, AnimatorControllerParameterType.Int))
        {
            return;
        }

        animator.SetInteger(parameterName, value);
    }

    private void SetTriggerIfExists(Animator animator, string parameterName)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName))
        {
            return;
        }

        if (!HasParameter(animator, parameterName, AnimatorControllerParameterType.Trigger))
        {
            return;
        }

        // Clearing the trigger before setting it leaves it set exactly once, whatever state it was
        // in before.
        animator.ResetTrigger(parameterName);
        animator.SetTrigger(parameterName);
    }

    /// <summary>
    /// Both the name and the type must match. A Float or Bool parameter with the same name counts
    /// as absent.
    /// </summary>
    private bool HasParameter(Animator animator, string parameterName, AnimatorControllerParameterType type)
    {
        if (animator == null || string.IsNullOrEmpty(parameterName))
        {
            return false;
        }

        var parameters = animator.parameters;
        for (int i = 0; i < parameters.Length; i++)
        {
            if (parameters[i].name == parameterName && parameters[i].type == type)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Removes only the delegates stored during registration. It walks the same indices, so each
    /// stored delegate meets the button it was added to.
    /// </summary>
    private void OnDestroy()
    {
        if (postureButtonPairs != null && postureActions != null)
        {
            for (int i = 0; i < postureButtonPairs.Length; i++)
            {
                var button = postureButtonPairs[i].button;
                var action = postureActions[i];
                if (button != null && action != null)
                {
                    button.onClick.RemoveListener(action);
                }
            }
        }

        if (actionButtonPairs != null && actionActions != null)
        {
            for (int i = 0; i < actionButtonPairs.Length; i++)
            {
                var pair = actionButtonPairs[i];
                // Skips pairs that had no buttons when registered, since their rows in
                // actionActions are null.
                if (pair.buttons == null || actionActions[i] == null)
                {
                    continue;
                }

                for (int b = 0; b < pair.buttons.Length; b++)
                {
                    var button = pair.buttons[b];
                    var action = actionActions[i][b];
                    if (button != null && action != null)
                    {
                        button.onClick.RemoveListener(action);
                    }
                }
            }
        }
    }
}
