/*
 * Makes clicking a button show its own group of objects and hide the objects of the other groups
 * for the same character. One shared click action is built per pair in Start, added to each of
 * that pair's buttons, and stored in a jagged array so OnDestroy can remove the same delegates.
 * Update polls the switcher's current index, and when it changes it hides the targets belonging to
 * the previous character. A click first checks that the pair's owner is the current character,
 * then hides the other pairs' targets and activates its own.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 排他ボタンと表示オブジェクトのペア
/// </summary>
[System.Serializable]
public class ExclusiveUIObjectPair
{
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "排他ボタン";
    
    /// <summary>
    /// Each button listed here gets the same delegate instance, so pressing any of them runs
    /// identical logic with the same setting and pair indices.
    /// </summary>
    [Tooltip("このペアを発火させるボタン（複数設定可。どれを押しても同じ targetObjects が表示される）")]
    public Button[] buttons;
    
    [Tooltip("このボタンを押した時に表示するオブジェクト（複数可）。同キャラクター内の他ペアの targetObjects は全て非表示になる。")]
    public GameObject[] targetObjects;
}

/// <summary>
/// キャラクター別排他UI/オブジェクト設定
/// </summary>
[System.Serializable]
public class CharacterExclusiveUIObjectSetting
{
    /// <summary>
    /// Compared against the switcher's CurrentIndex when a click arrives and when the character
    /// changes; it is independent of this entry's position in the settings array.
    /// </summary>
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;
    
    [Tooltip("このキャラクター用の排他ボタン・オブジェクトのペアリスト")]
    public ExclusiveUIObjectPair[] pairs;
}

/// <summary>
/// マルチキャラクター用の排他UI/オブジェクト管理
/// 同じキャラクター・同じペア内のボタンは、
/// ペア内のどのボタンを押しても targetObjects が必ず表示され、
/// 排他対象（同キャラクター内の他ペア）は必ず非表示になる。
/// </summary>
public class ExclusiveUIObjectManagerMultiCharacter : MonoBehaviour
{
    [Header("必須参照")]
    [Tooltip("現在キャラクターの取得元")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;
    
    [Header("キャラクター別設定")]
    [Tooltip("キャラクターごとの排他ボタン・オブジェクトのペア設定")]
    [SerializeField] private CharacterExclusiveUIObjectSetting[] characterSettings;
    
    [Header("起動時設定")]
    [Tooltip("起動時に、現在キャラクターの全オブジェクトを非表示にしてから始める")]
    [SerializeField] private bool hideAllOnStart = true;
    
    [Header("デバッグ")]
    [SerializeField] private bool enableDebugLog = false;
    
    // 設定インデックスごと + ペアインデックスごとの、登録済みActionを保持（Destroy時に解除するため）
    private UnityEngine.Events.UnityAction[][][] registeredActions;  // [settingIndex][pairIndex][buttonIndex]
    
    /// <summary>
    /// int.MinValue stands for no character observed; it is negative, so passing it to
    /// HideObjectsForCharacter does nothing.
    /// </summary>
    private int lastObservedCharacterIndex = int.MinValue;

    private void Start()
    {
        if (baseCharacterSwitcher == null)
        {
            Debug.LogWarning("[ExclusiveUIObjMC] BaseCharacterSwitcherが設定されていません");
        }
        
        // With no settings, registeredActions stays null, no listeners are added, and the start-up
        // hiding and current-index recording are skipped, so OnDestroy later returns early.
        if (characterSettings == null || characterSettings.Length == 0)
        {
            return;
        }
        
        registeredActions = new UnityEngine.Events.UnityAction[characterSettings.Length][][];
        
        for (int i = 0; i < characterSettings.Length; i++)
        {
            CharacterExclusiveUIObjectSetting setting = characterSettings[i];
            if (setting == null || setting.pairs == null)
            {
                continue;
            }
            
            registeredActions[i] = new UnityEngine.Events.UnityAction[setting.pairs.Length][];
            
            for (int p = 0; p < setting.pairs.Length; p++)
            {
                ExclusiveUIObjectPair pair = setting.pairs[p];
                if (pair == null || pair.buttons == null || pair.buttons.Length == 0)
                {
                    continue;
                }
                
                // Fresh locals inside the loop give each lambda its own captured copies; capturing
                // i and p directly would leave every closure reading the values the loops ended
                // on.
                int settingIndex = i;          // クロージャキャプチャ用
                int pairIndex = p;             // クロージャキャプチャ用
                int ownerCharacterIndex = setting.characterIndex;  // このペアのキャラクター
                
                // ペアごとに「ペア内のボタン共通」のActionを1つ作成（全ボタンで共有）
                UnityEngine.Events.UnityAction action = () => OnButtonClicked(settingIndex, pairIndex, ownerCharacterIndex);
                
                registeredActions[i][p] = new UnityEngine.Events.UnityAction[pair.buttons.Length];
                
                for (int b = 0; b < pair.buttons.Length; b++)
                {
                    Button button = pair.buttons[b];
                    if (button == null)
                    {
                        continue;
                    }
                    
                    // Adding the shared action to several buttons means one click runs the handler
                    // once, while each button still needs its own RemoveListener call with this
                    // same instance.
                    button.onClick.AddListener(action);
                    registeredActions[i][p][b] = action;
                }
            }
        }
        
        // 起動時：現在キャラクターを記録し、設定に応じて全オブジェクトを非表示にしておく
        lastObservedCharacterIndex = baseCharacterSwitcher != null ? baseCharacterSwitcher.CurrentIndex : int.MinValue;
        
        if (hideAllOnStart)
        {
            // This hides every target of every configured character, not only the current one, so
            // no group is visible until a button is pressed.
            HideAllRegisteredObjects();
        }
    }
    
    /// <summary>
    /// 毎フレーム、現在キャラクターの変化を検知して表示状態を自動リセットする
    /// （キャラクター切り替え時に、古いキャラの表示対象が残らないようにする）
    /// </summary>
    private void Update()
    {
        if (baseCharacterSwitcher == null)
        {
            return;
        }
        
        int currentIndex = baseCharacterSwitcher.CurrentIndex;
        
        // Only the old character's objects are hidden; the new character's objects keep whatever
        // state they had. For example, going from character 0 to 2 hides all targets of settings
        // whose characterIndex is 0.
        if (currentIndex != lastObservedCharacterIndex)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[ExclusiveUIObjMC] character changed: {lastObservedCharacterIndex} -> {currentIndex}");
            }
            
            HideObjectsForCharacter(lastObservedCharacterIndex);
            lastObservedCharacterIndex = currentIndex;
        }
    }

    /// <summary>
    /// ボタン押下時の処理
    /// - ペア内のボタンが押された → そのペアの targetObjects を「必ず」表示
    /// - そのキャラクター（owner）の他ペアの targetObjects は、表示対象に含まれない限り非表示
    /// 
    /// さらに、ボタンが属しているキャラクターが現在編集中のキャラ以外だった場合は、
    /// （他キャラクターの設定から呼ばれてしまったケースに備え）何もしない＝排他処理しない。
    /// </summary>
    private void OnButtonClicked(int settingIndex, int pairIndex, int ownerCharacterIndex)
    {
        // ボタンが属しているキャラクターが現在キャラクターと異なる場合はスキップ
        int currentIndex = baseCharacterSwitcher != null ? baseCharacterSwitcher.CurrentIndex : ownerCharacterIndex;
        if (currentIndex != ownerCharacterIndex)
        {
            if (enableDebugLog)
            {
                Debug.Log($"[ExclusiveUIObjMC] skip: current={currentIndex} != owner={ownerCharacterIndex} (setting={settingIndex}, pair={pairIndex})");
            }
            return;
        }
        
        if (characterSettings == null || settingIndex < 0 || settingIndex >= characterSettings.Length)
        {
            return;
        }
        
        CharacterExclusiveUIObjectSetting setting = characterSettings[settingIndex];
        if (setting == null || setting.pairs == null)
        {
            return;
        }
        
        if (pairIndex < 0 || pairIndex >= setting.pairs.Length)
        {
            return;
        }
        
        ExclusiveUIObjectPair pair = setting.pairs[pairIndex];
        if (pair == null)
        {
            return;
        }
        
        if (enableDebugLog)
        {
            Debug.Log($"[ExclusiveUIObjMC] activate: char={ownerCharacterIndex}, pair='{pair.pairName}'");
        }
        
        // 表示対象（このペアの targetObjects）を完全なセットにして保持
        // これにより排他で非表示にする際、表示対象と重複するオブジェクトを非表示にしない（表示優先）
        HashSet<GameObject> showTargets = BuildGameObjectSet(pair.targetObjects);
        
        // このキャラクターの他のペアに含まれる targetObjects は、表示対象に含まれない限りすべて非表示
        for (int i = 0; i < setting.pairs.Length; i++)
        {
            if (i == pairIndex)
            {
                continue;  // このペアは表示する側（常に対象外）
            }
            
            ExclusiveUIObjectPair other = setting.pairs[i];
            if (other == null || other.targetObjects == null)
            {
                continue;
            }
            
            for (int o = 0; o < other.targetObjects.Length; o++)
            {
                GameObject target = other.targetObjects[o];
                if (target == null)
                {
                    continue;
                }
                
                // 表示対象に含まれているオブジェクトは、常に非表示にしない（表示を最優先）
                if (showTargets.Contains(target))
                {
                    continue;
                }
                
                target.SetActive(false);
            }
        }
        
        // 押したペアの targetObjects を必ず表示
        if (pair.targetObjects != null)
        {
            for (int t = 0; t < pair.targetObjects.Length; t++)
            {
                GameObject target = pair.targetObjects[t];
                if (target == null)
                {
                    continue;
                }
                
                target.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 指定キャラクターの設定に登録されている全 targetObjects を非表示にする
    /// （キャラクター切り替え時のリセット用）
    /// </summary>
    private void HideObjectsForCharacter(int characterIndex)
    {
        // Negative indices, including the int.MinValue start value, are ignored. Every settings
        // entry with a matching characterIndex is processed, not only the first one.
        if (characterIndex < 0 || characterSettings == null)
        {
            return;
        }
        
        for (int i = 0; i < characterSettings.Length; i++)
        {
            CharacterExclusiveUIObjectSetting setting = characterSettings[i];
            if (setting == null || setting.characterIndex != characterIndex || setting.pairs == null)
            {
                continue;
            }
            
            for (int p = 0; p < setting.pairs.Length; p++)
            {
                ExclusiveUIObjectPair pair = setting.pairs[p];
                if (pair == null || pair.targetObjects == null)
                {
                    continue;
                }
                
                for (int t = 0; t < pair.targetObjects.Length; t++)
                {
                    GameObject target = pair.targetObjects[t];
                    if (target == null)
                    {
                        continue;
                    }
                    
                    target.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// 全ての登録済み targetObjects を非表示にする（起動時用など）
    /// </summary>
    private void HideAllRegisteredObjects()
    {
        // Start calls this once, and only when hideAllOnStart is set.
        if (characterSettings == null)
        {
            return;
        }
        
        for (int i = 0; i < characterSettings.Length; i++)
        {
            CharacterExclusiveUIObjectSetting setting = characterSettings[i];
            if (setting == null || setting.pairs == null)
            {
                continue;
            }
            
            for (int p = 0; p < setting.pairs.Length; p++)
            {
                ExclusiveUIObjectPair pair = setting.pairs[p];
                if (pair == null || pair.targetObjects == null)
                {
                    continue;
                }
                
                for (int t = 0; t < pair.targetObjects.Length; t++)
                {
                    GameObject target = pair.targetObjects[t];
                    if (target == null)
                    {
                        continue;
                    }
                    
                    target.SetActive(false);
                }
            }
        }
    }
    
    /// <summary>
    /// GameObject配列をHashSetに変換（表示/排他の判定用）
    /// </summary>
    private static HashSet<GameObject> BuildGameObjectSet(GameObject[] objs)
    {
        // Null entries are dropped, and duplicates collapse into one, so membership tests in
        // OnButtonClicked only see real objects.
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

    /// <summary>
    /// Inspectorで登録された全ボタンのListenerを解除（OnDestroy）
    /// </summary>
    private void OnDestroy()
    {
        // registeredActions is null when Start returned early, and then no listeners exist to
        // remove.
        if (characterSettings == null || registeredActions == null)
        {
            return;
        }
        
        for (int i = 0; i < characterSettings.Length; i++)
        {
            CharacterExclusiveUIObjectSetting setting = characterSettings[i];
            // The length checks keep the loop inside the arrays built in Start even when the
            // settings arrays are longer than they were then.
            if (setting == null || setting.pairs == null || i >= registeredActions.Length || registeredActions[i] == null)
            {
                continue;
            }
            
            for (int p = 0; p < setting.pairs.Length; p++)
            {
                ExclusiveUIObjectPair pair = setting.pairs[p];
                if (pair == null || pair.buttons == null || p >= registeredActions[i].Length || registeredActions[i][p] == null)
                {
                    continue;
                }
                
                for (int b = 0; b < pair.buttons.Length; b++)
                {
                    Button button = pair.buttons[b];
                    if (b < registeredActions[i][p].Length)
                    {
                        UnityEngine.Events.UnityAction action = registeredActions[i][p][b];
                        if (button != null && action != null)
                        {
                            // RemoveListener is given the exact delegate instance added in Start,
                            // so only this component's listener is detached from each button.
                            button.onClick.RemoveListener(action);
                        }
                    }
                }
            }
        }
    }
}
