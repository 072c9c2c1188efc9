/*
 * Saves the character editor's current settings as numbered JSON files in
 * Application.persistentDataPath, each paired with a PNG face snapshot rendered by a dedicated
 * camera, and shows them, after inspector-assigned developer presets, as slots in a scroll view.
 * Start scans the existing files to find the next slot number, builds the developer slots and then
 * the saved slots, and wires the fixed buttons. Clicking a slot opens one shared confirm panel,
 * and the pending fields record whether a file-slot load, a developer-preset load or a delete is
 * waiting; each Show method clears the other two. Load and LoadFromDeveloperPreset push values
 * into the same controllers in the same order.
 */
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// キャラクター調整情報をJSONファイルとしてセーブ・ロードするスクリプト。
/// メインメニューに配置して使用する。
/// </summary>
public class CharacterPresetManager : MonoBehaviour
{
    /// <summary>
    /// Every controller below is null-checked before use, so one left unassigned is skipped: on
    /// save its field keeps whatever CharacterPresetData starts with, and on load nothing is
    /// applied to it.
    /// </summary>
    [Header("コントローラー参照")]
    [SerializeField] private BaseCharacterSwitcher baseCharacterSwitcher;
    [SerializeField] private BodyBlendShapeController bodyBlendShapeController;
    [SerializeField] private CharacterBoneController characterBoneController;
    [SerializeField] private FaceBlendShapeController faceBlendShapeController;
    [SerializeField] private HairPositionController hairPositionController;
    [SerializeField] private EyeColorChanger eyeColorChanger;
    [SerializeField] private EyebrowColorChanger eyebrowColorChanger;
    [SerializeField] private HairColorChanger hairColorChanger;
    [SerializeField] private EyeTextureSwitcher eyeTextureSwitcher;
    [SerializeField] private HairSwitcher hairSwitcher;
    /// <summary>
    /// These three optional references are used only when loading, never when saving.
    /// </summary>
    [Tooltip("ロード時にデフォルト表情を適用するためのコントローラー（任意）")]
    [SerializeField] private BaseCharacterDefaultExpressionController baseCharacterDefaultExpressionController;
    [Tooltip("ロード時に服を initialSelectionIndex の服に切り替えるための参照（任意）")]
    [SerializeField] private ClothingSwitcher clothingSwitcher;
    [Tooltip("ロード時に服の個別トグル状態をリセットするための参照（任意）")]
    [SerializeField] private ObjectToggler objectToggler;

    [Header("セーブ設定")]
    [Tooltip("セーブを開始するUIボタン（名前入力パネルを開く、複数可）")]
    [SerializeField] private Button[] saveButtons;
    [Tooltip("セーブファイル名のプレフィックス（拡張子なし）")]
    [SerializeField] private string saveFilePrefix = "CharacterPreset";

    [Header("名前入力UI設定")]
    [Tooltip("名前入力パネル（表示/非表示を切り替える親オブジェクト）")]
    [SerializeField] private GameObject nameInputPanel;
    [Tooltip("名前入力用InputField")]
    [SerializeField] private TMP_InputField nameInputField;
    [Tooltip("名前入力後のセーブ確定ボタン")]
    [SerializeField] private Button confirmSaveButton;
    [Tooltip("名前の最大文字数")]
    [SerializeField] private int maxNameLength = 6;
    [Tooltip("エラーメッセージ表示用テキスト")]
    [SerializeField] private TMP_Text errorText;

    [Header("キャラクター撮影設定")]
    [Tooltip("キャラクターの顔を撮影する専用カメラ")]
    [SerializeField] private Camera captureCamera;
    [Tooltip("キャラクター別の撮影カメラ位置（インデックス=キャラクター番号、Transformをアタッチ）")]
    [SerializeField] private Transform[] captureCameraPositions;
    [Tooltip("撮影画像の幅")]
    [SerializeField] private int captureWidth = 256;
    [Tooltip("撮影画像の高さ")]
    [SerializeField] private int captureHeight = 256;

    [Header("ScrollView設定")]
    [Tooltip("ScrollViewのContent（プレハブを追加する親）")]
    [SerializeField] private Transform scrollViewContent;
    [Tooltip("セーブスロットのプレハブ（Image + TextMeshProを含む）")]
    [SerializeField] private GameObject slotPrefab;
    [Header("ロード確認UI設定")]
    [Tooltip("ロード確認パネル（表示/非表示を切り替える親オブジェクト）")]
    [SerializeField] private GameObject loadConfirmPanel;
    [Tooltip("ロード確認パネルの顔画像プレビュー")]
    [SerializeField] private Image loadPreviewImage;
    [Tooltip("ロード確認パネルの名前テキスト")]
    [SerializeField] private TMP_Text loadPreviewNameText;
    [Tooltip("ロード実行ボタン")]
    [SerializeField] private Button loadButton;
    [Tooltip("ロードキャンセルボタン")]
    [SerializeField] private Button loadCancelButton;

    [Header("開発者プリセット設定")]
    [Tooltip("ロードメニューに最初から表示する開発者作成プリセット")]
    [SerializeField] private CharacterDefaultPreset[] developerPresets;
    /// <summary>
    /// -1 means no saved slot is waiting to be loaded.
    /// </summary>
    private int pendingLoadSlotIndex = -1;
    /// <summary>
    /// When set, OnConfirmLoad loads this preset and ignores pendingLoadSlotIndex.
    /// </summary>
    private CharacterDefaultPreset pendingDeveloperPreset;

    [Header("削除設定")]
    [Tooltip("削除実行ボタン（ロード確認パネル内に配置）")]
    [SerializeField] private Button deleteButton;
    [Header("スロット削除ボタン設定")]
    [Tooltip("slotPrefab内の削除ボタンのGameObject名")]
    [SerializeField] private string deleteButtonName = "DeleteButton";
    /// <summary>
    /// Together with pendingDeleteSlotObj, this is set by ShowDeleteConfirmPanel and reset to -1
    /// and null by HideConfirmPanel and the load panels.
    /// </summary>
    private int pendingDeleteSlotIndex = -1;
    private GameObject pendingDeleteSlotObj;
    /// <summary>
    /// Maps a saved slot's number to its instantiated UI object; developer preset slots are not
    /// stored here.
    /// </summary>
    private Dictionary<int, GameObject> slotObjects = new Dictionary<int, GameObject>();

    [Header("警告テキスト設定")]
    [Tooltip("ロード時の警告テキスト（例: 'ロードすると変更が失われます'）")]
    [SerializeField] private GameObject loadWarningText;
    [Tooltip("削除時の警告テキスト（例: '削除して良いですか？'）")]
    [SerializeField] private GameObject deleteWarningText;

    [Header("効果音設定")]
    [Tooltip("効果音再生用のAudioSource")]
    [SerializeField] private AudioSource audioSource;
    [Tooltip("セーブ成功時に再生する効果音")]
    [SerializeField] private AudioClip saveSuccessClip;

    /// <summary>
    /// This is the next index to try when saving. After Start it is one past the highest slot
    /// number among the save files found.
    /// </summary>
    private int nextSlotIndex = 0;
    /// <summary>
    /// This is one past the highest slot number, not a file count: with only slots 0 and 2 on disk
    /// it is 3.
    /// </summary>
    public int SaveCount => nextSlotIndex;

    /// <summary>
    /// With the default prefix, slot 4 maps to persistentDataPath/CharacterPreset_4.json.
    /// </summary>
    public string GetSaveFilePath(int slotIndex)
        => Path.Combine(Application.persistentDataPath, $"{saveFilePrefix}_{slotIndex}.json");

    public bool HasSaveData(int slotIndex)
        => File.Exists(GetSaveFilePath(slotIndex));

    private void Start()
    {
        // Slot numbers are read from the save file names, so a save above a deleted slot is still
        // listed: with slots 0 and 2 present, nextSlotIndex becomes 3.
        nextSlotIndex = 0;
        foreach (string file in Directory.GetFiles(Application.persistentDataPath, $"{saveFilePrefix}_*.json"))
        {
            // The substring starts after the prefix and its underscore, so
            // "CharacterPreset_12.json" yields "12" and raises nextSlotIndex to at least 13; names
            // whose remainder is not an integer are ignored.
            if (int.TryParse(Path.GetFileNameWithoutExtension(file).Substring(saveFilePrefix.Length + 1), out int slot))
                nextSlotIndex = Mathf.Max(nextSlotIndex, slot + 1);
        }

        if (saveButtons != null)
        {
            foreach (var btn in saveButtons)
            {
                if (btn != null)
                    btn.onClick.AddListener(ShowNameInputPanel);
            }
        }
        if (confirmSaveButton != null)
            confirmSaveButton.onClick.AddListener(OnConfirmSave);
        if (nameInputPanel != null)
            nameInputPanel.SetActive(false);
        // The camera stays disabled so it renders only when CaptureCharacterFace calls Render.
        if (captureCamera != null)
            captureCamera.enabled = false;
        // Developer presets are instantiated first, so they come before saved slots in the
        // content's child order.
        LoadDeveloperPresetsToScrollView();
        LoadExistingSlotsToScrollView();
        if (loadConfirmPanel != null)
            loadConfirmPanel.SetActive(false);
        if (loadButton != null)
            loadButton.onClick.AddListener(OnConfirmLoad);
        if (loadCancelButton != null)
            loadCancelButton.onClick.AddListener(HideConfirmPanel);
        if (deleteButton != null)
            deleteButton.onClick.AddListener(OnConfirmDelete);
    }

    // ──────────────────────────────────────────
    // 名前入力
    // ──────────────────────────────────────────

    /// <summary>
    /// 名前入力パネルを表示する。Saveボタンの OnClick に登録する。
    /// </summary>
    public void ShowNameInputPanel()
    {
        // The field and error text are cleared on every opening, so an old name or message never
        // carries over.
        if (nameInputPanel != null)
            nameInputPanel.SetActive(true);
        if (nameInputField != null)
            nameInputField.text = "";
        if (errorText != null)
            errorText.text = "";
    }

    /// <summary>
    /// 名前入力パネルを非表示にする。
    /// </summary>
    public void HideNameInputPanel()
    {
        if (nameInputPanel != null)
            nameInputPanel.SetActive(false);
    }

    private void OnConfirmSave()
    {
        // A missing input field gives an empty name, which passes the length check.
        string inputName = nameInputField != null ? nameInputField.text : "";

        // 文字数チェック
        if (inputName.Length > maxNameLength)
        {
            if (errorText != null)
                errorText.text = $"{maxNameLength}文字以内で入力してください";
            return;
        }

        // The panel is hidden only after Save returns.
        SaveToNextSlot(inputName);
        HideNameInputPanel();
    }

    /// <summary>
    /// キャラクターの顔を撮影してPNGバイト配列を返す。
    /// </summary>
    private byte[] CaptureCharacterFace()
    {
        // Without a camera Save writes no PNG and the new slot gets no thumbnail.
        if (captureCamera == null) return null;

        // The camera is moved before rendering so the shot frames the currently selected
        // character.
        ApplyCaptureCameraPosition();

        // A 24-bit depth buffer is requested so the 3D model renders with depth testing.
        RenderTexture renderTexture = new RenderTexture(captureWidth, captureHeight, 24);
        captureCamera.targetTexture = renderTexture;
        // The camera is enabled only for this synchronous Render call and disabled again below.
        captureCamera.enabled = true;
        captureCamera.Render();

        // ReadPixels reads from the active RenderTexture, so the capture target is made active and
        // the previous one restored afterwards.
        RenderTexture previousActive = RenderTexture.active;
        RenderTexture.active = renderTexture;

        // RGB24 drops alpha and the texture has no mipmaps.
        Texture2D texture = new Texture2D(captureWidth, captureHeight, TextureFormat.RGB24, false);
        texture.ReadPixels(new Rect(0, 0, captureWidth, captureHeight), 0, 0);
        texture.Apply();

        RenderTexture.active = previousActive;
        captureCamera.targetTexture = null;
        captureCamera.enabled = false;
        // The render texture and the readback texture are destroyed here, so only the encoded
        // bytes outlive the method.
        Destroy(renderTexture);

        byte[] pngBytes = texture.EncodeToPNG();
        Destroy(texture);

        return pngBytes;
    }

    /// <summary>
    /// With CurrentIndex 1 and three poses, element 1's position and rotation are copied; an index
    /// of 3 or -1 returns without moving the camera.
    /// </summary>
    private void ApplyCaptureCameraPosition()
    {
        if (captureCameraPositions == null || captureCamera == null || baseCharacterSwitcher == null)
        {
            return;
        }

        int index = baseCharacterSwitcher.CurrentIndex;
        if (index < 0 || index >= captureCameraPositions.Length)
        {
            return;
        }

        Transform cameraPose = captureCameraPositions[index];
        if (cameraPose == null)
        {
            return;
        }

        captureCamera.transform.position = cameraPose.position;
        captureCamera.transform.rotation = cameraPose.rotation;
    }

    /// <summary>
    /// スロットインデックスから画像ファイルのパスを生成する。
    /// </summary>
    public string GetImageFilePath(int slotIndex)
        => Path.Combine(Application.persistentDataPath, $"{saveFilePrefix}_{slotIndex}.png");

    /// <summary>
    /// PNGバイト配列からSpriteを生成する。nullの場合はnullを返す。
    /// </summary>
    private Sprite CreateSpriteFromPNG(byte[] pngBytes)
    {
        // Empty or null bytes give null, which callers treat as no thumbnail.
        if (pngBytes == null || pngBytes.Length == 0) return null;

        // The 2x2 size is a placeholder; LoadImage resizes the texture to the PNG's dimensions,
        // and the sprite spans the whole texture with a centered pivot.
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(pngBytes);
        return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
    }

    /// <summary>
    /// Called from LoadExistingSlotsToScrollView at start and from Save after each save; a repeated
    /// index overwrites its entry in slotObjects.
    /// </summary>
    private void AddSlotToScrollView(int slotIndex, string characterName, byte[] pngBytes)
    {
        if (scrollViewContent == null || slotPrefab == null) return;

        GameObject slotObj = Instantiate(slotPrefab, scrollViewContent);
        slotObjects[slotIndex] = slotObj;

        // サムネイル（Image）に顔PNG画像を設定
        Image thumbnail = slotObj.GetComponentInChildren<Image>();
        Sprite previewSprite = null;
        if (thumbnail != null && pngBytes != null)
        {
            previewSprite = CreateSpriteFromPNG(pngBytes);
            if (previewSprite != null)
            {
                thumbnail.sprite = previewSprite;
            }
        }

        // TMPテキストにセーブ時入力名を表示
        TMP_Text nameText = slotObj.GetComponentInChildren<TMP_Text>();
        if (nameText != null)
        {
            nameText.text = characterName;
            nameText.alignment = TextAlignmentOptions.Center;
        }

        // スロットのボタンにロード確認パネルを開く処理を登録
        Button slotButton = slotObj.GetComponentInChildren<Button>();
        if (slotButton != null)
        {
            // Copies are captured so each listener keeps this slot's values.
            int capturedIndex = slotIndex;
            string capturedName = characterName;
            Sprite capturedSprite = previewSprite;
            slotButton.onClick.AddListener(() => ShowLoadConfirmPanel(capturedIndex, capturedName, capturedSprite));
        }

        // 削除ボタンを設定
        SetupDeleteButton(slotObj, slotIndex, characterName, previewSprite, showDelete: true);
    }

    /// <summary>
    /// インスペクターで設定された開発者プリセットをロードメニュー（ScrollView）に表示する。
    /// </summary>
    private void LoadDeveloperPresetsToScrollView()
    {
        // Null entries in developerPresets are skipped.
        if (developerPresets == null || scrollViewContent == null || slotPrefab == null) return;

        foreach (var preset in developerPresets)
        {
            if (preset == null) continue;
            AddDeveloperPresetSlotToScrollView(preset);
        }
    }

    /// <summary>
    /// 開発者プリセット1件を専用スロットとしてScrollViewに追加する（削除ボタン非表示）。
    /// </summary>
    private void AddDeveloperPresetSlotToScrollView(CharacterDefaultPreset preset)
    {
        if (scrollViewContent == null || slotPrefab == null) return;

        GameObject slotObj = Instantiate(slotPrefab, scrollViewContent);

        // サムネイル（Image）にプリセットのアイコンを設定
        Image thumbnail = slotObj.GetComponentInChildren<Image>();
        // Developer slots use the preset's icon rather than a captured PNG.
        if (thumbnail != null && preset.icon != null)
        {
            thumbnail.sprite = preset.icon;
        }

        // TMPテキストにプリセット名を表示
        TMP_Text nameText = slotObj.GetComponentInChildren<TMP_Text>();
        if (nameText != null)
        {
            nameText.text = preset.characterName;
            nameText.alignment = TextAlignmentOptions.Center;
        }

        // スロットのボタンに開発者プリセットのロード確認パネルを開く処理を登録
        Button slotButton = slotObj.GetComponentInChildren<Button>();
        if (slotButton != null)
        {
            var capturedPreset = preset;
            slotButton.onClick.AddListener(() => ShowLoadConfirmPanelForDeveloperPreset(capturedPreset));
        }

        // 開発者プリセットスロットには削除ボタンを非表示にする
        SetupDeleteButton(slotObj, -1, null, null, showDelete: false);
    }

    /// <summary>
    /// スロット内の削除ボタンに処理を登録する。
    /// </summary>
    private void SetupDeleteButton(GameObject slotObj, int slotIndex, string characterName, Sprite previewSprite, bool showDelete)
    {
        // A prefab without a child of this name simply has no delete action.
        Transform deleteTransform = slotObj.transform.Find(deleteButtonName);
        if (deleteTransform == null) return;

        if (!showDelete)
        {
            deleteTransform.gameObject.SetActive(false);
            return;
        }

        Button deleteBtn = deleteTransform.GetComponent<Button>();
        if (deleteBtn != null)
        {
            int capturedIndex = slotIndex;
            string capturedName = characterName;
            Sprite capturedSprite = previewSprite;
            GameObject capturedObj = slotObj;
            // The slot object is captured so DeleteSlot can destroy this exact UI element.
            deleteBtn.onClick.AddListener(() => ShowDeleteConfirmPanel(capturedIndex, capturedName, capturedSprite, capturedObj));
        }
    }

    /// <summary>
    /// 削除確認パネルを表示する。ロード確認パネルを削除確認用に流用する。
    /// </summary>
    private void ShowDeleteConfirmPanel(int slotIndex, string characterName, Sprite previewSprite, GameObject slotObj)
    {
        pendingDeleteSlotIndex = slotIndex;
        pendingDeleteSlotObj = slotObj;
        // Load state is cleared so the shared panel's confirm path can only delete.
        pendingLoadSlotIndex = -1;
        pendingDeveloperPreset = null;

        if (loadConfirmPanel != null)
            loadConfirmPanel.SetActive(true);
        // A null sprite leaves whatever image the panel showed last.
        if (loadPreviewImage != null && previewSprite != null)
            loadPreviewImage.sprite = previewSprite;
        if (loadPreviewNameText != null)
            loadPreviewNameText.text = characterName;

        SetConfirmButtonVisibility(showLoad: false, showDelete: true);
    }

    /// <summary>
    /// 削除確認パネルを閉じる。
    /// </summary>
    public void HideConfirmPanel()
    {
        // Used by the cancel button and after every confirmed load or delete, it resets all
        // pending state so no stale action survives.
        if (loadConfirmPanel != null)
            loadConfirmPanel.SetActive(false);
        pendingLoadSlotIndex = -1;
        pendingDeveloperPreset = null;
        pendingDeleteSlotIndex = -1;
        pendingDeleteSlotObj = null;
    }

    private void OnConfirmDelete()
    {
        // Without a pending delete, the button does nothing.
        if (pendingDeleteSlotIndex < 0) return;
        DeleteSlot(pendingDeleteSlotIndex);
        HideConfirmPanel();
    }

    /// <summary>
    /// スロットインデックスを指定してセーブデータ・撮影画像を削除し、スロットオブジェクトをUIから取り除く。
    /// </summary>
    private void DeleteSlot(int slotIndex)
    {
        // Missing files are skipped, so deleting a slot whose JSON or PNG is already gone does not
        // throw from these checks.
        string filePath = GetSaveFilePath(slotIndex);
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        string imagePath = GetImageFilePath(slotIndex);
        if (File.Exists(imagePath))
        {
            File.Delete(imagePath);
        }

        // This depends on pendingDeleteSlotObj still being set, which is why OnConfirmDelete calls
        // DeleteSlot before HideConfirmPanel.
        if (pendingDeleteSlotObj != null)
        {
            Destroy(pendingDeleteSlotObj);
            slotObjects.Remove(slotIndex);
        }

        // nextSlotIndex is not lowered, so a deleted number is not reused this session; after a
        // restart Start recomputes max+1, so deleting the highest slot lets its number be reused.
        Debug.Log($"[CharacterPresetManager] スロット{slotIndex} 削除完了");
    }

    private void LoadExistingSlotsToScrollView()
    {
        // Only indices below nextSlotIndex are visited. The File.Exists check skips the numbers of
        // deleted slots, and a file can also be deleted after Start has run.
        for (int i = 0; i < nextSlotIndex; i++)
        {
            string filePath = GetSaveFilePath(i);
            string imagePath = GetImageFilePath(i);
            if (File.Exists(filePath))
            {
                // Only the character name is read here; the other saved values are read again by
                // Load.
                string json = File.ReadAllText(filePath);
                CharacterPresetData data = JsonUtility.FromJson<CharacterPresetData>(json);
                // JSON that parses to null gives an empty name instead of skipping the slot.
                string slotCharacterName = data != null ? data.characterName : "";

                // A slot whose PNG is missing still appears, just without a thumbnail.
                byte[] pngBytes = null;
                if (File.Exists(imagePath))
                {
                    pngBytes = File.ReadAllBytes(imagePath);
                }

                AddSlotToScrollView(i, slotCharacterName, pngBytes);
            }
        }
    }

    /// <summary>
    /// 現在の調整情報を次の空きスロットにセーブする。
    /// </summary>
    public void SaveToNextSlot(string characterName = "")
    {
        // The loop skips past files that already exist, such as ones written after Start, so a new
        // save never overwrites one.
        while (HasSaveData(nextSlotIndex))
            nextSlotIndex++;
        Save(nextSlotIndex, characterName);
        // Advanced after writing, so the next save starts checking from the following number.
        nextSlotIndex++;
    }

    /// <summary>
    /// 現在の調整情報を指定したスロットにJSONファイルとしてセーブする。
    /// </summary>
    public void Save(int slotIndex, string characterName = "")
    {
        CharacterPresetData data = new CharacterPresetData();

        data.characterName = characterName;

        if (baseCharacterSwitcher != null)
            data.baseCharacterIndex = baseCharacterSwitcher.CurrentIndex;

        // 先にキャラクター撮影を行い、同フレーム内でPNGを保存する
        byte[] pngBytes = CaptureCharacterFace();
        if (pngBytes != null)
        {
            string imagePath = GetImageFilePath(slotIndex);
            File.WriteAllBytes(imagePath, pngBytes);
        }

        if (bodyBlendShapeController != null)
            data.bodyBlendShapeValues = bodyBlendShapeController.GetSliderValues();

        if (characterBoneController != null)
            data.boneValues = characterBoneController.GetSliderValues();

        if (faceBlendShapeController != null)
            data.faceBlendShapeValues = faceBlendShapeController.GetSliderValues();

        if (hairPositionController != null)
            data.hairPositionValue = hairPositionController.GetSliderValue();

        if (eyeColorChanger != null)
            data.eyeColor = eyeColorChanger.GetCurrentColor();

        if (eyebrowColorChanger != null)
            data.eyebrowColor = eyebrowColorChanger.GetCurrentColor();

        if (hairColorChanger != null)
            data.hairColor = hairColorChanger.GetCurrentColor();

        if (eyeTextureSwitcher != null)
            data.eyeTextureIndex = eyeTextureSwitcher.CurrentIndex;

        if (hairSwitcher != null)
            data.hairIndex = hairSwitcher.CurrentIndex;

        // prettyPrint is on, so the file is indented and readable.
        string json = JsonUtility.ToJson(data, true);
        string filePath = GetSaveFilePath(slotIndex);
        File.WriteAllText(filePath, json);
        Debug.Log($"[CharacterPresetManager] スロット{slotIndex} セーブ完了: {filePath}");
        // The new slot uses the bytes just captured rather than reading the PNG back from disk.
        AddSlotToScrollView(slotIndex, characterName, pngBytes);

        // The sound plays only when both the source and the clip are assigned.
        if (audioSource != null && saveSuccessClip != null)
        {
            audioSource.PlayOneShot(saveSuccessClip);
        }
    }

    /// <summary>
    /// ロード確認パネルを表示する。セーブスロットのボタンから呼ばれる。
    /// </summary>
    private void ShowLoadConfirmPanel(int slotIndex, string characterName, Sprite previewSprite)
    {
        pendingLoadSlotIndex = slotIndex;
        // The developer preset and delete state are cleared so OnConfirmLoad loads this file slot.
        pendingDeveloperPreset = null;
        pendingDeleteSlotIndex = -1;
        pendingDeleteSlotObj = null;

        if (loadConfirmPanel != null)
            loadConfirmPanel.SetActive(true);
        if (loadPreviewImage != null && previewSprite != null)
            loadPreviewImage.sprite = previewSprite;
        if (loadPreviewNameText != null)
            loadPreviewNameText.text = characterName;

        SetConfirmButtonVisibility(showLoad: true, showDelete: false);
    }

    /// <summary>
    /// 開発者プリセット用のロード確認パネルを表示する。開発者プリセットスロットのボタンから呼ばれる。
    /// </summary>
    private void ShowLoadConfirmPanelForDeveloperPreset(CharacterDefaultPreset preset)
    {
        // The slot index is cleared so OnConfirmLoad takes the preset branch.
        pendingLoadSlotIndex = -1;
        pendingDeveloperPreset = preset;
        pendingDeleteSlotIndex = -1;
        pendingDeleteSlotObj = null;

        if (loadConfirmPanel != null)
            loadConfirmPanel.SetActive(true);
        if (loadPreviewImage != null && preset.icon != null)
            loadPreviewImage.sprite = preset.icon;
        if (loadPreviewNameText != null)
            loadPreviewNameText.text = preset.characterName;

        SetConfirmButtonVisibility(showLoad: true, showDelete: false);
    }

    /// <summary>
    /// 確認ボタン（ロード／削除）と警告テキストの表示・非表示を一括で切り替える。
    /// </summary>
    private void SetConfirmButtonVisibility(bool showLoad, bool showDelete)
    {
        // Each warning text follows its button, so the panel shows either the load pair or the
        // delete pair.
        if (loadButton != null)
            loadButton.gameObject.SetActive(showLoad);
        if (deleteButton != null)
            deleteButton.gameObject.SetActive(showDelete);
        if (loadWarningText != null)
            loadWarningText.SetActive(showLoad);
        if (deleteWarningText != null)
            deleteWarningText.SetActive(showDelete);
    }

    /// <summary>
    /// ロード確認パネルを非表示にする。キャンセルボタンから呼ぶ。
    /// </summary>
    public void HideLoadConfirmPanel()
    {
        HideConfirmPanel();
    }

    private void OnConfirmLoad()
    {
        // The developer preset is checked first; only when it is null does the slot index decide.
        if (pendingDeveloperPreset != null)
        {
            LoadFromDeveloperPreset(pendingDeveloperPreset);
            HideLoadConfirmPanel();
            return;
        }

        if (pendingLoadSlotIndex < 0) return;
        Load(pendingLoadSlotIndex);
        HideLoadConfirmPanel();
    }

    /// <summary>
    /// 指定したスロットのJSONファイルからキャラクター情報を読み込んで反映する。
    /// </summary>
    public void Load(int slotIndex)
    {
        // A missing file logs a warning and leaves every controller unchanged.
        string filePath = GetSaveFilePath(slotIndex);
        if (!File.Exists(filePath))
        {
            Debug.LogWarning($"[CharacterPresetManager] セーブデータが見つかりません: {filePath}");
            return;
        }

        string json = File.ReadAllText(filePath);
        CharacterPresetData data = JsonUtility.FromJson<CharacterPresetData>(json);
        // If the JSON parses to null, no controller is touched.
        if (data == null) return;

        // The base character is set first, and every later call, including the default expression
        // given the same index, runs after it.
        if (baseCharacterSwitcher != null)
            baseCharacterSwitcher.SetCharacter(data.baseCharacterIndex);

        if (hairSwitcher != null)
            hairSwitcher.SetHair(data.hairIndex);

        if (eyeTextureSwitcher != null)
            eyeTextureSwitcher.SetTexture(data.eyeTextureIndex);

        // A null array leaves that controller's current sliders as they are.
        if (bodyBlendShapeController != null && data.bodyBlendShapeValues != null)
            bodyBlendShapeController.SetSliderValues(data.bodyBlendShapeValues);

        if (characterBoneController != null && data.boneValues != null)
            characterBoneController.SetSliderValues(data.boneValues);

        if (faceBlendShapeController != null && data.faceBlendShapeValues != null)
            faceBlendShapeController.SetSliderValues(data.faceBlendShapeValues);

        // Single values and colors are applied without a null check, so they always overwrite the
        // current state.
        if (hairPositionController != null)
            hairPositionController.SetSliderValue(data.hairPositionValue);

        if (eyeColorChanger != null)
            eyeColorChanger.SetColor(data.eyeColor);

        if (eyebrowColorChanger != null)
            eyebrowColorChanger.SetColor(data.eyebrowColor);

        if (hairColorChanger != null)
            hairColorChanger.SetColor(data.hairColor);

        if (baseCharacterDefaultExpressionController != null)
            baseCharacterDefaultExpressionController.ApplyDefaultExpressionForCharacter(data.baseCharacterIndex);

        // Clothing is not part of the save, so every load returns it to the initial selection.
        if (clothingSwitcher != null)
            clothingSwitcher.ResetToInitialSelection();

        // Toggle state is reset after the character change; without an objectToggler only a
        // warning is logged.
        if (objectToggler != null)
            objectToggler.ResetVisibilityForCurrentCharacter();
        else
            Debug.LogWarning("[CharacterPresetManager] objectToggler が未設定のため、個別トグル状態をリセットできません");

        Debug.Log($"[CharacterPresetManager] スロット{slotIndex} ロード完了");
    }

    /// <summary>
    /// 開発者プリセットの情報をキャラクターに反映する。
    /// </summary>
    public void LoadFromDeveloperPreset(CharacterDefaultPreset preset)
    {
        // Mirrors Load field by field, reading from the preset asset instead of a JSON file.
        if (preset == null)
        {
            return;
        }

        if (baseCharacterSwitcher != null)
            baseCharacterSwitcher.SetCharacter(preset.baseCharacterIndex);

        if (hairSwitcher != null)
            hairSwitcher.SetHair(preset.hairIndex);

        if (eyeTextureSwitcher != null)
            eyeTextureSwitcher.SetTexture(preset.eyeTextureIndex);

        // As in Load, a null array on the preset leaves that controller unchanged.
        if (bodyBlendShapeController != null && preset.bodyBlendShapeValues != null)
            bodyBlendShapeController.SetSliderValues(preset.bodyBlendShapeValues);

        if (characterBoneController != null && preset.boneValues != null)
            characterBoneController.SetSliderValues(preset.boneValues);

        if (faceBlendShapeController != null && preset.faceBlendShapeValues != null)
            faceBlendShapeController.SetSliderValues(preset.faceBlendShapeValues);

        if (hairPositionController != null)
            hairPositionController.SetSliderValue(preset.hairPositionValue);

        if (eyeColorChanger != null)
            eyeColorChanger.SetColor(preset.eyeColor);

        if (eyebrowColorChanger != null)
            eyebrowColorChanger.SetColor(preset.eyebrowColor);

        if (hairColorChanger != null)
            hairColorChanger.SetColor(preset.hairColor);

        if (baseCharacterDefaultExpressionController != null)
            baseCharacterDefaultExpressionController.ApplyDefaultExpressionForCharacter(preset.baseCharacterIndex);

        // Clothing and toggles are reset exactly as in Load, so a preset load ends in the same
        // state.
        if (clothingSwitcher != null)
            clothingSwitcher.ResetToInitialSelection();

        if (objectToggler != null)
            objectToggler.ResetVisibilityForCurrentCharacter();
        else
            Debug.LogWarning("[CharacterPresetManager] objectToggler が未設定のため、個別トグル状態をリセットできません");

        Debug.Log($"[CharacterPresetManager] 開発者プリセット '{preset.characterName}' ロード完了");
    }

    /// <summary>
    /// Removes only the listeners added in Start on the fixed buttons.
    /// </summary>
    private void OnDestroy()
    {
        if (saveButtons != null)
        {
            foreach (var btn in saveButtons)
            {
                if (btn != null)
                    btn.onClick.RemoveListener(ShowNameInputPanel);
            }
        }
        if (confirmSaveButton != null)
            confirmSaveButton.onClick.RemoveListener(OnConfirmSave);
        if (loadButton != null)
            loadButton.onClick.RemoveListener(OnConfirmLoad);
        if (loadCancelButton != null)
            loadCancelButton.onClick.RemoveListener(HideConfirmPanel);
        if (deleteButton != null)
            deleteButton.onClick.RemoveListener(OnConfirmDelete);
    }
}
