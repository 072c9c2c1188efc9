/*
 * Lets inspector-configured UI buttons each set one BlendShape weight on a clothing
 * SkinnedMeshRenderer, grouped by character and posture settings. At Start every binding's button
 * gets a listener closure that captures its array indices and the configured character and posture
 * indices. A click applies the binding's value only when the live character from
 * BaseCharacterSwitcher and the live posture (0 when no posture controller is set) both match.
 * ApplyForCharacter and the reset buttons zero every BlendShape named by any binding of a
 * character. The closures are kept in arrays parallel to the settings so OnDestroy can remove
 * exactly the same delegate instances.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// 各服（プールから取得した服）のBlendShapeをボタンで変更するコントローラー
/// ボタン → renderer（SkinnedMeshRenderer）→ BlendShape名 → value（0~100）の対応をキャラクター別・体勢別に設定する
/// </summary>
public class ClothingBlendShapeButtonController : MonoBehaviour
{
    /// <summary>
    /// Without this reference a click only logs a warning and does nothing, and
    /// ResetCurrentCharacter returns at once.
    /// </summary>
    [Header("必須参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    /// <summary>
    /// When left empty the current posture is treated as 0, so only bindings whose postureIndex is
    /// 0 can ever apply.
    /// </summary>
    [Tooltip("現在体勢を取得するための参照")]
    [SerializeField] private PostureActionControllerMultiCharacter postureActionController;

    /// <summary>
    /// Entries are looked up by their characterIndex field, not by array position. When two entries
    /// share a characterIndex, GetCharacterSetting returns only the first, but buttons from both
    /// are still registered.
    /// </summary>
    [Header("キャラクター別 ボタンBlendShape設定")]
    [SerializeField] private CharacterClothingButtonSetting[] characterSettings;

    [Header("リセットボタン")]
    [Tooltip("押すと現在キャラの全bindings BlendShapeを0に戻すボタン（複数設定可）")]
    [SerializeField] private Button[] resetButtons;

    [Header("デバッグ設定")]
    [Tooltip("BlendShape名が見つからない等の警告ログを表示する")]
    [SerializeField] private bool enableWarningLog = true;

    // ボタン登録済みの UnityAction リスナー（OnDestroy 時に解除するために保持）
    private UnityAction[][][] bindingActions;  // [charArrayIndex][postureArrayIndex][bindingIndex]
    /// <summary>
    /// Indexed like resetButtons; a slot stays null where its button is null.
    /// </summary>
    private UnityAction[] resetButtonActions;

    // ─────────────────────────────────────────────
    // ライフサイクル
    // ─────────────────────────────────────────────

    private void Start()
    {
        // Listeners are registered once here. Settings arrays changed later are not re-registered,
        // which is why OnDestroy bounds its loops by both the settings and the stored delegate
        // arrays.
        RegisterBindingButtons();
        RegisterResetButtons();
    }

    // ─────────────────────────────────────────────
    // 公開メソッド
    // ─────────────────────────────────────────────

    /// <summary>
    /// キャラクター切替・体勢切替の際に呼び出す
    /// 適用先characterIndexでボタン登録済みbindingsの全renderer/BlendShapeを0へリセットする。
    /// postureIndexは使用しない。
    /// </summary>
    public void ApplyForCharacter(int characterIndex, int postureIndex)
    {
        // Finds the first setting whose characterIndex equals the argument; with no match nothing
        // is reset.
        CharacterClothingButtonSetting charSetting = GetCharacterSetting(characterIndex);
        if (charSetting == null)
            return;

        // このキャラクターのbindingsに登録された全BlendShapeを0へリセット
        if (charSetting.postureSettings == null)
            return;

        // The set deduplicates renderer and name pairs so each shape is zeroed once. For example,
        // two postures both binding the same renderer with the same shape name produce a single
        // SetBlendShapeWeight call.
        var resetTargetSet = new System.Collections.Generic.HashSet<(SkinnedMeshRenderer renderer, string blendShapeName)>();
        for (int i = 0; i < charSetting.postureSettings.Length; i++)
        {
            PostureClothingButtonSetting ps = charSetting.postureSettings[i];
            if (ps == null || ps.bindings == null)
                continue;
            for (int j = 0; j < ps.bindings.Length; j++)
            {
                ClothingBlendShapeButtonBinding b = ps.bindings[j];
                // A binding needs no button to be reset here, only a renderer and a non-empty
                // shape name.
                if (b == null || b.renderer == null || string.IsNullOrEmpty(b.blendShapeName))
                    continue;
                if (resetTargetSet.Add((b.renderer, b.blendShapeName)))
                    SetBlendShapeWeight(b.renderer, b.blendShapeName, 0f);
            }
        }
    }

    /// <summary>
    /// 現在キャラの全bindings BlendShapeを0に戻す
    /// </summary>
    public void ResetCurrentCharacter()
    {
        if (baseCharacterSwitcher == null)
            return;
        // 0 is passed only to fill the parameter; ApplyForCharacter does not read it.
        ApplyForCharacter(baseCharacterSwitcher.CurrentIndex, 0);  // postureIndexは使用しない
    }

    // ─────────────────────────────────────────────
    // ボタン登録
    // ─────────────────────────────────────────────

    private void RegisterBindingButtons()
    {
        if (characterSettings == null)
            return;

        // The outer array has one slot per setting; slots for null settings or null posture lists
        // stay null, and OnDestroy skips them.
        bindingActions = new UnityAction[characterSettings.Length][][];
        for (int ci = 0; ci < characterSettings.Length; ci++)
        {
            CharacterClothingButtonSetting charSet = characterSettings[ci];
            if (charSet == null || charSet.postureSettings == null)
                continue;

            bindingActions[ci] = new UnityAction[charSet.postureSettings.Length][];
            for (int pi = 0; pi < charSet.postureSettings.Length; pi++)
            {
                PostureClothingButtonSetting postSet = charSet.postureSettings[pi];
                if (postSet == null || postSet.bindings == null)
                    continue;

                bindingActions[ci][pi] = new UnityAction[postSet.bindings.Length];
                for (int bi = 0; bi < postSet.bindings.Length; bi++)
                {
                    ClothingBlendShapeButtonBinding binding = postSet.bindings[bi];
                    if (binding == null || binding.button == null)
                        continue;

                    // クロージャ変数キャプチャ対策
                    int capturedChar = ci;
                    int capturedPost = pi;
                    int capturedBind = bi;
                    // The character and posture index values are captured at registration, so
                    // edits to them after Start do not change which state a button responds to.
                    // The array indices are re-validated on every click.
                    int capturedCharIdx = charSet.characterIndex;
                    int capturedPostIdx = postSet.postureIndex;

                    // The delegate is stored so the identical instance can be passed to
                    // RemoveListener in OnDestroy; a newly created lambda would not match the
                    // registered one.
                    UnityAction action = () => OnBindingButtonClicked(
                        capturedChar, capturedPost, capturedBind,
                        capturedCharIdx, capturedPostIdx);

                    bindingActions[ci][pi][bi] = action;
                    binding.button.onClick.AddListener(action);
                }
            }
        }
    }

    /// <summary>
    /// Each non-null reset button gets its own delegate, and all of them call
    /// ResetCurrentCharacter.
    /// </summary>
    private void RegisterResetButtons()
    {
        if (resetButtons == null || resetButtons.Length == 0)
            return;

        resetButtonActions = new UnityAction[resetButtons.Length];
        for (int i = 0; i < resetButtons.Length; i++)
        {
            Button btn = resetButtons[i];
            if (btn == null)
                continue;

            UnityAction action = () => OnResetButtonClicked();
            resetButtonActions[i] = action;
            btn.onClick.AddListener(action);
        }
    }

    // ─────────────────────────────────────────────
    // BlendShape適用
    // ─────────────────────────────────────────────

    private void OnBindingButtonClicked(
        int charArrayIndex, int postureArrayIndex, int bindingIndex,
        int characterIndex, int postureIndex)
    {
        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog)
                Debug.LogWarning("[ClothingBlendShapeButtonController] BaseCharacterSwitcherが設定されていません");
            return;
        }

        // 現在のキャラクター・体勢と一致しない場合は無視
        if (baseCharacterSwitcher.CurrentIndex != characterIndex)
            return;
        // Posture falls back to 0 when the controller is missing, matching the filter used for
        // bindings with postureIndex 0.
        int currentPostureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;
        if (currentPostureIndex != postureIndex)
            return;

        // The captured indices are checked against the current arrays, since those arrays are read
        // at click time rather than captured.
        if (characterSettings == null ||
            charArrayIndex < 0 || charArrayIndex >= characterSettings.Length)
            return;

        CharacterClothingButtonSetting charSet = characterSettings[charArrayIndex];
        if (charSet == null || charSet.postureSettings == null ||
            postureArrayIndex < 0 || postureArrayIndex >= charSet.postureSettings.Length)
            return;

        PostureClothingButtonSetting postSet = charSet.postureSettings[postureArrayIndex];
        if (postSet == null || postSet.bindings == null ||
            bindingIndex < 0 || bindingIndex >= postSet.bindings.Length)
            return;

        ClothingBlendShapeButtonBinding binding = postSet.bindings[bindingIndex];
        if (binding == null || binding.renderer == null || string.IsNullOrEmpty(binding.blendShapeName))
            return;

        // The value is written as configured; nothing here clamps it.
        SetBlendShapeWeight(binding.renderer, binding.blendShapeName, binding.value);
    }

    private void OnResetButtonClicked()
    {
        ResetCurrentCharacter();
    }

    /// <summary>
    /// Resolves the shape name to an index on the renderer's shared mesh. A missing mesh or name
    /// logs a warning when enabled and writes nothing. Callers check the renderer for null before
    /// calling.
    /// </summary>
    private void SetBlendShapeWeight(SkinnedMeshRenderer renderer, string blendShapeName, float value)
    {
        Mesh mesh = renderer.sharedMesh;
        if (mesh == null)
        {
            if (enableWarningLog)
                Debug.LogWarning($"[ClothingBlendShapeButtonController] sharedMeshがnull: renderer={renderer.name}");
            return;
        }

        int index = mesh.GetBlendShapeIndex(blendShapeName);
        if (index < 0)
        {
            if (enableWarningLog)
                Debug.LogWarning($"[ClothingBlendShapeButtonController] BlendShape未検出: renderer={renderer.name}, name={blendShapeName}");
            return;
        }

        renderer.SetBlendShapeWeight(index, value);
    }

    // ─────────────────────────────────────────────
    // ヘルパー
    // ─────────────────────────────────────────────

    private CharacterClothingButtonSetting GetCharacterSetting(int characterIndex)
    {
        // Linear search returning the first non-null match, or null when the array is null or no
        // entry matches.
        if (characterSettings == null)
            return null;
        foreach (var cs in characterSettings)
        {
            if (cs != null && cs.characterIndex == characterIndex)
                return cs;
        }
        return null;
    }

    private void OnDestroy()
    {
        // 登録済みリスナーを全て解除
        if (characterSettings != null && bindingActions != null)
        {
            // Each loop bound takes the smaller of the settings length and the stored delegate
            // length, so arrays resized after Start cannot index out of range.
            for (int ci = 0; ci < characterSettings.Length && ci < bindingActions.Length; ci++)
            {
                CharacterClothingButtonSetting charSet = characterSettings[ci];
                UnityAction[][] postActions = bindingActions[ci];
                if (charSet == null || charSet.postureSettings == null || postActions == null)
                    continue;

                for (int pi = 0; pi < charSet.postureSettings.Length && pi < postActions.Length; pi++)
                {
                    PostureClothingButtonSetting postSet = charSet.postureSettings[pi];
                    UnityAction[] bindActions = postActions[pi];
                    if (postSet == null || postSet.bindings == null || bindActions == null)
                        continue;

                    for (int bi = 0; bi < postSet.bindings.Length && bi < bindActions.Length; bi++)
                    {
                        ClothingBlendShapeButtonBinding binding = postSet.bindings[bi];
                        UnityAction action = bindActions[bi];
                        if (binding != null && binding.button != null && action != null)
                            binding.button.onClick.RemoveListener(action);
                    }
                }
            }
        }

        if (resetButtons != null && resetButtonActions != null)
        {
            // Walks reset buttons and stored delegates in parallel, stopping at the shorter of the
            // two.
            for (int i = 0; i < resetButtons.Length && i < resetButtonActions.Length; i++)
            {
                Button btn = resetButtons[i];
                UnityAction action = resetButtonActions[i];
                if (btn != null && action != null)
                    btn.onClick.RemoveListener(action);
            }
        }
    }
}
