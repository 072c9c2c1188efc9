/*
 * Tints hair materials with the color chosen in an HSV ColorPicker. For each hair option, Start
 * builds material instances for the hair objects that HairSwitcher reports for its current
 * character, registers the picker listener and applies the starting color to every instance. On a
 * character change, the outgoing color is stored under that character's index and the instances
 * are torn down: shared materials are written back and the copies destroyed. The instances are
 * then rebuilt, and the incoming character's stored color, or initialColor, goes to the picker and
 * the materials. The four per-option lists are filled and cleared together, so one index names the
 * same hair option in each.
 */
using UnityEngine;
using HSVPicker;

/// <summary>
/// ColorPickerで髪の色を変更するスクリプト
/// 全キャラクター・全髪オブジェクトに対応
/// </summary>
public class HairColorChanger : MonoBehaviour
{
    [Header("カラーピッカー設定")]
    [Tooltip("HSV Color PickerのColorPickerコンポーネント")]
    [SerializeField] private ColorPicker colorPicker;

    [Header("参照設定")]
    [Tooltip("髪型切り替えコントローラー")]
    [SerializeField] private HairSwitcher hairSwitcher;

    [Header("初期色設定")]
    [Tooltip("初期の髪の色")]
    [SerializeField] private Color initialColor = Color.white;

    private const string ColorProperty = "_Color";
    // キャラインデックスごとの色記憶辞書
    private System.Collections.Generic.Dictionary<int, Color> perCharacterColor = new System.Collections.Generic.Dictionary<int, Color>();

    // 全髪オプション全キャラクターのマテリアルリスト
    // [髪オプションindex] → Material配列（※実際はSkinnedMeshRenderer.materialsで"新規に生成された"インスタンス）
    private System.Collections.Generic.List<Material[]> allMaterialInstances;
    // [髪オプションindex] → その髪オプションに含まれるSkinnedMeshRendererたちのsharedMaterialsのバックアップ
    // （materialsプロパティはアクセスしただけで新規インスタンスが生成されるため、
    //   生成前にsharedMaterialsを退避して保持しておく）
    private System.Collections.Generic.List<Material[][]> allOriginalSharedMaterials;
    // [髪オプションindex] → 対象オブジェクト配下のSkinnedMeshRendererたちへの参照（復元用に保持）
    private System.Collections.Generic.List<SkinnedMeshRenderer[]> allRendererRefs;
    // [髪オプションindex] → 各rendererから実際に生成されたマテリアル数
    private System.Collections.Generic.List<int[]> allRendererSlotCounts;

    // 現在表示中のキャラクターインデックス（OnBaseCharacterChanged通知で更新）
    private int currentCharacterIndex = 0;
    /// <summary>
    /// Until Start completes, OnBaseCharacterChanged only records the index; Start then saves
    /// initialColor under that index.
    /// </summary>
    private bool isInitialized = false;

    void Start()
    {
        // 参照検査
        if (colorPicker == null)
        {
            Debug.LogWarning("[HairColorChanger] ColorPickerが設定されていません");
            // Returning here leaves isInitialized false, so later character changes only record
            // the index and no material is ever built or tinted.
            return;
        }

        if (hairSwitcher == null)
        {
            Debug.LogWarning("[HairColorChanger] HairSwitcherが設定されていません");
            return;
        }

        // 全オプション・全キャラクターのマテリアルインスタンス生成
        CreateAllMaterialInstances();

        // 初期色をセット
        colorPicker.CurrentColor = initialColor;

        // ColorPickerの値が変更された時のイベント登録
        colorPicker.onValueChanged.AddListener(OnColorChanged);

        // 起動時に初期色を全体へ適用
        ApplyColorToAll(initialColor);
        perCharacterColor[currentCharacterIndex] = initialColor;

        isInitialized = true;
    }

    // 全髪オプション・全キャラクターのマテリアル参照を生成する
    private void CreateAllMaterialInstances()
    {
        // Returns when the lists already exist; DestroyAllMaterialInstances nulls them, which is
        // what allows a rebuild.
        if (allMaterialInstances != null) return;

        int optionCount = hairSwitcher.OptionCount;
        allMaterialInstances    = new System.Collections.Generic.List<Material[]>(optionCount);
        allOriginalSharedMaterials = new System.Collections.Generic.List<Material[][]>(optionCount);
        allRendererRefs         = new System.Collections.Generic.List<SkinnedMeshRenderer[]>(optionCount);
        allRendererSlotCounts   = new System.Collections.Generic.List<int[]>(optionCount);

        for (int q = 0; q < optionCount; q++)
        {
            // 現在のキャラの髪オブジェクトをルートとして取得する
            GameObject[] roots = hairSwitcher.GetHairObjects(q);

            // This is null when the option index is out of range or the current character has no
            // entry in this option. A null is added to all four lists so later indices stay
            // aligned.
            if (roots == null)
            {
                allMaterialInstances.Add(null);
                allOriginalSharedMaterials.Add(null);
                allRendererRefs.Add(null);
                allRendererSlotCounts.Add(null);
                continue;
            }

            // ルートのGameObjectから全SkinnedMeshRenderer（非アクティブ含む）を再帰取得
            System.Collections.Generic.List<SkinnedMeshRenderer> renderers = new System.Collections.Generic.List<SkinnedMeshRenderer>();
            foreach (GameObject root in roots)
            {
                if (root == null) continue;
                // Inactive children are included, so hair of options that HairSwitcher has
                // switched off is tinted too and shows the same color once selected.
                renderers.AddRange(root.GetComponentsInChildren<SkinnedMeshRenderer>(true));
            }

            // 復元用に、まず各rendererのsharedMaterialsとスロット数を退避する
            Material[][] originals = new Material[renderers.Count][];
            int[] slotCounts = new int[renderers.Count];
            System.Collections.Generic.List<Material> instances = new System.Collections.Generic.List<Material>();

            for (int i = 0; i < renderers.Count; i++)
            {
                // This is read before .materials, because that access replaces the renderer's
                // slots with copies, and a later read would back up the copies instead of the
                // shared assets.
                originals[i] = renderers[i].sharedMaterials;

                // .materials に1回アクセスしてインスタンス生成を誘発し、
                // 生成されたスロット数を記録する
                Material[] perRendererInstances = renderers[i].materials;
                slotCounts[i] = perRendererInstances != null ? perRendererInstances.Length : 0;

                if (perRendererInstances != null)
                {
                    foreach (Material mat in perRendererInstances)
                    {
                        // 空スロットの場合はnullになることがあるため除外
                        if (mat != null)
                        {
                            instances.Add(mat);
                        }
                    }
                }
            }

            // The non-null instances of every renderer in this option are flattened into one
            // array, so the tint loop needs no per-renderer structure.
            allMaterialInstances.Add(instances.ToArray());
            allOriginalSharedMaterials.Add(originals);
            allRendererRefs.Add(renderers.ToArray());
            allRendererSlotCounts.Add(slotCounts);
        }
    }

    // ColorPickerの値変更時のコールバック
    private void OnColorChanged(Color color)
    {
        ApplyColorToAll(color);
    }

    // 全キャラクター・全髪オブジェクトのマテリアルに色を適用する
    private void ApplyColorToAll(Color color)
    {
        if (allMaterialInstances == null) return;

        // Every option is tinted, active or not, so switching hair style needs no reapplication.
        foreach (Material[] instances in allMaterialInstances)
        {
            if (instances == null) continue;
            foreach (Material mat in instances)
            {
                if (mat != null)
                {
                    mat.SetColor(ColorProperty, color);
                }
            }
        }
    }

    // OnCharacterChanged通知を受けてマテリアル参照を更新する
    public void OnBaseCharacterChanged(int characterIndex)
    {
        if (!isInitialized)
        {
            currentCharacterIndex = characterIndex;
            return;
        }

        // The picker still shows the outgoing character's color here, so it is saved under the old
        // index before the index changes and the picker is overwritten below.
        perCharacterColor[currentCharacterIndex] = GetCurrentColor();
        currentCharacterIndex = characterIndex;

        DestroyAllMaterialInstances();
        // The rebuild reads HairSwitcher's own current character through GetHairObjects, so it
        // targets the new character's hair only if HairSwitcher has already handled this change.
        // The destroy must come first, because Create returns early while the lists exist.
        CreateAllMaterialInstances();
        Color newCharColor;
        // For example, a first switch to character 2 finds no entry and falls back to
        // initialColor, while a return to character 0 gets the color saved when leaving it.
        if (!perCharacterColor.TryGetValue(characterIndex, out newCharColor)) newCharColor = initialColor;
        if (colorPicker != null) colorPicker.CurrentColor = newCharColor;
        ApplyColorToAll(newCharColor);
    }

    // マテリアルインスタンスを破棄してリストをクリアする
    // 破棄前に退避しておいたsharedMaterialsを各SkinnedMeshRendererへ書き戻し、
    // materialsアクセスで生成されたスロットの状態を生成前に戻す
    private void DestroyAllMaterialInstances()
    {
        if (allMaterialInstances == null) return;

        // SkinnedMeshRenderer.sharedMaterials を書き戻してから、生成したMaterialそのものをDestroyする
        if (allRendererRefs != null && allOriginalSharedMaterials != null)
        {
            for (int i = 0; i < allRendererRefs.Count; i++)
            {
                SkinnedMeshRenderer[] refs = allRendererRefs[i];
                Material[][] originals = i < allOriginalSharedMaterials.Count ? allOriginalSharedMaterials[i] : null;
                if (refs == null || originals == null) continue;

                for (int j = 0; j < refs.Length; j++)
                {
                    // Only renderers and backups that still exist are restored; j pairs each
                    // renderer with the backup taken from it at build time.
                    if (j < originals.Length && refs[j] != null && originals[j] != null)
                    {
                        // 退避済みのsharedMaterialsを丸ごと戻す
                        refs[j].sharedMaterials = originals[j];
                    }
                }
            }
        }

        // 作成したマテリアルインスタンスを破棄（残しておくと不要な余剰マテリアルがメモリに残る）
        foreach (Material[] instances in allMaterialInstances)
        {
            if (instances == null) continue;
            foreach (Material mat in instances)
            {
                if (mat != null)
                {
                    // The copies are destroyed after the shared arrays are written back, so no
                    // renderer slot is left pointing at a destroyed material.
                    Destroy(mat);
                }
            }
        }

        // Nulling all lists lets the next CreateAllMaterialInstances run and makes ApplyColorToAll
        // do nothing until then.
        allMaterialInstances       = null;
        allOriginalSharedMaterials = null;
        allRendererRefs            = null;
        allRendererSlotCounts      = null;
    }

    // 外部からカラーをセットする場合に使う（復元・シングルトン共有用）
    public void SetColor(Color color)
    {
        // With a picker, the color is written only to its CurrentColor; the materials are tinted
        // directly here only when no picker is set.
        if (colorPicker != null)
        {
            colorPicker.CurrentColor = color;
        }
        else
        {
            ApplyColorToAll(color);
        }
    }

    // 現在の髪の色を取得する
    public Color GetCurrentColor()
    {
        // Without a picker this returns initialColor, not a color passed to SetColor.
        return colorPicker != null ? colorPicker.CurrentColor : initialColor;
    }

    void OnDestroy()
    {
        // イベントの解除
        if (colorPicker != null)
        {
            colorPicker.onValueChanged.RemoveListener(OnColorChanged);
        }

        // Writes the shared materials back and destroys the copies so none outlive this component.
        DestroyAllMaterialInstances();
    }
}
