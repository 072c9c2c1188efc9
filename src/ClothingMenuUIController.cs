/*
 * Drives a clothing menu with three states: a closed state that shows the two top buttons, a whole
 * view that shows one shared group inside the scroll view, and an individual view that shows only
 * the group whose array index equals the ClothingSwitcher's current selection. The button
 * listeners set up in Start all lead into ApplyMode, which stores the mode and sets each panel's
 * visibility from it. While the individual view is open, Update polls the switcher every frame and
 * swaps the group when the selection changes, using lastIndividualOutfitIndex to notice the
 * change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// 服選択メニューUIのモード切替とグループ表示を管理するコントローラー
/// 
/// 【役割】
/// - トップのメニューボタン（全体表示・個別表示）の表示/非表示
/// - ScrollView（閉じるボタンを含む）のアクティブ状態の管理
/// - 全体表示モード / 個別表示モードに応じたグループ切替
/// 
/// 【モード】
/// - None       : ScrollView非表示、トップボタンを表示
/// - Whole      : 全体表示モード（groupWholeのみ表示、ScrollView表示）
/// - Individual : 個別表示モード（現在のoutfit対応グループのみ表示、ScrollView表示）
/// 
/// インスペクターで参照先とボタンを設定して使います。
/// </summary>
public class ClothingMenuUIController : MonoBehaviour
{
    [Header("メニューボタン（トップ）")]
    [Tooltip("全体（制服・私服…）のボタン群を表示するボタン")]
    [SerializeField] private Button showWholeButton;
    [Tooltip("現在着用中の服の個別パーツのボタン群を表示するボタン")]
    [SerializeField] private Button showIndividualButton;

    [Header("ScrollView")]
    [Tooltip("表示・非表示を切り替えるScrollViewのルートGameObject")]
    [SerializeField] private GameObject scrollViewRoot;
    [Tooltip("ScrollView内の「閉じる」ボタン")]
    [SerializeField] private Button closeButton;

    [Header("ScrollView内のグループ")]
    [Tooltip("全体表示用グループ（服全体の選択ボタンの親）")]
    [SerializeField] private GameObject groupWhole;
    [Tooltip("個別表示用グループ（添字 = ClothingSwitcherのpairIndexと対応）")]
    [SerializeField] private GameObject[] groupsIndividual;

    [Header("参照")]
    [Tooltip("現在着用中outfitの取得元")]
    [SerializeField] private ClothingSwitcher clothingSwitcher;
    [Tooltip("グループ切替時にスクロール位置をリセットするScrollRect（任意）")]
    [SerializeField] private ScrollRect scrollRect;

    [Header("デバッグ")]
    [SerializeField] private bool enableWarningLog = true;

    [Header("初期表示")]
    [Tooltip("起動時にどのモードで表示するか")]
    [SerializeField] private MenuMode initialMode = MenuMode.None;

    /// <summary>
    /// Written only by ApplyMode; Update reads it to decide whether to poll the switcher at all.
    /// </summary>
    private MenuMode currentMode = MenuMode.None;
    /// <summary>
    /// The three listener delegates are kept in fields because RemoveListener only removes a
    /// delegate equal to the one added; a new lambda written in OnDestroy would not match.
    /// </summary>
    private UnityAction wholeButtonAction;
    private UnityAction individualButtonAction;
    private UnityAction closeButtonAction;
    /// <summary>
    /// Outfit index the individual group was last chosen for, and -1 outside the individual view.
    /// It is also stored for an index with no group, so an unmatched index logs its warning once
    /// per change rather than every frame.
    /// </summary>
    private int lastIndividualOutfitIndex = -1;

    /// <summary>メニューの表示モード</summary>
    private enum MenuMode
    {
        None,
        Whole,
        Individual,
    }

    // =========================
    // Unity Lifecycle
    // =========================

    private void Start()
    {
        // ボタンのイベント登録
        if (showWholeButton != null)
        {
            wholeButtonAction = () => ShowWhole();
            showWholeButton.onClick.AddListener(wholeButtonAction);
        }

        if (showIndividualButton != null)
        {
            individualButtonAction = () => ShowIndividual();
            showIndividualButton.onClick.AddListener(individualButtonAction);
        }

        if (closeButton != null)
        {
            closeButtonAction = () => HideAll();
            closeButton.onClick.AddListener(closeButtonAction);
        }

        // Runs after the listeners are hooked, so the inspector's starting mode sets the same
        // visibility a button press would.
        ApplyMode(initialMode);
    }

    private void Update()
    {
        // 個別表示中のみoutfit変更を監視してグループを切り替え
        if (currentMode != MenuMode.Individual || clothingSwitcher == null)
        {
            return;
        }

        // The switcher is polled because it raises no event here: a change from outfit 0 to 2 is
        // picked up on the next frame, when 2 differs from the stored 0.
        int idx = clothingSwitcher.CurrentSelectionIndex;
        if (idx != lastIndividualOutfitIndex)
        {
            ShowIndividualGroupForOutfit(idx);
        }
    }

    // =========================
    // Public Methods
    // =========================

    /// <summary>全体表示モードに切り替える（ボタンから呼び出し用）</summary>
    public void ShowWhole()
    {
        ApplyMode(MenuMode.Whole);
    }

    /// <summary>個別表示モードに切り替える（ボタンから呼び出し用）</summary>
    public void ShowIndividual()
    {
        ApplyMode(MenuMode.Individual);
    }

    /// <summary>すべて非表示にしてトップボタンを表示する（閉じるボタンから呼び出し用）</summary>
    public void HideAll()
    {
        ApplyMode(MenuMode.None);
    }

    // =========================
    // Private Methods
    // =========================

    private void ApplyMode(MenuMode mode)
    {
        currentMode = mode;

        // None is the only closed state, so the top buttons are shown exactly when the scroll view
        // is hidden.
        bool isMenuVisible = (mode == MenuMode.Whole || mode == MenuMode.Individual);

        // トップボタン：メニュー表示中は非表示、それ以外は表示
        SetTopButtonsActive(!isMenuVisible);

        // ScrollView
        if (scrollViewRoot != null)
        {
            scrollViewRoot.SetActive(isMenuVisible);
        }

        // グループ切替
        if (groupWhole != null)
        {
            groupWhole.SetActive(mode == MenuMode.Whole);
        }

        if (mode == MenuMode.Individual)
        {
            // 個別表示：現在のoutfitに対応するグループのみ表示
            int idx = (clothingSwitcher != null) ? clothingSwitcher.CurrentSelectionIndex : -1;
            ShowIndividualGroupForOutfit(idx);
        }
        else
        {
            // それ以外：個別グループをすべて非表示
            HideAllIndividualGroups();
            // Keeps -1 meaning that no individual group is shown while another mode is active.
            lastIndividualOutfitIndex = -1;
        }

        if (isMenuVisible)
        {
            // In the individual view the scroll position is also reset inside
            // ShowIndividualGroupForOutfit when a group is found, so it is set twice there.
            ResetScrollPosition();
        }
    }

    private void SetTopButtonsActive(bool active)
    {
        if (showWholeButton != null) { showWholeButton.gameObject.SetActive(active); }
        if (showIndividualButton != null) { showIndividualButton.gameObject.SetActive(active); }
    }

    private void ShowIndividualGroupForOutfit(int outfitIndex)
    {
        // All groups are hidden first so at most one is active afterwards, even when the new index
        // turns out to be invalid.
        HideAllIndividualGroups();

        // Example: with three groups, index 3 or -1 shows no group and logs a warning.
        if (groupsIndividual == null || outfitIndex < 0 || outfitIndex >= groupsIndividual.Length)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning($"[ClothingMenuUIController] 個別グループ未設定: outfitIndex={outfitIndex}");
            }
            lastIndividualOutfitIndex = outfitIndex;
            return;
        }

        GameObject target = groupsIndividual[outfitIndex];
        if (target != null)
        {
            target.SetActive(true);
        }

        lastIndividualOutfitIndex = outfitIndex;
        ResetScrollPosition();
    }

    private void HideAllIndividualGroups()
    {
        if (groupsIndividual == null) { return; }

        for (int i = 0; i < groupsIndividual.Length; i++)
        {
            if (groupsIndividual[i] != null)
            {
                groupsIndividual[i].SetActive(false);
            }
        }
    }

    /// <summary>スクロール位置を先頭（上部）にリセットする</summary>
    private void ResetScrollPosition()
    {
        if (scrollRect == null) { return; }
        // Forces a layout pass so the scroll content's size reflects the group just activated
        // before the position is set.
        Canvas.ForceUpdateCanvases();
        // normalizedPosition: 1 = 先頭（上部）、0 = 末尾（下部）
        scrollRect.verticalNormalizedPosition = 1f;
    }

    private void OnDestroy()
    {
        if (showWholeButton != null && wholeButtonAction != null)
        {
            showWholeButton.onClick.RemoveListener(wholeButtonAction);
        }
        if (showIndividualButton != null && individualButtonAction != null)
        {
            showIndividualButton.onClick.RemoveListener(individualButtonAction);
        }
        if (closeButton != null && closeButtonAction != null)
        {
            closeButton.onClick.RemoveListener(closeButtonAction);
        }
    }
}
