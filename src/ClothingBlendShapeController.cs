/*
 * Sets clothing BlendShape weights for one character and posture from inspector-configured
 * entries. ApplyForCharacter finds the character's setting by characterIndex and the posture's
 * setting by postureIndex. It then zeroes each renderer and shape pair that appears in another
 * posture of that character but not in the requested one, and finally writes the requested
 * posture's values. Because pairs shared with the target posture are skipped during zeroing, each
 * of those is written only once, with its target value. All writes go through a helper that looks
 * up the shape index on the shared mesh and skips with an optional warning when the mesh or the
 * shape is missing.
 */
using UnityEngine;

/// <summary>
/// 服モデルのBlendShape値を体勢・キャラクターに応じて設定するコントローラー
/// BlendShapeはSkinnedMeshRenderer.SetBlendShapeWeightで直接操作する
/// 値の範囲：0（非表示/縮小）～ 100（通常表示）
/// </summary>
public class ClothingBlendShapeController : MonoBehaviour
{
    [Header("キャラクター別 服BlendShape設定")]
    [SerializeField] private CharacterClothingBlendShapeSetting[] characterSettings;

    [Header("デバッグ設定")]
    [Tooltip("BlendShape名が見つからない等の警告ログを表示する")]
    [SerializeField] private bool enableWarningLog = true;

    /// <summary>
    /// キャラクター切替・体勢切替の際に呼び出す
    /// 対象characterIndexの他体勢でのみ使うBlendShapeを先に0へ下げてから、指定体勢のentriesを適用する
    /// </summary>
    public void ApplyForCharacter(int characterIndex, int postureIndex)
    {
        CharacterClothingBlendShapeSetting charSetting = GetCharacterSetting(characterIndex);
        if (charSetting == null)
            return;

        // May be null when no posture setting matches. In that case every pair used by the
        // character is zeroed and nothing is applied afterwards.
        PostureClothingBlendShapeSetting postSetting = GetPostureSetting(charSetting, postureIndex);

        // 指定体勢のentriesに登録されていないBlendShapeを0にする
        // まず指定体勢のentriesで対象となっているBlendShape名+renderer組を収集する
        var entriesInSet = new System.Collections.Generic.HashSet<(SkinnedMeshRenderer renderer, string blendShapeName)>();
        // Collects the pairs the target posture will set, so the zeroing pass can leave them alone
        // instead of briefly dropping them to 0.
        if (postSetting != null && postSetting.entries != null)
        {
            for (int i = 0; i < postSetting.entries.Length; i++)
            {
                ClothingBlendShapeEntry entry = postSetting.entries[i];
                if (entry == null || entry.renderer == null || string.IsNullOrEmpty(entry.blendShapeName))
                    continue;
                entriesInSet.Add((entry.renderer, entry.blendShapeName));
            }
        }

        // このcharacterIndexのcharSetting内の全postureSettingsエントリから対象BlendShapeを収集し、
        // 指定体勢で対象となっていないBlendShapeについては0にする
        if (charSetting.postureSettings != null)
        {
            var candidateSet = new System.Collections.Generic.HashSet<(SkinnedMeshRenderer renderer, string blendShapeName)>();
            for (int i = 0; i < charSetting.postureSettings.Length; i++)
            {
                PostureClothingBlendShapeSetting ps = charSetting.postureSettings[i];
                if (ps == null || ps.entries == null)
                    continue;
                for (int j = 0; j < ps.entries.Length; j++)
                {
                    ClothingBlendShapeEntry entry = ps.entries[j];
                    if (entry == null || entry.renderer == null || string.IsNullOrEmpty(entry.blendShapeName))
                        continue;
                    var key = (entry.renderer, entry.blendShapeName);
                    // Example: posture 0 has (top, "Open") = 100, and posture 1 has (top, "Open")
                    // = 50 and (skirt, "Long") = 100. Applying posture 0 zeroes only (skirt,
                    // "Long"), then sets (top, "Open") to 100.
                    if (entriesInSet.Contains(key))
                        continue;
                    // A pair used by several other postures is zeroed only once.
                    if (candidateSet.Add(key))
                        SetBlendShapeWeight(entry.renderer, entry.blendShapeName, 0f);
                }
            }
        }

        if (postSetting == null || postSetting.entries == null)
            return;

        // Entries are applied in array order, so if one posture lists the same pair twice, the
        // later value wins.
        for (int i = 0; i < postSetting.entries.Length; i++)
        {
            ClothingBlendShapeEntry entry = postSetting.entries[i];
            if (entry == null || entry.renderer == null || string.IsNullOrEmpty(entry.blendShapeName))
                continue;
            ApplyEntry(entry);
        }
    }

    private void ApplyEntry(ClothingBlendShapeEntry entry)
    {
        SetBlendShapeWeight(entry.renderer, entry.blendShapeName, entry.value);
    }

    private void SetBlendShapeWeight(SkinnedMeshRenderer renderer, string blendShapeName, float value)
    {
        Mesh mesh = renderer.sharedMesh;
        if (mesh == null)
        {
            if (enableWarningLog)
                Debug.LogWarning($"[ClothingBlendShapeController] sharedMeshがnull: renderer={renderer.name}");
            return;
        }

        int index = mesh.GetBlendShapeIndex(blendShapeName);
        if (index < 0)
        {
            if (enableWarningLog)
                Debug.LogWarning($"[ClothingBlendShapeController] BlendShape未検出: renderer={renderer.name}, name={blendShapeName}");
            return;
        }

        renderer.SetBlendShapeWeight(index, value);
    }

    /// <summary>
    /// Returns the first non-null entry with a matching characterIndex; duplicates after it are
    /// never used.
    /// </summary>
    private CharacterClothingBlendShapeSetting GetCharacterSetting(int characterIndex)
    {
        if (characterSettings == null)
            return null;
        for (int i = 0; i < characterSettings.Length; i++)
        {
            CharacterClothingBlendShapeSetting cs = characterSettings[i];
            if (cs != null && cs.characterIndex == characterIndex)
                return cs;
        }
        return null;
    }

    /// <summary>
    /// Same first-match rule for postureIndex; a null postureSettings array yields null.
    /// </summary>
    private PostureClothingBlendShapeSetting GetPostureSetting(CharacterClothingBlendShapeSetting setting, int postureIndex)
    {
        if (setting.postureSettings == null)
            return null;
        for (int i = 0; i < setting.postureSettings.Length; i++)
        {
            PostureClothingBlendShapeSetting ps = setting.postureSettings[i];
            if (ps != null && ps.postureIndex == postureIndex)
                return ps;
        }
        return null;
    }
}

/// <summary>
/// 服BlendShapeのエントリ
/// renderer：対象のSkinnedMeshRenderer / blendShapeName：BlendShape名 / value：設定値（0～100）
/// </summary>
[System.Serializable]
public class ClothingBlendShapeEntry
{
    [Tooltip("対象の服のSkinnedMeshRenderer")]
    public SkinnedMeshRenderer renderer;

    [Tooltip("BlendShape名（メッシュに登録されている名前と一致させる）")]
    public string blendShapeName;

    /// <summary>
    /// Range only limits editing in the inspector; the value is passed to SetBlendShapeWeight
    /// unchanged.
    /// </summary>
    [Tooltip("適用するBlendShape値（0〜100）")]
    [Range(0f, 100f)]
    public float value;
}

/// <summary>
/// 体勢ごとの服BlendShape設定
/// </summary>
[System.Serializable]
public class PostureClothingBlendShapeSetting
{
    [Tooltip("対象体勢のインデックス")]
    public int postureIndex;

    [Tooltip("この体勢で適用する服BlendShape一覧")]
    public ClothingBlendShapeEntry[] entries;
}

/// <summary>
/// キャラクターごとの服BlendShape設定
/// </summary>
[System.Serializable]
public class CharacterClothingBlendShapeSetting
{
    /// <summary>
    /// Compared against the index passed to ApplyForCharacter, not against this entry's position in
    /// the array.
    /// </summary>
    [Tooltip("対象キャラクターのインデックス（BaseCharacterSwitcherのインデックス）")]
    public int characterIndex;

    [Tooltip("体勢ごとの服BlendShape設定")]
    public PostureClothingBlendShapeSetting[] postureSettings;
}
