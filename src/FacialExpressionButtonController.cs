/*
 * Wires UI buttons to expression presets, with one group of button pairs per character index.
 * Start first collects, for each setting, the blend shape names used by all its presets' deltas
 * and registers them with that setting's FacialExpressionController. It then adds one shared
 * listener per pair to each of the pair's buttons and stores each delegate in a jagged array
 * indexed by setting, pair and button. On click, the listener compares the switcher's current
 * index with the setting's characterIndex, then applies the preset or clears the expression when
 * the preset is null, using the pair's duration. OnDestroy walks the same indices to remove
 * exactly those delegates.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// One preset and transition time shared by one or more buttons.
/// </summary>
[System.Serializable]
public class FacialExpressionButtonPair
{
    [Tooltip("表情を適用するUIボタン（複数設定可。どのボタンを押しても同じpresetが適用される）")]
    public Button[] buttons;

    [Tooltip("適用する表情プリセット（Noneで表情解除）")]
    public FacialExpressionPreset preset;

    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "表情ボタン";

    /// <summary>
    /// Passed through unchanged, and FacialExpressionController turns any negative value into its
    /// default duration.
    /// </summary>
    [Tooltip("遷移時間（秒）。負値でデフォルト値を使用")]
    public float duration = -1f;
}
/// <summary>
/// CharacterFacialExpressionButtonSettingでキャラクターごとにボタン設定を制御する
/// </summary>
[System.Serializable]
public class CharacterFacialExpressionButtonSetting
{
    /// <summary>
    /// Compared with BaseCharacterSwitcher.CurrentIndex at click time, not at Start.
    /// </summary>
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("このキャラクター用の表情コントローラー")]
    public FacialExpressionController expressionController;

    [Tooltip("このキャラクター用のボタンと表情プリセットのペアリスト")]
    public FacialExpressionButtonPair[] buttonPairs;
}

/// <summary>
/// All settings stay wired at once, and each click decides at runtime whether its owning character
/// is the active one.
/// </summary>
public class FacialExpressionButtonController : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("現在キャラクターの取得元")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("キャラクター別設定")]
    [Tooltip("キャラクターごとの表情コントローラーとボタン・プリセットのペア設定")]
    [SerializeField] private CharacterFacialExpressionButtonSetting[] characterSettings;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    // 登録済みboundListenerを保持（OnDestroyでRemoveListenerする際に構築時と完全一致させるため）
    private UnityEngine.Events.UnityAction[][][] registeredActions;

    private void Start()
    {
        // Only a warning is logged. Without a switcher, OnButtonClicked treats every owner as the
        // current character.
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[FacialExpressionButtonController] BaseCharacterSwitcherが設定されていません");
        }

        // 各setting/pairの値をローカル変数で束縛してからラムダに渡す
        if (characterSettings == null || characterSettings.Length == 0) return;

        // The outer index matches characterSettings, so OnDestroy can walk both arrays in step.
        registeredActions = new UnityEngine.Events.UnityAction[characterSettings.Length][][];

        for (int si = 0; si < characterSettings.Length; si++)
        {
            var setting = characterSettings[si];
            // A skipped setting leaves its slot null, and OnDestroy skips null slots.
            if (setting == null || setting.buttonPairs == null) continue;

            // 1回目: 管理対象BlendShape名を集約してExpressionControllerに登録
            if (setting.expressionController != null)
            {
                // The set removes duplicate names shared by several presets.
                var managedNames = new HashSet<string>();
                for (int pi = 0; pi < setting.buttonPairs.Length; pi++)
                {
                    var scanPair = setting.buttonPairs[pi];
                    if (scanPair == null || scanPair.preset == null) continue;
                    var deltas = scanPair.preset.deltas;
                    if (deltas == null) continue;
                    for (int di = 0; di < deltas.Length; di++)
                    {
                        var d = deltas[di];
                        if (d != null && !string.IsNullOrEmpty(d.blendShapeName))
                        {
                            managedNames.Add(d.blendShapeName);
                        }
                    }
                }
                // Registers the names even for pairs whose buttons are empty, so the controller
                // can reset those shapes after an expression is cleared.
                setting.expressionController.RegisterManagedBlendShapes(managedNames);
            }

            // Sized to all pairs, and skipped pairs keep null entries.
            registeredActions[si] = new UnityEngine.Events.UnityAction[setting.buttonPairs.Length][];

            for (int pi = 0; pi < setting.buttonPairs.Length; pi++)
            {
                var pair = setting.buttonPairs[pi];
                // Pairs without buttons get no listener and leave a null entry.
                if (pair == null || pair.buttons == null || pair.buttons.Length == 0) continue;

                // ローカル変数でキャプチャ（ループ変数の誤バインド防止）
                int capturedOwnerCharacterIndex = setting.characterIndex;
                var capturedController = setting.expressionController;
                var capturedPreset = pair.preset;
                var capturedDuration = pair.duration;
                var capturedPairName = pair.pairName;

                // One delegate per pair, shared by all its buttons. The captured values are fixed
                // at Start, so later changes to the setting do not reach this listener.
                UnityEngine.Events.UnityAction boundListener = () =>
                {
                    OnButtonClicked(capturedOwnerCharacterIndex, capturedController, capturedPreset, capturedDuration, capturedPairName);
                };

                registeredActions[si][pi] = new UnityEngine.Events.UnityAction[pair.buttons.Length];

                for (int bi = 0; bi < pair.buttons.Length; bi++)
                {
                    var btn = pair.buttons[bi];
                    if (btn == null) continue;
                    btn.onClick.AddListener(boundListener);
                    // Storing the exact instance lets RemoveListener match it later.
                    registeredActions[si][pi][bi] = boundListener;
                }
            }
        }
    }

    /// <summary>
    /// Runs for every wired button, whichever character is active.
    /// </summary>
    private void OnButtonClicked(int ownerCharacterIndex, FacialExpressionController controller, FacialExpressionPreset preset, float duration, string pairName)
    {
        // キャラクターチェック: 現在キャラと一致しない場合はスキップ
        int currentCharacterIndex = baseCharacterSwitcher != null ? baseCharacterSwitcher.CurrentIndex : ownerCharacterIndex;
        // With current index 1 and owner 0, the click is ignored.
        if (currentCharacterIndex != ownerCharacterIndex)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[FacialExprBtn] skip: current={currentCharacterIndex} != owner={ownerCharacterIndex} (pair='{pairName}')");
            }
            return;
        }

        if (controller == null)
        {
            Debug.LogWarning($"[FacialExprBtn] FacialExpressionController 未設定: character={ownerCharacterIndex}, pair='{pairName}'");
            return;
        }

        if (enableDebugLog)
        {
            Debug.Log($"[FacialExprBtn] apply: character={ownerCharacterIndex}, pair='{pairName}', preset='{(preset != null ? preset.name : "NULL(clear)")}'");
        }

        // A null preset means clear, which fades the active expression out over the same duration.
        if (preset != null)
        {
            controller.SetExpression(preset, duration);
        }
        else
        {
            controller.ClearExpression(duration);
        }
    }

    /// <summary>
    /// Removes only the delegates stored at Start.
    /// </summary>
    private void OnDestroy()
    {
        if (characterSettings == null || registeredActions == null) return;

        // Startで登録したUnityAction参照のみRemove（構築時と同一参照）
        for (int ci = 0; ci < characterSettings.Length; ci++)
        {
            var setting = characterSettings[ci];
            if (setting == null || setting.buttonPairs == null) continue;
            // Checks the bounds and nulls of the stored array at each level, since it may be
            // shorter or contain gaps.
            if (ci >= registeredActions.Length || registeredActions[ci] == null) continue;

            for (int pi = 0; pi < setting.buttonPairs.Length; pi++)
            {
                var pair = setting.buttonPairs[pi];
                if (pair == null || pair.buttons == null) continue;
                if (pi >= registeredActions[ci].Length || registeredActions[ci][pi] == null) continue;

                for (int bi = 0; bi < pair.buttons.Length; bi++)
                {
                    var btn = pair.buttons[bi];
                    // Buttons beyond the stored length were never wired.
                    if (bi >= registeredActions[ci][pi].Length) continue;
                    var listener = registeredActions[ci][pi][bi];
                    if (btn != null && listener != null)
                    {
                        // The stored instance is the one that was added, so this removal matches
                        // it.
                        btn.onClick.RemoveListener(listener);
                    }
                }
            }
        }
    }
}
