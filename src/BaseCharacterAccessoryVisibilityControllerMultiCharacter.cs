/*
 * Shows or hides accessory GameObjects per character and posture, driven by UI buttons and by
 * watching two external indices every frame. Start wires click listeners, hides every object
 * reachable through posture button groups, and records the current character and posture indices.
 * Update then compares those indices each frame and hides the button-driven objects of the state
 * just left. Apply buttons call ApplyAccessoryVisibility with the current character and posture,
 * while exclusive posture buttons show one rule's targets and hide the others in the same group.
 * OnDestroy removes exactly the listener delegates stored during registration, so the stored
 * action arrays mirror the settings arrays.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// PostureControllerMultiCharacter用：ベース文字キャラクター別アクセサリー表示制御
/// 
/// 機能：
/// - BaseCharacterSwitcherの現在キャラクターを参照して、ベース文字キャラクター別の表示制御を行う
/// - UIボタンクリック時に、現在キャラクター＋現在体勢に応じて必要な非表示＋表示を反映する
/// - 体勢別の排他ボタンで、対象オブジェクトを切り替える
/// - キャラクター・体勢の変化を監視し、前の状態のボタンオブジェクトを非表示にする
/// </summary>
public class BaseCharacterAccessoryVisibilityControllerMultiCharacter : MonoBehaviour
{
    // =========================
    // 参照
    // =========================

    [Header("必須参照")]
    [SerializeField]
    private BaseCharacterSwitcher baseCharacterSwitcher;

    [Tooltip("現在体勢を取得するための参照")]
    [SerializeField]
    private PostureActionControllerMultiCharacter postureActionController;

    // =========================
    // UIボタン転送設定
    // =========================

    [Header("UIボタン設定")]
    [SerializeField]
    private BaseAccessoryApplyButtonRule[] applyButtonRules;

    // =========================
    // キャラクター別アクセサリー表示設定
    // =========================

    [Header("キャラクター別アクセサリー表示設定")]
    [SerializeField]
    private BaseCharacterAccessoryVisibilitySetting[] characterSettings;

    // =========================
    // デバッグ
    // =========================

    [Header("デバッグ設定")]
    [Tooltip("設定不足時に警告ログを表示する")]
    [SerializeField]
    private bool enableWarningLog = true;

    /// <summary>
    /// Delegates added to applyButtonRules[i].button are stored at the same index so OnDestroy can
    /// remove the identical instance; an entry stays null where the rule or its button was missing
    /// at Start.
    /// </summary>
    private UnityEngine.Events.UnityAction[] applyButtonActions;
    /// <summary>
    /// Listener delegates are indexed [character setting][group][rule][button], mirroring
    /// characterSettings. Every button of one rule shares the same delegate, and null slots mark
    /// entries skipped at registration.
    /// </summary>
    private UnityEngine.Events.UnityAction[][][][] postureButtonActions;
    /// <summary>
    /// int.MinValue means "not observed yet"; the hide helpers return early for negative indices,
    /// so a change away from this value hides nothing.
    /// </summary>
    private int lastObservedCharacterIndex = int.MinValue;
    private int lastObservedPostureIndex = int.MinValue;

    // =========================
    // ライフサイクル
    // =========================

    private void Start()
    {
        RegisterApplyButtons();
        RegisterPostureButtonGroups();
        // Every button-group target starts hidden, so nothing driven by an exclusive rule is
        // visible until one of its buttons is clicked.
        HideAllPostureButtonObjects();

        if (baseCharacterSwitcher != null)
        {
            // Seeding the observed indices here keeps the first Update from treating the starting
            // state as a change.
            lastObservedCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        }

        if (postureActionController != null)
        {
            lastObservedPostureIndex = postureActionController.CurrentPostureIndex;
        }
    }

    private void Update()
    {
        // キャラクターが変わったとき、前キャラクターの姿勢ボタンオブジェクトを非表示にする
        if (baseCharacterSwitcher != null)
        {
            int currentCharacter = baseCharacterSwitcher.CurrentIndex;
            if (currentCharacter != lastObservedCharacterIndex)
            {
                if (enableWarningLog)
                {
                    Debug.Log($"[BaseAccVisMC] character changed: {lastObservedCharacterIndex} -> {currentCharacter}");
                }

                // Hides every group of the character that was just left, across all its postures;
                // while lastObservedCharacterIndex is still int.MinValue the call has no effect.
                HidePostureButtonObjectsForCharacter(lastObservedCharacterIndex);
                lastObservedCharacterIndex = currentCharacter;

                if (postureActionController != null)
                {
                    // The posture is re-read here so a posture that changed together with the
                    // character is not treated as a second change below; e.g. going from character
                    // 0 posture 2 to character 1 posture 1 hides all of character 0's groups and
                    // then returns at the posture comparison.
                    lastObservedPostureIndex = postureActionController.CurrentPostureIndex;
                }
            }
        }

        if (postureActionController == null)
        {
            return;
        }

        int currentPosture = postureActionController.CurrentPostureIndex;
        if (currentPosture == lastObservedPostureIndex)
        {
            return;
        }

        if (enableWarningLog)
        {
            Debug.Log($"[BaseAccVisMC] posture changed: {lastObservedPostureIndex} -> {currentPosture}");
        }

        // 変化を検知したら前フレーム状態のボタンオブジェクトを非表示にする
        HidePostureButtonObjectsForCharacterAndPosture(lastObservedCharacterIndex, lastObservedPostureIndex);

        // The hide above used lastObservedCharacterIndex, which already equals the current
        // character, so only that character's groups for the previous posture were hidden; storing
        // the new posture makes the next frame compare against it.
        lastObservedPostureIndex = currentPosture;
    }

    private void OnDestroy()
    {
        // Removal pairs applyButtonRules[i] with applyButtonActions[i], which RegisterApplyButtons
        // sized to the same length as long as the serialized array is unchanged after Start.
        if (applyButtonRules != null && applyButtonActions != null)
        {
            for (int i = 0; i < applyButtonRules.Length; i++)
            {
                BaseAccessoryApplyButtonRule rule = applyButtonRules[i];
                UnityEngine.Events.UnityAction action = applyButtonActions[i];
                if (rule != null && rule.button != null && action != null)
                {
                    rule.button.onClick.RemoveListener(action);
                }
            }
        }

        // postureButtonActions stays null when characterSettings was null or empty at Start, in
        // which case no posture listeners were added.
        if (characterSettings == null || postureButtonActions == null)
        {
            return;
        }

        for (int c = 0; c < characterSettings.Length; c++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[c];
            // The length checks guard against settings arrays that grew after registration;
            // entries with no stored delegate were never subscribed and are skipped.
            if (setting == null || setting.postureButtonGroups == null ||
                c >= postureButtonActions.Length || postureButtonActions[c] == null)
            {
                continue;
            }

            for (int g = 0; g < setting.postureButtonGroups.Length; g++)
            {
                BasePostureButtonGroup group = setting.postureButtonGroups[g];
                if (group == null || group.buttonRules == null ||
                    g >= postureButtonActions[c].Length || postureButtonActions[c][g] == null)
                {
                    continue;
                }

                for (int r = 0; r < group.buttonRules.Length; r++)
                {
                    BasePostureExclusiveButtonRule rule = group.buttonRules[r];
                    if (rule == null || rule.buttons == null ||
                        r >= postureButtonActions[c][g].Length || postureButtonActions[c][g][r] == null)
                    {
                        continue;
                    }

                    for (int b = 0; b < rule.buttons.Length; b++)
                    {
                        Button button = rule.buttons[b];
                        if (b >= postureButtonActions[c][g][r].Length)
                        {
                            continue;
                        }

                        UnityEngine.Events.UnityAction action = postureButtonActions[c][g][r][b];
                        if (button != null && action != null)
                        {
                            button.onClick.RemoveListener(action);
                        }
                    }
                }
            }
        }
    }

    // =========================
    // 公開メソッド
    // =========================

    public void ApplyAccessoryVisibility(int characterIndex, int postureIndex)
    {
        // Lookup matches the characterIndex field of each setting, not its position in the array.
        BaseCharacterAccessoryVisibilitySetting characterSetting = GetCharacterSetting(characterIndex);

        if (characterSetting == null)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning(
                    $"[{nameof(BaseCharacterAccessoryVisibilityControllerMultiCharacter)}] " +
                    $"キャラクター({characterIndex})の設定がありません");
            }
            return;
        }

        if (characterSetting.postureSettings == null || characterSetting.postureSettings.Length == 0)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning(
                    $"[{nameof(BaseCharacterAccessoryVisibilityControllerMultiCharacter)}] " +
                    $"キャラクター({characterIndex})のpostureSettingsが未設定です");
            }
            return;
        }

        // 全体勢のアクセサリーを先に非表示にする
        for (int p = 0; p < characterSetting.postureSettings.Length; p++)
        {
            BasePostureAccessoryVisibilitySetting posSetting = characterSetting.postureSettings[p];
            if (posSetting != null && posSetting.accessoryEntries != null)
            {
                for (int j = 0; j < posSetting.accessoryEntries.Length; j++)
                {
                    BaseAccessoryVisibilityEntry entry = posSetting.accessoryEntries[j];
                    if (entry != null && entry.accessoryObject != null)
                    {
                        entry.accessoryObject.SetActive(false);
                    }
                }
            }
        }

        // Because every posture's entries were turned off above, an object ends up with the
        // visible flag of the selected posture only; e.g. posture 0 lists A visible and posture 1
        // lists B visible, so applying posture 1 turns A and B off and then B on.
        BasePostureAccessoryVisibilitySetting postureSetting = GetPostureSetting(characterSetting, postureIndex);

        if (postureSetting == null)
        {
            if (enableWarningLog)
            {
                Debug.Log(
                    $"[{nameof(BaseCharacterAccessoryVisibilityControllerMultiCharacter)}] " +
                    $"体勢設定なし: Character={characterIndex}, Posture={postureIndex}");
            }
            // With no matching posture setting the listed accessories all stay hidden, since the
            // hide loop has already run.
            return;
        }

        if (postureSetting.accessoryEntries == null)
        {
            return;
        }

        for (int i = 0; i < postureSetting.accessoryEntries.Length; i++)
        {
            BaseAccessoryVisibilityEntry entry = postureSetting.accessoryEntries[i];
            if (entry == null || entry.accessoryObject == null)
            {
                continue;
            }

            // An entry with visible false is turned off explicitly; if the same object appears
            // twice in this posture's entries, the later entry decides.
            entry.accessoryObject.SetActive(entry.visible);
        }
    }

    // =========================
    // UIボタン登録・解除
    // =========================

    private void RegisterApplyButtons()
    {
        if (applyButtonRules == null || applyButtonRules.Length == 0)
        {
            return;
        }

        // Sized to the rule array so index i lines up with applyButtonRules[i] for later removal.
        applyButtonActions = new UnityEngine.Events.UnityAction[applyButtonRules.Length];

        for (int i = 0; i < applyButtonRules.Length; i++)
        {
            BaseAccessoryApplyButtonRule rule = applyButtonRules[i];
            if (rule == null || rule.button == null)
            {
                if (enableWarningLog)
                {
                    Debug.LogWarning(
                        $"[{nameof(BaseCharacterAccessoryVisibilityControllerMultiCharacter)}] " +
                        $"ボタン未設定: Index={i}");
                }

                continue;
            }

            // The loop variable is copied so each closure keeps its own index rather than sharing
            // i.
            int localIndex = i;
            UnityEngine.Events.UnityAction action = () =>
            {
                OnApplyButtonClicked(localIndex);
            };

            applyButtonActions[i] = action;
            rule.button.onClick.AddListener(action);
        }
    }

    private void RegisterPostureButtonGroups()
    {
        if (characterSettings == null || characterSettings.Length == 0)
        {
            return;
        }

        postureButtonActions = new UnityEngine.Events.UnityAction[characterSettings.Length][][][];

        for (int c = 0; c < characterSettings.Length; c++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[c];
            if (setting == null || setting.postureButtonGroups == null)
            {
                continue;
            }

            postureButtonActions[c] = new UnityEngine.Events.UnityAction[setting.postureButtonGroups.Length][][];

            for (int g = 0; g < setting.postureButtonGroups.Length; g++)
            {
                BasePostureButtonGroup group = setting.postureButtonGroups[g];
                if (group == null || group.buttonRules == null)
                {
                    continue;
                }

                postureButtonActions[c][g] = new UnityEngine.Events.UnityAction[group.buttonRules.Length][];

                for (int r = 0; r < group.buttonRules.Length; r++)
                {
                    BasePostureExclusiveButtonRule rule = group.buttonRules[r];
                    if (rule == null || rule.buttons == null || rule.buttons.Length == 0)
                    {
                        continue;
                    }

                    // Owner indices come from the setting and group fields at registration and are
                    // baked into the closure, so later edits to those fields do not change which
                    // state a button answers to; the array positions are captured separately to
                    // look the rule up again on click.
                    int ownerCharacterIndex = setting.characterIndex;
                    int ownerPostureIndex = group.postureIndex;
                    int characterSettingIndex = c;
                    int groupIndex = g;
                    int ruleIndex = r;
                    UnityEngine.Events.UnityAction action = () =>
                    {
                        OnPostureExclusiveButtonClicked(characterSettingIndex, groupIndex, ruleIndex, ownerCharacterIndex, ownerPostureIndex);
                    };

                    postureButtonActions[c][g][r] = new UnityEngine.Events.UnityAction[rule.buttons.Length];

                    for (int b = 0; b < rule.buttons.Length; b++)
                    {
                        Button button = rule.buttons[b];
                        if (button == null)
                        {
                            continue;
                        }

                        // The same delegate is added to each non-null button of the rule, so any
                        // of them triggers that rule.
                        button.onClick.AddListener(action);
                        postureButtonActions[c][g][r][b] = action;
                    }
                }
            }
        }
    }

    private void OnApplyButtonClicked(int ruleIndex)
    {
        // The rule itself is only bounds-checked; every apply button applies the character and
        // posture read at click time.
        if (applyButtonRules == null || ruleIndex < 0 || ruleIndex >= applyButtonRules.Length)
        {
            return;
        }

        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning(
                    $"[{nameof(BaseCharacterAccessoryVisibilityControllerMultiCharacter)}] " +
                    $"{nameof(BaseCharacterSwitcher)}が設定されていません");
            }

            return;
        }

        int currentCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        // Without a posture controller the posture is taken as 0.
        int currentPostureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;

        ApplyAccessoryVisibility(currentCharacterIndex, currentPostureIndex);
    }

    // =========================
    // 体勢別排他ボタン
    // =========================

    private void OnPostureExclusiveButtonClicked(int characterSettingIndex, int groupIndex, int ruleIndex, int ownerCharacterIndex, int ownerPostureIndex)
    {
        if (baseCharacterSwitcher == null)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning($"[BaseAccVisMC] {nameof(BaseCharacterSwitcher)}が設定されていません");
            }

            return;
        }

        int currentCharacterIndex = baseCharacterSwitcher.CurrentIndex;
        // Posture 0 is assumed when no controller is set, so only groups with postureIndex 0 can
        // pass the owner check in that case.
        int currentPostureIndex = postureActionController != null ? postureActionController.CurrentPostureIndex : 0;

        // 所属キャラクター・体勢が現在と一致しない場合は無視する
        if (currentCharacterIndex != ownerCharacterIndex || currentPostureIndex != ownerPostureIndex)
        {
            if (enableWarningLog)
            {
                Debug.Log($"[BaseAccVisMC] skip: char(current={currentCharacterIndex}, owner={ownerCharacterIndex}), posture(current={currentPostureIndex}, owner={ownerPostureIndex})");
            }

            return;
        }

        // The captured array positions are re-validated because the settings arrays may have
        // changed since the delegate was created.
        if (characterSettings == null || characterSettingIndex < 0 || characterSettingIndex >= characterSettings.Length)
        {
            return;
        }

        BaseCharacterAccessoryVisibilitySetting setting = characterSettings[characterSettingIndex];
        if (setting == null || setting.postureButtonGroups == null)
        {
            return;
        }

        if (groupIndex < 0 || groupIndex >= setting.postureButtonGroups.Length)
        {
            return;
        }

        BasePostureButtonGroup group = setting.postureButtonGroups[groupIndex];
        if (group == null || group.buttonRules == null)
        {
            return;
        }

        if (ruleIndex < 0 || ruleIndex >= group.buttonRules.Length)
        {
            return;
        }

        BasePostureExclusiveButtonRule activeRule = group.buttonRules[ruleIndex];
        if (activeRule == null)
        {
            return;
        }

        if (enableWarningLog)
        {
            Debug.Log($"[BaseAccVisMC] activate: char={ownerCharacterIndex}, posture={ownerPostureIndex}, rule='{activeRule.ruleName}'");
        }

        // 他ルールの対象を非表示（選択ルールと共有するオブジェクトは除く）
        HashSet<GameObject> activeObjects = BuildGameObjectSet(activeRule.targetObjects);
        // Targets shared with the chosen rule are excluded from hiding; e.g. rule 0 targets X and
        // Y, rule 1 targets Y and Z, so clicking rule 1 hides X, leaves Y alone, then activates Y
        // and Z.
        for (int i = 0; i < group.buttonRules.Length; i++)
        {
            if (i == ruleIndex)
            {
                continue;
            }

            BasePostureExclusiveButtonRule otherRule = group.buttonRules[i];
            if (otherRule == null || otherRule.targetObjects == null)
            {
                continue;
            }

            for (int j = 0; j < otherRule.targetObjects.Length; j++)
            {
                GameObject target = otherRule.targetObjects[j];
                if (target != null && !activeObjects.Contains(target))
                {
                    target.SetActive(false);
                }
            }
        }

        // The chosen rule's targets are enabled after the other rules' targets have been hidden.
        if (activeRule.targetObjects != null)
        {
            for (int i = 0; i < activeRule.targetObjects.Length; i++)
            {
                GameObject target = activeRule.targetObjects[i];
                if (target != null)
                {
                    target.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Turns off every target of every rule in every group, regardless of character or posture.
    /// </summary>
    private void HideAllPostureButtonObjects()
    {
        if (characterSettings == null)
        {
            return;
        }

        for (int c = 0; c < characterSettings.Length; c++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[c];
            if (setting == null || setting.postureButtonGroups == null)
            {
                continue;
            }

            for (int g = 0; g < setting.postureButtonGroups.Length; g++)
            {
                BasePostureButtonGroup group = setting.postureButtonGroups[g];
                if (group != null && group.buttonRules != null)
                {
                    HideRuleObjects(group.buttonRules);
                }
            }
        }
    }

    private void HidePostureButtonObjectsForCharacter(int characterIndex)
    {
        // Negative indices, including the int.MinValue start value, do nothing; every setting with
        // a matching characterIndex is processed, not just the first.
        if (characterIndex < 0 || characterSettings == null)
        {
            return;
        }

        for (int c = 0; c < characterSettings.Length; c++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[c];
            if (setting == null || setting.characterIndex != characterIndex || setting.postureButtonGroups == null)
            {
                continue;
            }

            for (int g = 0; g < setting.postureButtonGroups.Length; g++)
            {
                BasePostureButtonGroup group = setting.postureButtonGroups[g];
                if (group != null && group.buttonRules != null)
                {
                    HideRuleObjects(group.buttonRules);
                }
            }
        }
    }

    private void HidePostureButtonObjectsForCharacterAndPosture(int characterIndex, int postureIndex)
    {
        // Works like the character-wide hide but only on groups whose postureIndex matches; a
        // negative posture index returns immediately.
        if (characterIndex < 0 || postureIndex < 0 || characterSettings == null)
        {
            return;
        }

        for (int c = 0; c < characterSettings.Length; c++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[c];
            if (setting == null || setting.characterIndex != characterIndex || setting.postureButtonGroups == null)
            {
                continue;
            }

            for (int g = 0; g < setting.postureButtonGroups.Length; g++)
            {
                BasePostureButtonGroup group = setting.postureButtonGroups[g];
                if (group != null && group.postureIndex == postureIndex && group.buttonRules != null)
                {
                    HideRuleObjects(group.buttonRules);
                }
            }
        }
    }

    private static void HideRuleObjects(BasePostureExclusiveButtonRule[] rules)
    {
        // Callers check the rules array for null before calling, since this loop does not.
        for (int i = 0; i < rules.Length; i++)
        {
            BasePostureExclusiveButtonRule rule = rules[i];
            if (rule == null || rule.targetObjects == null)
            {
                continue;
            }

            for (int j = 0; j < rule.targetObjects.Length; j++)
            {
                GameObject target = rule.targetObjects[j];
                if (target != null)
                {
                    target.SetActive(false);
                }
            }
        }
    }

    private static HashSet<GameObject> BuildGameObjectSet(GameObject[] objs)
    {
        // Null entries are dropped; when objs is null the set is empty, so every other rule's
        // targets get hidden.
        HashSet<GameObject> set = new HashSet<GameObject>();
        if (objs != null)
        {
            for (int i = 0; i < objs.Length; i++)
            {
                if (objs[i] != null)
                {
                    set.Add(objs[i]);
                }
            }
        }

        return set;
    }

    // =========================
    // キャラクター・体勢別アクセサリー表示
    // =========================

    private BaseCharacterAccessoryVisibilitySetting GetCharacterSetting(int characterIndex)
    {
        if (characterSettings == null)
        {
            return null;
        }

        // Linear search returning the first setting whose characterIndex matches; with duplicate
        // indices the later settings are never used here, though the hide helpers still process
        // them.
        for (int i = 0; i < characterSettings.Length; i++)
        {
            BaseCharacterAccessoryVisibilitySetting setting = characterSettings[i];
            if (setting != null && setting.characterIndex == characterIndex)
            {
                return setting;
            }
        }

        return null;
    }

    private BasePostureAccessoryVisibilitySetting GetPostureSetting(
        BaseCharacterAccessoryVisibilitySetting characterSetting,
        int postureIndex)
    {
        if (characterSetting == null || characterSetting.postureSettings == null)
        {
            return null;
        }

        // The first posture setting with a matching postureIndex wins; null is returned when none
        // matches.
        for (int i = 0; i < characterSetting.postureSettings.Length; i++)
        {
            BasePostureAccessoryVisibilitySetting posSetting = characterSetting.postureSettings[i];
            if (posSetting != null && posSetting.postureIndex == postureIndex)
            {
                return posSetting;
            }
        }

        return null;
    }
}
