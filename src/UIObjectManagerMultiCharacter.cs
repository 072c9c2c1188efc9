/*
 * Wires buttons so that clicking one shows or hides a set of objects, but only while the
 * switcher's current character index equals the characterIndex of the setting that holds that
 * button's pair. Start attaches one listener per pair to each of its buttons and records every
 * delegate in a jagged array that mirrors settings, pairs and buttons. It then hides each target
 * that the current character does not list. Update polls the switcher every frame and repeats that
 * hiding sweep whenever the index changes. OnDestroy walks the same jagged array to detach the
 * delegates Start stored.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ボタンと表示/非表示オブジェクトのペア
/// </summary>
[System.Serializable]
public class UIButtonObjectPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "ボタン";

    [Tooltip("このペアを発火させるボタン（複数設定可）")]
    public Button[] buttons;

    [Tooltip("このボタンを押した時に表示/非表示を切り替えるオブジェクト（複数可）")]
    public GameObject[] targetObjects;

    [Tooltip("trueなら表示、falseなら非表示")]
    public bool showObjects = true;
}

/// <summary>
/// キャラクター別UI/オブジェクト設定
/// </summary>
[System.Serializable]
public class CharacterUIObjectSetting
{
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("このキャラクター用のボタン・オブジェクトのペアリスト")]
    public UIButtonObjectPair[] buttonObjectPairs;
}

/// <summary>
/// Each button-object pair acts only while its owning character is the one currently selected;
/// leaving that character hides its targets, except those the new character also lists.
/// </summary>
public class UIObjectManagerMultiCharacter : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("現在キャラクターの取得元")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;

    [Header("キャラクター別設定")]
    [Tooltip("キャラクターごとのボタン・オブジェクトのペア設定")]
    [SerializeField] private CharacterUIObjectSetting[] characterSettings;

    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;

    /// <summary>
    /// int.MinValue means no character has been observed yet; for a negative index
    /// HideAllObjectsExcept keeps nothing.
    /// </summary>
    private int lastObservedCharacterIndex = int.MinValue;

    /// <summary>
    /// Indexed [setting][pair][button] in the same positions as the inspector arrays, so OnDestroy
    /// can remove the same delegate instances. An entry stays null wherever Start skipped a
    /// setting, pair or button.
    /// </summary>
    private UnityEngine.Events.UnityAction[][][] registeredActions;

    private void Start()
    {
        // Only a warning: Start still registers listeners. Without a switcher every click applies,
        // because OnButtonClicked falls back to the owner index, and Update never runs a sweep.
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[UIObjectManagerMultiCharacter] BaseCharacterSwitcherが設定されていません");
        }

        // With no settings there is nothing to register. registeredActions stays null, which
        // OnDestroy checks, and no hide sweep runs.
        if (characterSettings == null || characterSettings.Length == 0)
            return;

        registeredActions = new UnityEngine.Events.UnityAction[characterSettings.Length][][];

        for (int settingIdx = 0; settingIdx < characterSettings.Length; settingIdx++)
        {
            CharacterUIObjectSetting setting = characterSettings[settingIdx];
            if (setting == null || setting.buttonObjectPairs == null)
                continue;

            registeredActions[settingIdx] = new UnityEngine.Events.UnityAction[setting.buttonObjectPairs.Length][];

            for (int pairIdx = 0; pairIdx < setting.buttonObjectPairs.Length; pairIdx++)
            {
                UIButtonObjectPair pair = setting.buttonObjectPairs[pairIdx];
                if (pair == null || pair.buttons == null || pair.buttons.Length == 0)
                    continue;

                // These copies are declared inside the loop body, so each lambda captures its own
                // values. C# for-loop variables are shared across iterations, so capturing
                // settingIdx or pairIdx directly would leave every lambda with the final counts.
                int ownerCharacterIndex = setting.characterIndex;
                int settingIndex = settingIdx;
                int pairIndex = pairIdx;

                // One delegate per pair is shared by all of that pair's buttons, so any of them
                // triggers the same pair.
                UnityEngine.Events.UnityAction action = () =>
                {
                    OnButtonClicked(settingIndex, pairIndex, ownerCharacterIndex);
                };

                // Sized to the pair's button count so slots line up with button positions; a null
                // button leaves a null slot.
                registeredActions[settingIdx][pairIdx] = new UnityEngine.Events.UnityAction[pair.buttons.Length];

                for (int btnIdx = 0; btnIdx < pair.buttons.Length; btnIdx++)
                {
                    Button targetButton = pair.buttons[btnIdx];
                    if (targetButton == null)
                        continue;
                    
                    targetButton.onClick.AddListener(action);
                    registeredActions[settingIdx][pairIdx][btnIdx] = action;
                }
            }
        }

        // Seeds the observed index before the first Update, so that frame sees no change and does
        // not run the sweep a second time. With no switcher the index stays int.MinValue, and the
        // sweep hides every target.
        lastObservedCharacterIndex = (baseCharacterSwitcher != null) ? baseCharacterSwitcher.CurrentIndex : int.MinValue;
        HideAllObjectsExcept(lastObservedCharacterIndex);
    }

    private void Update()
    {
        if (baseCharacterSwitcher == null)
            return;

        int current = baseCharacterSwitcher.CurrentIndex;
        // A change is detected by polling, so a switch and back within one frame goes unnoticed.
        if (current != lastObservedCharacterIndex)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[UIObjMC] character changed: {lastObservedCharacterIndex} -> {current}");
            }

            // As in the start-up sweep, objects the new character does not list are hidden. The new
            // character's objects are left as they were until its buttons are clicked.
            HideAllObjectsExcept(current);
            lastObservedCharacterIndex = current;
        }
    }

    /// <summary>
    /// ボタンクリック時の処理
    /// </summary>
    private void OnButtonClicked(int settingIndex, int pairIndex, int ownerCharacterIndex)
    {
        // Example: a pair owned by character 2 that is clicked while CurrentIndex is 0 is skipped;
        // once CurrentIndex is 2, its targets are set.
        int currentIndex = (baseCharacterSwitcher != null) ? baseCharacterSwitcher.CurrentIndex : ownerCharacterIndex;
        if (currentIndex != ownerCharacterIndex)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[UIObjMC] skip: current={currentIndex} != owner={ownerCharacterIndex} (setting={settingIndex}, pair={pairIndex})");
            }
            return;
        }

        // The setting and pair are re-read by position at click time, so their current targets and
        // showObjects are used rather than values fixed at Start. The bounds checks cover arrays
        // whose size has changed since then.
        if (characterSettings == null || settingIndex < 0 || settingIndex >= characterSettings.Length)
            return;

        CharacterUIObjectSetting setting = characterSettings[settingIndex];
        if (setting == null || setting.buttonObjectPairs == null)
            return;

        if (pairIndex < 0 || pairIndex >= setting.buttonObjectPairs.Length)
            return;

        UIButtonObjectPair pair = setting.buttonObjectPairs[pairIndex];
        if (pair == null || pair.targetObjects == null)
            return;

        if (enableDebugLog)
        {
            Debug.Log($"[UIObjMC] apply: char={ownerCharacterIndex}, pair='{pair.pairName}', show={pair.showObjects}, count={pair.targetObjects.Length}");
        }

        // Every non-null target gets the same state, so a pair with showObjects true can only
        // show, and toggling needs a second pair that hides.
        foreach (var obj in pair.targetObjects)
        {
            if (obj != null)
            {
                obj.SetActive(pair.showObjects);
            }
        }
    }

    /// <summary>
    /// Works in two passes. The first gathers every target listed by any setting whose
    /// characterIndex equals keepCharacterIndex, since several settings may share one index. The
    /// second deactivates every other non-null target across all settings. Example: if character 0
    /// lists A and character 1 lists A and B, switching to 0 hides only B, and A keeps whatever
    /// state it had.
    /// </summary>
    private void HideAllObjectsExcept(int keepCharacterIndex)
    {
        if (characterSettings == null)
            return;

        // A set, so an object listed by several pairs is added once and looked up quickly in the
        // second pass.
        System.Collections.Generic.HashSet<GameObject> keepTargets = new System.Collections.Generic.HashSet<GameObject>();
        if (keepCharacterIndex >= 0)
        {
            for (int settingIdx = 0; settingIdx < characterSettings.Length; settingIdx++)
            {
                CharacterUIObjectSetting setting = characterSettings[settingIdx];
                if (setting == null || setting.characterIndex != keepCharacterIndex || setting.buttonObjectPairs == null)
                    continue;

                for (int pairIdx = 0; pairIdx < setting.buttonObjectPairs.Length; pairIdx++)
                {
                    UIButtonObjectPair pair = setting.buttonObjectPairs[pairIdx];
                    if (pair == null || pair.targetObjects == null)
                        continue;

                    for (int i = 0; i < pair.targetObjects.Length; i++)
                    {
                        if (pair.targetObjects[i] != null)
                        {
                            keepTargets.Add(pair.targetObjects[i]);
                        }
                    }
                }
            }
        }

        for (int settingIdx = 0; settingIdx < characterSettings.Length; settingIdx++)
        {
            CharacterUIObjectSetting setting = characterSettings[settingIdx];
            if (setting == null || setting.buttonObjectPairs == null)
                continue;

            for (int pairIdx = 0; pairIdx < setting.buttonObjectPairs.Length; pairIdx++)
            {
                UIButtonObjectPair pair = setting.buttonObjectPairs[pairIdx];
                if (pair == null || pair.targetObjects == null)
                    continue;

                for (int i = 0; i < pair.targetObjects.Length; i++)
                {
                    GameObject obj = pair.targetObjects[i];
                    if (obj == null || keepTargets.Contains(obj))
                        continue;
                    
                    obj.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// クリーンアップ処理
    /// </summary>
    private void OnDestroy()
    {
        // Walks the inspector arrays alongside registeredActions and bounds-checks each level,
        // since either side may differ in size from what Start built. Only the stored delegates
        // are removed, so other listeners on the same buttons remain.
        if (characterSettings == null || registeredActions == null)
            return;

        for (int settingIdx = 0; settingIdx < characterSettings.Length; settingIdx++)
        {
            CharacterUIObjectSetting setting = characterSettings[settingIdx];
            if (setting == null || setting.buttonObjectPairs == null || settingIdx >= registeredActions.Length || registeredActions[settingIdx] == null)
                continue;

            for (int pairIdx = 0; pairIdx < setting.buttonObjectPairs.Length; pairIdx++)
            {
                UIButtonObjectPair pair = setting.buttonObjectPairs[pairIdx];
                if (pair == null || pair.buttons == null || pairIdx >= registeredActions[settingIdx].Length || registeredActions[settingIdx][pairIdx] == null)
                    continue;

                for (int btnIdx = 0; btnIdx < pair.buttons.Length; btnIdx++)
                {
                    Button targetButton = pair.buttons[btnIdx];
                    // The button is read now, but the delegate comes from the slot Start filled
                    // for that position.
                    if (btnIdx < registeredActions[settingIdx][pairIdx].Length)
                    {
                        UnityEngine.Events.UnityAction action = registeredActions[settingIdx][pairIdx][btnIdx];
                        if (targetButton != null && action != null)
                        {
                            targetButton.onClick.RemoveListener(action);
                        }
                    }
                }
            }
        }
    }
}
