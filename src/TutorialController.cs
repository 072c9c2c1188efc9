/*
 * Opens and closes a tutorial canvas from buttons and shows one page image at a time. Start hides
 * the canvas and every page image, then binds the open button, the optional close button and the
 * per-page buttons. Each delegate is cached so that OnDestroy can remove exactly those listeners.
 * Opening activates the canvas and shows page 0, each page button calls ShowPage with its own
 * index, and closing hides the canvas and all images. Null entries, buttons and images are skipped
 * throughout, with warnings gated by enableWarningLog.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// チュートリアルページの設定データ
/// 各ページのUIボタンと、クリック時に表示する画像オブジェクトをペアで保持する。
/// </summary>
[System.Serializable]
public class TutorialPageEntry
{
    [Tooltip("このページを表示するためのUIボタン")]
    public Button button;

    [Tooltip("このボタンを押した時に表示する画像（GameObject）。他に設定したページのimageObjectは非表示になる。")]
    public GameObject imageObject;

    [Tooltip("識別用の名前")]
    public string pageName = "ページ";
}

/// <summary>
/// チュートリアル表示・ページ切り替えコントローラー
/// UIボタンから表示するキャンバスを開閉し、各ボタンに対応する画像を切り替える。
/// </summary>
public class TutorialController : MonoBehaviour
{
    [Header("チュートリアル表示用UI")]
    [Tooltip("チュートリアル表示を開くボタン")]
    [SerializeField] private Button openTutorialButton;

    [Tooltip("チュートリアル用キャンバス（または親GameObject）。openTutorialButton押下で表示される。")]
    [SerializeField] private GameObject tutorialCanvas;

    [Tooltip("チュートリアル表示を閉じるボタン（任意）")]
    [SerializeField] private Button closeTutorialButton;

    [Header("ページ設定（UIボタン × 画像のペア）")]
    [Tooltip("先頭(index=0)が初期表示ページ")]
    [SerializeField] private TutorialPageEntry[] pages;

    [Header("デバッグ設定")]
    [SerializeField] private bool enableWarningLog = true;

    // リスナー解除用のデリゲートキャッシュ（OnDestroy で RemoveListener）
    private UnityEngine.Events.UnityAction openAction;
    private UnityEngine.Events.UnityAction closeAction;
    /// <summary>
    /// Parallel to pages by index; a slot stays null where the entry or its button was missing at
    /// Start.
    /// </summary>
    private UnityEngine.Events.UnityAction[] pageActions;

    void Start()
    {
        // 初期状態: チュートリアルは非表示
        if (tutorialCanvas != null)
        {
            tutorialCanvas.SetActive(false);
        }

        // 全ページ画像を事前に非表示（foreach: そのまま反復・役割明示）
        HideAllPageImages();

        // チュートリアル表示ボタン
        if (openTutorialButton != null)
        {
            openAction = OnOpenTutorialClicked;
            openTutorialButton.onClick.AddListener(openAction);
        }
        else if (enableWarningLog)
        {
            Debug.LogWarning("[TutorialController] openTutorialButton が未設定です");
        }

        // チュートリアル閉じるボタン（任意）
        if (closeTutorialButton != null)
        {
            closeAction = OnCloseTutorialClicked;
            closeTutorialButton.onClick.AddListener(closeAction);
        }

        // 各ページボタンを登録（添字で配列と対応づけて書き換える: for）
        if (pages != null && pages.Length > 0)
        {
            pageActions = new UnityEngine.Events.UnityAction[pages.Length];

            for (int i = 0; i < pages.Length; i++)
            {
                TutorialPageEntry entry = pages[i];
                if (entry == null || entry.button == null)
                {
                    if (enableWarningLog)
                    {
                        Debug.LogWarning($"[TutorialController] ページボタン未設定: Index={i}");
                    }
                    continue;
                }

                // クロージャキャプチャ回避のためローカルに退避
                int pageIndex = i;
                // Capturing the per-iteration copy binds each button to its own index, whereas
                // capturing the loop variable i would give every button the value i has after the
                // loop.
                UnityEngine.Events.UnityAction action = () => ShowPage(pageIndex);
                pageActions[i] = action;
                entry.button.onClick.AddListener(action);
            }
        }
    }

    /// <summary>
    /// チュートリアル表示開始
    /// </summary>
    private void OnOpenTutorialClicked()
    {
        // If pages is empty, ShowPage(0) below only logs a warning, so the canvas opens with no
        // image.
        if (tutorialCanvas != null)
        {
            tutorialCanvas.SetActive(true);
        }

        // 先頭ページを表示
        ShowPage(0);
    }

    /// <summary>
    /// チュートリアル表示停止
    /// </summary>
    private void OnCloseTutorialClicked()
    {
        if (tutorialCanvas != null)
        {
            tutorialCanvas.SetActive(false);
        }

        // 画像も初期状態に戻す
        HideAllPageImages();
    }

    /// <summary>
    /// 指定インデックスのページ画像のみを表示し、それ以外を非表示にする。
    /// ボタンのOnClickから呼ぶ想定のため public。
    /// </summary>
    public void ShowPage(int pageIndex)
    {
        if (pages == null || pages.Length == 0)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning("[TutorialController] pages が未設定です");
            }
            return;
        }

        // A rejected index leaves the current image visibility unchanged.
        if (pageIndex < 0 || pageIndex >= pages.Length)
        {
            if (enableWarningLog)
            {
                Debug.LogWarning($"[TutorialController] 無効なページインデックス: {pageIndex}");
            }
            return;
        }

        // 全ページ走査して SetActive（for: 添字でtargetフラグ判定）
        for (int i = 0; i < pages.Length; i++)
        {
            TutorialPageEntry entry = pages[i];
            if (entry == null || entry.imageObject == null)
            {
                continue;
            }

            // Every page is set in one pass whatever was shown before: for example, pageIndex 2 of
            // 4 turns images 0, 1 and 3 off and image 2 on. If two entries share one imageObject,
            // the later entry's setting wins.
            entry.imageObject.SetActive(i == pageIndex);
        }
    }

    /// <summary>
    /// 全ページの画像を非表示にする
    /// </summary>
    private void HideAllPageImages()
    {
        if (pages == null)
        {
            return;
        }

        // foreach: そのまま反復・役割明示
        foreach (TutorialPageEntry entry in pages)
        {
            if (entry == null || entry.imageObject == null)
            {
                continue;
            }

            entry.imageObject.SetActive(false);
        }
    }

    /// <summary>
    /// オブジェクト破棄時にリスナーを解除する
    /// </summary>
    private void OnDestroy()
    {
        if (openTutorialButton != null && openAction != null)
        {
            openTutorialButton.onClick.RemoveListener(openAction);
        }

        if (closeTutorialButton != null && closeAction != null)
        {
            closeTutorialButton.onClick.RemoveListener(closeAction);
        }

        // pageActions is null when pages was empty at Start, so in that case no page listener is
        // removed.
        if (pages != null && pageActions != null)
        {
            // 添字で登録時と一致する button に対して解除（for）
            for (int i = 0; i < pages.Length; i++)
            {
                TutorialPageEntry entry = pages[i];
                // The loop stops at the end of pageActions, which was sized from pages at Start.
                if (i >= pageActions.Length)
                {
                    break;
                }

                UnityEngine.Events.UnityAction action = pageActions[i];
                if (entry != null && entry.button != null && action != null)
                {
                    entry.button.onClick.RemoveListener(action);
                }
            }
        }
    }
}
