/*
 * Writes a layout snapshot of a ScrollRect and a chosen list of RectTransforms to the Console.
 * LogNow can be triggered by a key press checked in Update, by an optional Button listener added
 * in Start and removed in OnDestroy, or from the context menu. It optionally forces a canvas
 * update first, then builds one multi-line string and logs it in a single Debug.Log call, so each
 * snapshot arrives as one Console entry. AppendRectInfo adds each rect's size, anchors, layout
 * sizes, attached layout components, layout group settings and child counts.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 服メニューのScrollView・RectTransformの横幅崩れを診断するための一時スクリプト。
/// 
/// 使い方：
///   1) 調査対象のSceneにGameObjectを1つ作り、このComponentを付ける
///   2) 「対象ScrollView」に調査対象のScrollRectを、
///      「追加で調査するRectTransform」に状態を見たいRectTransformを設定する
///   3) 再生後、設定キーの入力・割り当てたUI Button・ContextMenu「Log Layout Now」のいずれかで、
///      Consoleに現在のRectTransformサイズ・アンカー・LayoutGroup設定を出力する
///   4) 調べたい時点（例：Group_Individual_Bottom に残留した瞬間）でログを取る
/// 
/// 出力情報：
///   - RectTransform.rect（現在のサイズ）
///   - RectTransform.sizeDelta
///   - anchorMin/anchorMax/pivot/anchoredPosition
///   - LayoutUtility の Min/Preferred/Flexible の Width・Height（レイアウト要求値）
///   - VerticalLayoutGroup / GridLayoutGroup の padding・spacing・child制御設定
///   - ContentSizeFitter の Horizontal/Vertical Fit
///   - 子GameObject数・active数
/// </summary>
public class ClothingMenuLayoutDebugger : MonoBehaviour
{
    [Header("対象ScrollView")]
    [Tooltip("調査対象のScrollRect")]
    [SerializeField] private ScrollRect scrollRect;

    [Header("追加で調査するRectTransform")]
    [Tooltip("Group_Whole / Group_Individual_* / 中の子など、状態を見たいRectTransformを並べる")]
    [SerializeField] private RectTransform[] targets;

    [Header("ログ出力トリガ")]
    [Tooltip("このキーを押すとログ出力する")]
    [SerializeField] private KeyCode logKey = KeyCode.F1;

    /// <summary>
    /// The listener is the LogNow method group. RemoveListener with the same method group matches
    /// it, because delegates compare by target and method.
    /// </summary>
    [Tooltip("ボタンからも呼び出せるよう、UI Buttonを割り当てると自動で連結する")]
    [SerializeField] private Button logButton;

    [Header("オプション")]
    [Tooltip("ログ前にCanvas.ForceUpdateCanvasesを実行して、最新サイズを反映させる")]
    [SerializeField] private bool forceCanvasUpdateBeforeLog = true;

    private void Start()
    {
        // Wiring happens only here, so assigning the button after Start does not connect it.
        if (logButton != null)
            logButton.onClick.AddListener(LogNow);
    }

    private void OnDestroy()
    {
        if (logButton != null)
            logButton.onClick.RemoveListener(LogNow);
    }

    private void Update()
    {
        // Uses the legacy Input manager; GetKeyDown is true only on the frame the key goes down,
        // so holding the key logs once.
        if (Input.GetKeyDown(logKey))
            LogNow();
    }

    [ContextMenu("Log Layout Now")]
    public void LogNow()
    {
        // Forces pending canvas updates, so sizes reflect layout changes made earlier in the frame
        // rather than the last automatic rebuild.
        if (forceCanvasUpdateBeforeLog)
            Canvas.ForceUpdateCanvases();

        var sb = new StringBuilder();
        sb.AppendLine("===== ClothingMenuLayoutDebugger =====");

        if (scrollRect != null)
        {
            sb.AppendLine("[ScrollRect]");
            sb.AppendLine("  name = " + scrollRect.name);
            sb.AppendLine($"  vertical={scrollRect.vertical}, horizontal={scrollRect.horizontal}");
            // 0 is the bottom of the scroll range and 1 is the top, printed to three decimals.
            sb.AppendLine($"  verticalNormalizedPosition = {scrollRect.verticalNormalizedPosition:F3}");
            if (scrollRect.viewport != null)
            {
                var vr = scrollRect.viewport.rect;
                sb.AppendLine($"  viewport: name={scrollRect.viewport.name}, size=({vr.width:F1} x {vr.height:F1})");
            }
            else
            {
                sb.AppendLine("  viewport = null");
            }

            if (scrollRect.content != null)
            {
                AppendRectInfo(sb, "  content", scrollRect.content);
            }
            else
            {
                sb.AppendLine("  content = null");
            }
        }
        else
        {
            sb.AppendLine("[ScrollRect] 未設定");
        }

        // An empty or null targets array adds no section at all, unlike the ScrollRect, which
        // always prints a line.
        if (targets != null && targets.Length > 0)
        {
            sb.AppendLine("[Targets]");
            for (int i = 0; i < targets.Length; i++)
            {
                RectTransform rt = targets[i];
                if (rt == null)
                {
                    // Null slots still print their index, so numbering stays aligned with the
                    // inspector list.
                    sb.AppendLine($"  [{i}] null");
                    continue;
                }
                AppendRectInfo(sb, $"  [{i}] {rt.name}", rt);
            }
        }

        sb.AppendLine("======================================");
        Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Static helper that only appends text; it reads the RectTransform and its components but
    /// changes nothing.
    /// </summary>
    private static void AppendRectInfo(StringBuilder sb, string label, RectTransform rt)
    {
        sb.AppendLine($"{label}");
        sb.AppendLine($"    activeInHierarchy = {rt.gameObject.activeInHierarchy}, activeSelf = {rt.gameObject.activeSelf}");

        Rect r = rt.rect;
        sb.AppendLine($"    rect.size       = ({r.width:F1} x {r.height:F1})");
        sb.AppendLine($"    sizeDelta       = ({rt.sizeDelta.x:F1}, {rt.sizeDelta.y:F1})");
        sb.AppendLine($"    anchorMin/Max   = ({rt.anchorMin.x:F2},{rt.anchorMin.y:F2}) / ({rt.anchorMax.x:F2},{rt.anchorMax.y:F2})");
        sb.AppendLine($"    pivot           = ({rt.pivot.x:F2}, {rt.pivot.y:F2})");
        sb.AppendLine($"    anchoredPosition= ({rt.anchoredPosition.x:F1}, {rt.anchoredPosition.y:F1})");

        // LayoutUtility combines the values reported by the layout components on this object, so
        // these are the sizes a parent layout group would request, not the current rect.
        float minW = LayoutUtility.GetMinWidth(rt);
        float prefW = LayoutUtility.GetPreferredWidth(rt);
        float flexW = LayoutUtility.GetFlexibleWidth(rt);
        float minH = LayoutUtility.GetMinHeight(rt);
        float prefH = LayoutUtility.GetPreferredHeight(rt);
        float flexH = LayoutUtility.GetFlexibleHeight(rt);
        sb.AppendLine($"    Layout W: min={minW:F1}, pref={prefW:F1}, flex={flexW:F1}");
        sb.AppendLine($"    Layout H: min={minH:F1}, pref={prefH:F1}, flex={flexH:F1}");

        // LayoutGroupの型不明時の簡易列挙
        sb.Append("    components: ");
        // The flag turns true once any tag is appended and is passed on, so a separator goes only
        // before the second and later tags; if it stays false, "(none)" is printed.
        bool needComma = false;
        needComma |= AppendComponentTag<VerticalLayoutGroup>(sb, rt, "VerticalLayoutGroup", needComma);
        needComma |= AppendComponentTag<HorizontalLayoutGroup>(sb, rt, "HorizontalLayoutGroup", needComma);
        needComma |= AppendComponentTag<GridLayoutGroup>(sb, rt, "GridLayoutGroup", needComma);
        needComma |= AppendComponentTag<ContentSizeFitter>(sb, rt, "ContentSizeFitter", needComma);
        needComma |= AppendComponentTag<LayoutElement>(sb, rt, "LayoutElement", needComma);
        if (!needComma)
            sb.Append("(none)");
        sb.AppendLine();

        // Looked up again to print settings; the tag list above only records presence.
        // HorizontalLayoutGroup and LayoutElement are listed but get no detail lines.
        ContentSizeFitter fitter = rt.GetComponent<ContentSizeFitter>();
        if (fitter != null)
        {
            sb.AppendLine($"    ContentSizeFitter: H={fitter.horizontalFit}, V={fitter.verticalFit}");
        }

        VerticalLayoutGroup vlg = rt.GetComponent<VerticalLayoutGroup>();
        if (vlg != null)
        {
            sb.AppendLine($"    VLG: padding=(L{vlg.padding.left} R{vlg.padding.right} T{vlg.padding.top} B{vlg.padding.bottom}), spacing={vlg.spacing}");
            sb.AppendLine($"         childControl=(W{vlg.childControlWidth} H{vlg.childControlHeight}), childForceExpand=(W{vlg.childForceExpandWidth} H{vlg.childForceExpandHeight})");
        }

        GridLayoutGroup glg = rt.GetComponent<GridLayoutGroup>();
        if (glg != null)
        {
            sb.AppendLine($"    Grid: cellSize=({glg.cellSize.x}x{glg.cellSize.y}), spacing=({glg.spacing.x},{glg.spacing.y})");
            sb.AppendLine($"          padding=(L{glg.padding.left} R{glg.padding.right} T{glg.padding.top} B{glg.padding.bottom})");
            sb.AppendLine($"          constraint={glg.constraint}, constraintCount={glg.constraintCount}, childCount={rt.childCount}");
        }

        // Counts children by activeSelf, so a child is counted as active even when an inactive
        // ancestor hides it.
        int childCount = rt.childCount;
        int activeChildren = 0;
        for (int i = 0; i < childCount; i++)
        {
            if (rt.GetChild(i).gameObject.activeSelf)
                activeChildren++;
        }
        sb.AppendLine($"    children: total={childCount}, activeSelf={activeChildren}");
    }

    /// <summary>
    /// Returns true only when a component of type T exists on the owner and its tag was appended.
    /// </summary>
    private static bool AppendComponentTag<T>(StringBuilder sb, Component owner, string tag, bool needsSeparator) where T : Component
    {
        if (owner.GetComponent<T>() == null)
            return false;
        if (needsSeparator)
            sb.Append(", ");
        sb.Append(tag);
        return true;
    }
}
