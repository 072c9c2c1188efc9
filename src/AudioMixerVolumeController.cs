/*
 * Binds up to four sliders to exposed AudioMixer parameters, converting each 0–1 slider value to
 * decibels and keeping it in PlayerPrefs. Start stops entirely without a mixer. Otherwise it moves
 * each configured slider to its saved value, or to initialVolume, without raising events. It
 * pushes that value to the mixer and adds a listener that applies later moves and, with autoSave,
 * stores them. The public setters go through the slider when one exists, so that listener applies
 * and saves, and otherwise write the mixer directly. The getters likewise prefer the slider and
 * otherwise read the mixer back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

/// <summary>
/// スライダーとAudioMixerの公開パラメータを対応付ける音量設定
/// </summary>
[System.Serializable]
public class VolumeSliderSetting
{
    [Tooltip("音量を調整するスライダー")]
    public Slider volumeSlider;

    [Tooltip("AudioMixerで公開したパラメータ名")]
    public string exposedParameterName;

    [Tooltip("設定の名前（識別用）")]
    public string settingName = "音量設定";

    /// <summary>
    /// Fallback used when PlayerPrefs holds no value for the slot's key, and the value that
    /// ResetAllVolumes restores.
    /// </summary>
    [Tooltip("初期音量（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float initialVolume = 1.0f;
}

public class AudioMixerVolumeController : MonoBehaviour
{
    [Header("AudioMixer設定")]
    [Tooltip("音量を制御するAudioMixer")]
    [SerializeField] private AudioMixer audioMixer;

    [Header("音量スライダー設定")]
    [Tooltip("Master音量スライダー")]
    [SerializeField] private VolumeSliderSetting masterVolume = new VolumeSliderSetting { exposedParameterName = "MasterVolume", settingName = "Master" };

    [Tooltip("BGM音量スライダー")]
    [SerializeField] private VolumeSliderSetting bgmVolume = new VolumeSliderSetting { exposedParameterName = "BGMVolume", settingName = "BGM" };

    [Tooltip("SE音量スライダー")]
    [SerializeField] private VolumeSliderSetting seVolume = new VolumeSliderSetting { exposedParameterName = "SEVolume", settingName = "SE" };

    [Tooltip("CV音量スライダー")]
    [SerializeField] private VolumeSliderSetting cvVolume = new VolumeSliderSetting { exposedParameterName = "CVVolume", settingName = "CV" };

    [Header("音量設定")]
    [Tooltip("最小デシベル値（スライダーが0の時）")]
    [SerializeField] private float minDecibel = -80f;

    /// <summary>
    /// Ceiling for the clamp in ConvertToDecibel; at 0 dB, a slider value of 1 lands exactly on it.
    /// </summary>
    [Tooltip("最大デシベル値（スライダーが1の時）")]
    [SerializeField] private float maxDecibel = 0f;

    [Header("保存設定")]
    [Tooltip("スライダー変更時に自動保存する")]
    [SerializeField] private bool autoSave = true;

    // PlayerPrefsのキー
    private const string KEY_MASTER_VOLUME = "Volume_Master";
    private const string KEY_BGM_VOLUME = "Volume_BGM";
    private const string KEY_SE_VOLUME = "Volume_SE";
    private const string KEY_CV_VOLUME = "Volume_CV";

    void Start()
    {
        // AudioMixerの検証
        if (audioMixer == null)
        {
            Debug.LogError("[AudioMixerVolumeController] AudioMixerが設定されていません");
            // Returning here means no slider gets a listener, so later slider moves change
            // nothing.
            return;
        }

        // 各スライダーを初期化
        InitializeSlider(masterVolume, KEY_MASTER_VOLUME);
        InitializeSlider(bgmVolume, KEY_BGM_VOLUME);
        InitializeSlider(seVolume, KEY_SE_VOLUME);
        InitializeSlider(cvVolume, KEY_CV_VOLUME);
    }

    /// <summary>
    /// スライダーの初期化
    /// </summary>
    private void InitializeSlider(VolumeSliderSetting setting, string prefsKey)
    {
        // A slot without a slider or a parameter name is skipped: nothing is loaded and no
        // listener is added, though the public Set and Get methods still fall back to the mixer
        // for it.
        if (setting.volumeSlider == null)
        {
            Debug.LogWarning($"[AudioMixerVolumeController] スライダーが設定されていません: {setting.settingName}");
            return;
        }

        if (string.IsNullOrEmpty(setting.exposedParameterName))
        {
            Debug.LogWarning($"[AudioMixerVolumeController] パラメータ名が設定されていません: {setting.settingName}");
            return;
        }

        // 保存された値があれば読み込み、なければ初期値を使用
        float savedVolume = PlayerPrefs.GetFloat(prefsKey, setting.initialVolume);
        // Moves the slider without raising onValueChanged, so loading does not trigger a save; the
        // value is applied explicitly next.
        setting.volumeSlider.SetValueWithoutNotify(savedVolume);

        // 初期値を適用
        ApplyVolume(setting.exposedParameterName, savedVolume);

        // スライダーにリスナーを追加
        string paramName = setting.exposedParameterName;
        // Captured per call so each slider's lambda keeps its own parameter name and key.
        setting.volumeSlider.onValueChanged.AddListener((value) =>
        {
            // Runs on every slider change, including those made by the Set methods and
            // LoadVolumes. With autoSave, each change is written and saved at once.
            ApplyVolume(paramName, value);
            if (autoSave)
            {
                PlayerPrefs.SetFloat(prefsKey, value);
                PlayerPrefs.Save();
            }
        });
    }

    /// <summary>
    /// スライダー値をデシベル値に変換してAudioMixerに適用
    /// </summary>
    private void ApplyVolume(string parameterName, float sliderValue)
    {
        // Without a mixer nothing is written; this also covers the fallback paths in the setters
        // and LoadVolumes.
        if (audioMixer == null)
            return;

        // スライダー値（0～1）をデシベル値に変換
        float decibelValue = ConvertToDecibel(sliderValue);

        // AudioMixerのパラメータを設定
        audioMixer.SetFloat(parameterName, decibelValue);
    }

    /// <summary>
    /// スライダー値（0～1）をデシベル値（minDecibel～maxDecibel）に変換
    /// Logarithmicカーブを使用して人間の耳に自然な音量調整を実現
    /// </summary>
    private float ConvertToDecibel(float sliderValue)
    {
        // Log10 of zero or a negative number is undefined, so those inputs return minDecibel
        // directly. Otherwise 20 × log10(v) is used: 0.5 gives about −6.02 dB, and values below
        // 0.0001 fall under −80 and are clamped.
        if (sliderValue <= 0f)
        {
            return minDecibel;
        }

        // 対数スケールで変換（人間の耳の特性に合わせる）
        // sliderValue=1.0 → 0dB
        // sliderValue=0.5 → -6dB
        // sliderValue=0.01 → -40dB
        return Mathf.Clamp(Mathf.Log10(sliderValue) * 20f, minDecibel, maxDecibel);
    }

    /// <summary>
    /// デシベル値を0～1のスライダー値に変換
    /// </summary>
    private float ConvertFromDecibel(float decibel)
    {
        // Inverse of ConvertToDecibel, computing 10^(dB/20), so −6.02 dB gives about 0.5. Values
        // at or below minDecibel return 0, and the top is not clamped, so +6 dB gives about 2.
        if (decibel <= minDecibel)
        {
            return 0f;
        }

        // 逆対数スケールで変換
        // -20dB → 0.1, -6dB → 0.5, 0dB → 1.0
        return Mathf.Pow(10f, decibel / 20f);
    }

    /// <summary>
    /// Master音量を設定
    /// </summary>
    public void SetMasterVolume(float volume)
    {
        // With a slider, assigning value raises onValueChanged, so the listener from
        // InitializeSlider applies the value and may save it. Without a slider, the mixer is
        // written directly and nothing is saved.
        if (masterVolume.volumeSlider != null)
        {
            masterVolume.volumeSlider.value = volume;
        }
        else
        {
            ApplyVolume(masterVolume.exposedParameterName, volume);
        }
    }

    /// <summary>
    /// BGM音量を設定
    /// </summary>
    public void SetBGMVolume(float volume)
    {
        if (bgmVolume.volumeSlider != null)
        {
            bgmVolume.volumeSlider.value = volume;
        }
        else
        {
            ApplyVolume(bgmVolume.exposedParameterName, volume);
        }
    }

    /// <summary>
    /// SE音量を設定
    /// </summary>
    public void SetSEVolume(float volume)
    {
        if (seVolume.volumeSlider != null)
        {
            seVolume.volumeSlider.value = volume;
        }
        else
        {
            ApplyVolume(seVolume.exposedParameterName, volume);
        }
    }

    /// <summary>
    /// CV音量を設定
    /// </summary>
    public void SetCVVolume(float volume)
    {
        if (cvVolume.volumeSlider != null)
        {
            cvVolume.volumeSlider.value = volume;
        }
        else
        {
            ApplyVolume(cvVolume.exposedParameterName, volume);
        }
    }

    /// <summary>
    /// Master音量を取得（0～1）
    /// </summary>
    public float GetMasterVolume()
    {
        // The slider's value is returned as it stands. Only without a slider is the mixer's
        // current dB read back and converted, and 1 is returned if the parameter cannot be read.
        if (masterVolume.volumeSlider != null)
        {
            return masterVolume.volumeSlider.value;
        }
        
        // スライダーがない場合はAudioMixerから直接取得
        if (audioMixer.GetFloat(masterVolume.exposedParameterName, out float decibel))
        {
            return ConvertFromDecibel(decibel);
        }
        return 1f;
    }

    /// <summary>
    /// BGM音量を取得（0～1）
    /// </summary>
    public float GetBGMVolume()
    {
        if (bgmVolume.volumeSlider != null)
        {
            return bgmVolume.volumeSlider.value;
        }
        
        if (audioMixer.GetFloat(bgmVolume.exposedParameterName, out float decibel))
        {
            return ConvertFromDecibel(decibel);
        }
        return 1f;
    }

    /// <summary>
    /// SE音量を取得（0～1）
    /// </summary>
    public float GetSEVolume()
    {
        if (seVolume.volumeSlider != null)
        {
            return seVolume.volumeSlider.value;
        }
        
        if (audioMixer.GetFloat(seVolume.exposedParameterName, out float decibel))
        {
            return ConvertFromDecibel(decibel);
        }
        return 1f;
    }

    /// <summary>
    /// CV音量を取得（0～1）
    /// </summary>
    public float GetCVVolume()
    {
        if (cvVolume.volumeSlider != null)
        {
            return cvVolume.volumeSlider.value;
        }
        
        if (audioMixer.GetFloat(cvVolume.exposedParameterName, out float decibel))
        {
            return ConvertFromDecibel(decibel);
        }
        return 1f;
    }

    /// <summary>
    /// すべての音量を初期値にリセット
    /// </summary>
    public void ResetAllVolumes()
    {
        // Routed through the setters, so where a slider listener is registered and autoSave is on,
        // the initial values also overwrite the saved ones.
        SetMasterVolume(masterVolume.initialVolume);
        SetBGMVolume(bgmVolume.initialVolume);
        SetSEVolume(seVolume.initialVolume);
        SetCVVolume(cvVolume.initialVolume);
    }

    /// <summary>
    /// すべての音量をミュート
    /// </summary>
    public void MuteAll()
    {
        // Only the Master slot is set to 0, which maps to minDecibel; the BGM, SE and CV levels
        // are left as they were.
        SetMasterVolume(0f);
    }

    /// <summary>
    /// 音量設定を保存
    /// </summary>
    public void SaveVolumes()
    {
        // Values come through the getters, so a slot without a slider saves the mixer's value
        // converted back to 0–1, or 1 when it cannot be read.
        PlayerPrefs.SetFloat(KEY_MASTER_VOLUME, GetMasterVolume());
        PlayerPrefs.SetFloat(KEY_BGM_VOLUME, GetBGMVolume());
        PlayerPrefs.SetFloat(KEY_SE_VOLUME, GetSEVolume());
        PlayerPrefs.SetFloat(KEY_CV_VOLUME, GetCVVolume());
        PlayerPrefs.Save();

        Debug.Log("[AudioMixerVolumeController] 音量設定を保存しました");
    }

    /// <summary>
    /// 保存された音量設定を読み込む
    /// </summary>
    public void LoadVolumes()
    {
        float master = PlayerPrefs.GetFloat(KEY_MASTER_VOLUME, masterVolume.initialVolume);
        float bgm = PlayerPrefs.GetFloat(KEY_BGM_VOLUME, bgmVolume.initialVolume);
        float se = PlayerPrefs.GetFloat(KEY_SE_VOLUME, seVolume.initialVolume);
        float cv = PlayerPrefs.GetFloat(KEY_CV_VOLUME, cvVolume.initialVolume);

        // スライダーの値を更新
        if (masterVolume.volumeSlider != null)
        {
            // Assigning value raises each slider's listener, which applies the value and, with
            // autoSave, writes it back. The ApplyVolume calls below also cover slots that have no
            // slider.
            masterVolume.volumeSlider.value = master;
        }
        
        if (bgmVolume.volumeSlider != null)
        {
            bgmVolume.volumeSlider.value = bgm;
        }
        
        if (seVolume.volumeSlider != null)
        {
            seVolume.volumeSlider.value = se;
        }
        
        if (cvVolume.volumeSlider != null)
        {
            cvVolume.volumeSlider.value = cv;
        }

        // AudioMixerに直接適用
        ApplyVolume(masterVolume.exposedParameterName, master);
        ApplyVolume(bgmVolume.exposedParameterName, bgm);
        ApplyVolume(seVolume.exposedParameterName, se);
        ApplyVolume(cvVolume.exposedParameterName, cv);

        Debug.Log("[AudioMixerVolumeController] 音量設定を読み込みました");
    }

    /// <summary>
    /// 保存された音量設定をクリア
    /// </summary>
    public void DeleteSavedVolumes()
    {
        PlayerPrefs.DeleteKey(KEY_MASTER_VOLUME);
        PlayerPrefs.DeleteKey(KEY_BGM_VOLUME);
        PlayerPrefs.DeleteKey(KEY_SE_VOLUME);
        PlayerPrefs.DeleteKey(KEY_CV_VOLUME);
        PlayerPrefs.Save();

        Debug.Log("[AudioMixerVolumeController] 保存された音量設定を削除しました");
    }

    /// <summary>
    /// 保存された音量設定が存在するか確認
    /// </summary>
    public bool HasSavedVolumes()
    {
        // Only the Master key is checked; the other three keys are not consulted.
        return PlayerPrefs.HasKey(KEY_MASTER_VOLUME);
    }

    /// <summary>
    /// クリーンアップ処理
    /// </summary>
    private void OnDestroy()
    {
        if (masterVolume.volumeSlider != null)
        {
            // RemoveAllListeners clears every runtime listener on these sliders, including any
            // added by other components.
            masterVolume.volumeSlider.onValueChanged.RemoveAllListeners();
        }
        
        if (bgmVolume.volumeSlider != null)
        {
            bgmVolume.volumeSlider.onValueChanged.RemoveAllListeners();
        }
        
        if (seVolume.volumeSlider != null)
        {
            seVolume.volumeSlider.onValueChanged.RemoveAllListeners();
        }
        
        if (cvVolume.volumeSlider != null)
        {
            cvVolume.volumeSlider.onValueChanged.RemoveAllListeners();
        }
    }
}
