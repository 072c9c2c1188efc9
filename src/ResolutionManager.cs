/*
 * Switches the game window between preset windowed sizes and full screen through
 * Screen.SetResolution. In Start, each preset's button is wired to ApplyResolution by index, which
 * records that index for GetCurrentSettingName. lastWindowedWidth and lastWindowedHeight hold the
 * size that ToggleFullScreen returns to when leaving full screen. Every windowed call updates
 * them, and entering full screen through the toggle first copies the current window size into
 * them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ResolutionSetting
{
    [Tooltip("この解像度を選択するボタン")]
    public Button selectButton;
    [Tooltip("解像度の幅（ピクセル）")]
    public int width = 1920;
    [Tooltip("解像度の高さ（ピクセル）")]
    public int height = 1080;
    [Tooltip("設定の名前（識別用）")]
    public string settingName = "解像度設定";
}

public class ResolutionManager : MonoBehaviour
{
    [Header("解像度設定")]
    [SerializeField] private List<ResolutionSetting> resolutionSettings = new List<ResolutionSetting>();

    [Header("フルスクリーン専用ボタン")]
    [Tooltip("フルスクリーンに切り替えるボタン（オプション）")]
    [SerializeField] private Button fullScreenButton;
    
    [Header("フルスクリーンモード設定")]
    [Tooltip("フルスクリーン時のモード")]
    [SerializeField] private FullScreenMode fullScreenMode = FullScreenMode.FullScreenWindow;

    private int currentSettingIndex = -1;
    /// <summary>
    /// These 1920x1080 defaults are replaced in Start by the screen size at startup.
    /// </summary>
    private int lastWindowedWidth = 1920;
    private int lastWindowedHeight = 1080;

    // プロパティ
    public int CurrentSettingIndex => currentSettingIndex;
    public bool IsFullScreen => Screen.fullScreen;

    private void Start()
    {
        // 現在の解像度を記憶
        lastWindowedWidth = Screen.width;
        lastWindowedHeight = Screen.height;

        // 各解像度ボタンの初期化
        if (resolutionSettings != null)
        {
            for (int i = 0; i < resolutionSettings.Count; i++)
            {
                int settingIndex = i; // キャプチャ用にローカル変数を作成
                ResolutionSetting setting = resolutionSettings[i];
                
                if (setting.selectButton != null)
                {
                    // Captures the per-iteration copy so each button applies its own index.
                    setting.selectButton.onClick.AddListener(() => ApplyResolution(settingIndex));
                }
                else
                {
                    Debug.LogWarning($"[ResolutionManager] ボタンが設定されていません: {setting.settingName}");
                }
            }
        }

        // フルスクリーンボタンの初期化
        if (fullScreenButton != null)
        {
            fullScreenButton.onClick.AddListener(ToggleFullScreen);
        }
    }

    /// <summary>
    /// 指定されたインデックスの解像度を適用（ウィンドウモード）
    /// </summary>
    public void ApplyResolution(int settingIndex)
    {
        if (resolutionSettings == null || settingIndex < 0 || settingIndex >= resolutionSettings.Count)
            return;

        ResolutionSetting setting = resolutionSettings[settingIndex];
        // Always windowed, so choosing a preset while in full screen leaves full screen.
        SetWindowed(setting.width, setting.height);
        // The index is recorded only here. SetWindowed, Set720p and the other fixed-size methods
        // leave it unchanged, so GetCurrentSettingName keeps reporting the last preset's name.
        currentSettingIndex = settingIndex;
        
        Debug.Log($"[ResolutionManager] 解像度を変更: {setting.width}x{setting.height}");
    }

    /// <summary>
    /// ウィンドウモードで指定解像度を適用
    /// </summary>
    public void SetWindowed(int width, int height)
    {
        lastWindowedWidth = width;
        lastWindowedHeight = height;
        Screen.SetResolution(width, height, false);
    }

    /// <summary>
    /// フルスクリーンモードで指定解像度を適用
    /// </summary>
    public void SetFullScreen(int width = 0, int height = 0)
    {
        // A zero or negative value in either dimension selects the monitor's current resolution,
        // so SetFullScreen() and SetFullScreen(0, 1080) both use the native size.
        if (width <= 0 || height <= 0)
        {
            // 解像度が指定されていない場合はネイティブ解像度を使用
            Resolution native = Screen.currentResolution;
            width = native.width;
            height = native.height;
        }
        
        // Uses the serialized fullScreenMode, which defaults to a borderless full screen window.
        Screen.SetResolution(width, height, fullScreenMode);
    }

    /// <summary>
    /// フルスクリーン切り替え
    /// </summary>
    public void ToggleFullScreen()
    {
        if (Screen.fullScreen)
        {
            // フルスクリーン → ウィンドウモード（最後のウィンドウサイズを使用）
            SetWindowed(lastWindowedWidth, lastWindowedHeight);
        }
        else
        {
            // ウィンドウモード → フルスクリーン（現在の解像度を記憶してから切り替え）
            lastWindowedWidth = Screen.width;
            // Saved before switching, because SetFullScreen does not touch the saved size and the
            // later return to windowed mode restores it.
            lastWindowedHeight = Screen.height;
            SetFullScreen();
        }
    }

    /// <summary>
    /// 720ボタン用 - 1280x720（ウィンドウモード）
    /// </summary>
    public void Set720p()
    {
        // Like every SetWindowed call, this fixed size also becomes the size that ToggleFullScreen
        // restores.
        SetWindowed(1280, 720);
    }

    /// <summary>
    /// 900ボタン用 - 1600x900（ウィンドウモード）
    /// </summary>
    public void Set900p()
    {
        SetWindowed(1600, 900);
    }

    /// <summary>
    /// 1080ボタン用 - 1920x1080（ウィンドウモード）
    /// </summary>
    public void Set1080p()
    {
        SetWindowed(1920, 1080);
    }

    /// <summary>
    /// 設定名を指定して解像度を適用
    /// </summary>
    public bool ApplyResolutionByName(string settingName)
    {
        if (resolutionSettings == null || string.IsNullOrEmpty(settingName))
            return false;

        // Returns on the first match, so with duplicate names the earliest entry wins; true means
        // a preset was found and applied.
        for (int i = 0; i < resolutionSettings.Count; i++)
        {
            if (resolutionSettings[i].settingName == settingName)
            {
                ApplyResolution(i);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 現在の解像度を取得
    /// </summary>
    public Vector2Int GetCurrentResolution()
    {
        return new Vector2Int(Screen.width, Screen.height);
    }

    /// <summary>
    /// 現在の設定名を取得
    /// </summary>
    public string GetCurrentSettingName()
    {
        // Returns an empty string until a preset has been applied, since the index starts at -1.
        if (currentSettingIndex < 0 || currentSettingIndex >= resolutionSettings.Count)
            return string.Empty;

        return resolutionSettings[currentSettingIndex].settingName;
    }

    private void OnDestroy()
    {
        // ボタンのリスナーをクリーンアップ
        if (resolutionSettings != null)
        {
            foreach (var setting in resolutionSettings)
            {
                if (setting.selectButton != null)
                {
                    setting.selectButton.onClick.RemoveAllListeners();
                }
            }
        }

        if (fullScreenButton != null)
        {
            fullScreenButton.onClick.RemoveAllListeners();
        }
    }
}
