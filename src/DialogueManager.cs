using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 対象となるゲームオブジェクトのキー名と参照を保持する構造体
/// </summary>
[System.Serializable]
public class DialogueObjectEntry
{
    /// <summary>
    /// Entries with an empty key or no target are skipped when the dictionary is built; the other
    /// entry classes follow the same rule.
    /// </summary>
    [Tooltip("オブジェクトを識別するキー名")]
    public string key;
    [Tooltip("対象のゲームオブジェクト")]
    public GameObject targetObject;
}

/// <summary>
/// アニメーター対象のキー名と参照を保持する構造体
/// </summary>
[System.Serializable]
public class DialogueAnimatorEntry
{
    [Tooltip("Animatorを識別するキー名")]
    public string key;
    [Tooltip("対象のAnimator")]
    public Animator targetAnimator;
}

/// <summary>
/// オーディオソース対象のキー名と参照を保持する構造体
/// </summary>
[System.Serializable]
public class DialogueAudioSourceEntry
{
    [Tooltip("AudioSourceを識別するキー名")]
    public string key;
    [Tooltip("対象のAudioSource")]
    public AudioSource targetAudioSource;
}

/// <summary>
/// 会話画像変更対象のキー名と参照を保持する構造体
/// </summary>
[System.Serializable]
public class DialogueImageEntry
{
    [Tooltip("Imageを識別するキー名")]
    public string key;
    [Tooltip("対象のImage")]
    public Image targetImage;
}

/// <summary>
/// 会話開始ボタンと会話データのペアを保持する構造体
/// </summary>
[System.Serializable]
public class DialogueStartButtonPair
{
    /// <summary>
    /// A listener is added at Start only when both the button and the data are set.
    /// </summary>
    [Tooltip("会話を開始するボタン")]
    public Button button;
    [Tooltip("開始する会話データ")]
    public DialogueData dialogueData;
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "会話開始設定";
}

/// <summary>
/// 会話システムを管理するマネージャー
/// </summary>
public class DialogueManager : MonoBehaviour
{
    [Header("UI参照")]
    [SerializeField] private TextMeshProUGUI speakerText;
    [SerializeField] private TextMeshProUGUI dialogueText;
    [SerializeField] private Button nextButton;
    
    [Header("会話パネル")]
    [SerializeField] private GameObject dialoguePanel;
    
    [Header("ゲーム開始時の会話")]
    [SerializeField] private bool startDialogueOnAwake = false;
    [SerializeField] private DialogueData startDialogueData;
    
    [Header("会話開始ボタン設定")]
    [SerializeField] private DialogueStartButtonPair[] dialogueStartButtons;
    
    [Header("会話中に操作するオブジェクトの登録")]
    [SerializeField] private DialogueObjectEntry[] dialogueObjects;
    
    [Header("会話中に使用するAnimatorの登録")]
    [SerializeField] private DialogueAnimatorEntry[] dialogueAnimators;
    
    [Header("会話中に使用するAudioSourceの登録")]
    [SerializeField] private DialogueAudioSourceEntry[] dialogueAudioSources;
    
    [Header("会話中に変更するImageの登録")]
    [SerializeField] private DialogueImageEntry[] dialogueImages;
    
    // オブジェクトキーから実際のオブジェクトへのマッピング
    private Dictionary<string, GameObject> objectDictionary = new Dictionary<string, GameObject>();
    
    // Animatorキーから実際のAnimatorへのマッピング
    private Dictionary<string, Animator> animatorDictionary = new Dictionary<string, Animator>();
    
    // AudioSourceキーから実際のAudioSourceへのマッピング
    private Dictionary<string, AudioSource> audioSourceDictionary = new Dictionary<string, AudioSource>();
    
    // Imageキーから実際のImageへのマッピング
    private Dictionary<string, Image> imageDictionary = new Dictionary<string, Image>();
    
    /// <summary>
    /// Null whenever no dialogue is running; EndDialogue clears it together with the index and the
    /// flag.
    /// </summary>
    private DialogueData currentDialogue;
    private int currentLineIndex = 0;
    private bool isDialogueActive = false;
    
    /// <summary>
    /// 会話が再生中かどうか
    /// </summary>
    public bool IsDialogueActive => isDialogueActive;
    
    /// <summary>
    /// 現在の会話データ
    /// </summary>
    public DialogueData CurrentDialogue => currentDialogue;
    
    /// <summary>
    /// 現在の行番号
    /// </summary>
    public int CurrentLineIndex => currentLineIndex;
    
    /// <summary>
    /// 会話終了時のイベント
    /// </summary>
    public event System.Action OnDialogueEnded;
    
    /// <summary>
    /// 会話開始時のイベント
    /// </summary>
    public event System.Action<DialogueData> OnDialogueStarted;
    
    /// <summary>
    /// The dictionaries are built here so they are ready before this object's Start, which may
    /// already play a dialogue and resolve keys. Each Initialize method clears its dictionary
    /// first, so anything registered before this point would be dropped.
    /// </summary>
    private void Awake()
    {
        // オブジェクト辞書の初期化
        InitializeObjectDictionary();
        
        // Animator辞書の初期化
        InitializeAnimatorDictionary();
        
        // AudioSource辞書の初期化
        InitializeAudioSourceDictionary();
        
        // Image辞書の初期化
        InitializeImageDictionary();
    }
    
    private void Start()
    {
        // ボタンのイベントリスナー設定
        if (nextButton != null)
        {
            // Method-group listener; OnDestroy removes it with a delegate that compares equal,
            // because both point to the same method on the same instance.
            nextButton.onClick.AddListener(DisplayNextLine);
        }
        
        // 会話開始ボタンのイベントリスナー設定
        if (dialogueStartButtons != null)
        {
            for (int i = 0; i < dialogueStartButtons.Length; i++)
            {
                // A fresh local per iteration, so each lambda keeps its own index instead of the
                // loop's final value.
                int pairIndex = i;
                DialogueStartButtonPair pair = dialogueStartButtons[i];
                
                if (pair.button != null && pair.dialogueData != null)
                {
                    // The data is read from the array when clicked, not captured here, so a later
                    // change to that entry takes effect; a null there ends in StartDialogue's
                    // warning.
                    pair.button.onClick.AddListener(() => {
                        StartDialogue(dialogueStartButtons[pairIndex].dialogueData);
                    });
                }
            }
        }
        
        // 初期状態では会話UIを非表示
        if (dialoguePanel != null)
        {
            // Hidden before the opening dialogue starts, so StartDialogue's activation is the one
            // that remains.
            dialoguePanel.SetActive(false);
        }
        
        // ゲーム開始時の会話を自動再生
        if (startDialogueOnAwake && startDialogueData != null)
        {
            StartDialogue(startDialogueData);
        }
    }
    
    /// <summary>
    /// 会話を開始
    /// </summary>
    public void StartDialogue(DialogueData dialogue)
    {
        // Rejecting null or zero-line data is what keeps GetLine(0) valid below.
        if (dialogue == null || dialogue.LineCount == 0)
        {
            Debug.LogWarning("[DialogueManager] 会話データが空です");
            return;
        }
        
        currentDialogue = dialogue;
        currentLineIndex = 0;
        isDialogueActive = true;
        
        // パネルを表示
        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(true);
        }
        
        // 最初の行を表示
        DisplayCurrentLine();
        
        // イベント発火
        OnDialogueStarted?.Invoke(dialogue);
    }
    
    /// <summary>
    /// 現在の行を表示
    /// </summary>
    private void DisplayCurrentLine()
    {
        if (currentDialogue == null)
        {
            return;
        }
        
        // GetLine returns null for an index outside the array, and then nothing on screen is
        // changed.
        DialogueLine line = currentDialogue.GetLine(currentLineIndex);
        if (line == null)
        {
            return;
        }
        
        // 話者名と台詞を更新
        if (speakerText != null)
        {
            speakerText.text = line.speakerName;
        }
        
        if (dialogueText != null)
        {
            // The actions that follow run after the text is set and always in the same order:
            // visibility, animation, audio, image.
            dialogueText.text = line.dialogueText;
        }
        
        // オブジェクト表示・非表示アクションを適用
        ApplyVisibilityActions(line.visibilityActions);
        
        // アニメーション再生アクションを適用
        ApplyAnimationActions(line.animationActions);
        
        // オーディオ再生アクションを適用
        ApplyAudioActions(line.audioActions);
        
        // Image変更アクションを適用
        ApplyImageActions(line.imageActions);
    }
    
    /// <summary>
    /// オブジェクト表示・非表示アクションを適用
    /// </summary>
    private void ApplyVisibilityActions(ObjectVisibilityAction[] actions)
    {
        if (actions == null)
        {
            return;
        }
        
        foreach (ObjectVisibilityAction action in actions)
        {
            // Entries with no key are skipped silently; only a key missing from the dictionary
            // logs a warning.
            if (action == null || string.IsNullOrEmpty(action.objectKey))
            {
                continue;
            }
            
            // キーからオブジェクトを取得
            if (objectDictionary.TryGetValue(action.objectKey, out GameObject targetObject))
            {
                // Unity's null check also skips an object destroyed after it was registered.
                if (targetObject != null)
                {
                    targetObject.SetActive(action.setVisible);
                }
            }
            else
            {
                Debug.LogWarning($"[DialogueManager] オブジェクトキーが見つかりません: {action.objectKey}");
            }
        }
    }
    
    /// <summary>
    /// オブジェクト辞書を初期化
    /// </summary>
    private void InitializeObjectDictionary()
    {
        objectDictionary.Clear();
        
        if (dialogueObjects == null)
        {
            return;
        }
        
        foreach (DialogueObjectEntry entry in dialogueObjects)
        {
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.targetObject != null)
            {
                // For duplicate inspector keys the first entry is kept and later ones only log;
                // RegisterObject instead overwrites.
                if (!objectDictionary.ContainsKey(entry.key))
                {
                    objectDictionary.Add(entry.key, entry.targetObject);
                }
                else
                {
                    Debug.LogWarning($"[DialogueManager] 重複したキーがあります: {entry.key}");
                }
            }
        }
    }
    
    /// <summary>
    /// オブジェクトを登録（実行時に追加）
    /// </summary>
    public void RegisterObject(string key, GameObject obj)
    {
        if (string.IsNullOrEmpty(key) || obj == null)
        {
            return;
        }
        
        // Adds or replaces, so the latest registration for a key wins.
        if (objectDictionary.ContainsKey(key))
        {
            objectDictionary[key] = obj;
        }
        else
        {
            objectDictionary.Add(key, obj);
        }
    }
    
    /// <summary>
    /// オブジェクトを登録解除
    /// </summary>
    public void UnregisterObject(string key)
    {
        if (objectDictionary.ContainsKey(key))
        {
            objectDictionary.Remove(key);
        }
    }
    
    /// <summary>
    /// キーからオブジェクトを取得
    /// </summary>
    public GameObject GetObjectByKey(string key)
    {
        // Returns null for a key that is not registered.
        if (objectDictionary.TryGetValue(key, out GameObject obj))
        {
            return obj;
        }
        return null;
    }
    
    /// <summary>
    /// アニメーションアクションを適用
    /// </summary>
    private void ApplyAnimationActions(AnimationAction[] actions)
    {
        if (actions == null)
        {
            return;
        }
        
        foreach (AnimationAction action in actions)
        {
            // Both the key and the trigger name must be non-empty; the trigger is set on the
            // Animator by name.
            if (action == null || string.IsNullOrEmpty(action.animatorKey) || string.IsNullOrEmpty(action.triggerName))
            {
                continue;
            }
            
            // キーからAnimatorを取得
            if (animatorDictionary.TryGetValue(action.animatorKey, out Animator targetAnimator))
            {
                if (targetAnimator != null)
                {
                    targetAnimator.SetTrigger(action.triggerName);
                }
            }
            else
            {
                Debug.LogWarning($"[DialogueManager] Animatorキーが見つかりません: {action.animatorKey}");
            }
        }
    }
    
    /// <summary>
    /// Animator辞書を初期化
    /// </summary>
    private void InitializeAnimatorDictionary()
    {
        animatorDictionary.Clear();
        
        if (dialogueAnimators == null)
        {
            return;
        }
        
        foreach (DialogueAnimatorEntry entry in dialogueAnimators)
        {
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.targetAnimator != null)
            {
                // First entry wins on duplicates, as for objects.
                if (!animatorDictionary.ContainsKey(entry.key))
                {
                    animatorDictionary.Add(entry.key, entry.targetAnimator);
                }
                else
                {
                    Debug.LogWarning($"[DialogueManager] 重複したAnimatorキーがあります: {entry.key}");
                }
            }
        }
    }
    
    /// <summary>
    /// Animatorを登録（実行時に追加）
    /// </summary>
    public void RegisterAnimator(string key, Animator animator)
    {
        if (string.IsNullOrEmpty(key) || animator == null)
        {
            return;
        }
        
        if (animatorDictionary.ContainsKey(key))
        {
            animatorDictionary[key] = animator;
        }
        else
        {
            animatorDictionary.Add(key, animator);
        }
    }
    
    /// <summary>
    /// Animatorを登録解除
    /// </summary>
    public void UnregisterAnimator(string key)
    {
        if (animatorDictionary.ContainsKey(key))
        {
            animatorDictionary.Remove(key);
        }
    }
    
    /// <summary>
    /// キーからAnimatorを取得
    /// </summary>
    public Animator GetAnimatorByKey(string key)
    {
        if (animatorDictionary.TryGetValue(key, out Animator animator))
        {
            return animator;
        }
        return null;
    }
    
    /// <summary>
    /// オーディオアクションを適用
    /// </summary>
    private void ApplyAudioActions(AudioAction[] actions)
    {
        if (actions == null)
        {
            return;
        }
        
        foreach (AudioAction action in actions)
        {
            // An action with no clip is skipped entirely, so it cannot be used just to stop a
            // source.
            if (action == null || string.IsNullOrEmpty(action.audioSourceKey) || action.audioClip == null)
            {
                continue;
            }
            
            // キーからAudioSourceを取得
            if (audioSourceDictionary.TryGetValue(action.audioSourceKey, out AudioSource targetAudioSource))
            {
                if (targetAudioSource != null)
                {
                    // 再生中のAudioを停止
                    targetAudioSource.Stop();
                    
                    // 新しいAudioClipを設定して再生
                    targetAudioSource.clip = action.audioClip;
                    // Stop, then clip and volume, then Play: the clip restarts from its beginning
                    // even if it was already playing, and the volume stays on the source for later
                    // playback. With two actions on the same key in one line, only the second one
                    // is heard.
                    targetAudioSource.volume = action.volume;
                    targetAudioSource.Play();
                }
            }
            else
            {
                Debug.LogWarning($"[DialogueManager] AudioSourceキーが見つかりません: {action.audioSourceKey}");
            }
        }
    }
    
    /// <summary>
    /// AudioSource辞書を初期化
    /// </summary>
    private void InitializeAudioSourceDictionary()
    {
        audioSourceDictionary.Clear();
        
        if (dialogueAudioSources == null)
        {
            return;
        }
        
        foreach (DialogueAudioSourceEntry entry in dialogueAudioSources)
        {
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.targetAudioSource != null)
            {
                if (!audioSourceDictionary.ContainsKey(entry.key))
                {
                    audioSourceDictionary.Add(entry.key, entry.targetAudioSource);
                }
                else
                {
                    Debug.LogWarning($"[DialogueManager] 重複したAudioSourceキーがあります: {entry.key}");
                }
            }
        }
    }
    
    /// <summary>
    /// AudioSourceを登録（実行時に追加）
    /// </summary>
    public void RegisterAudioSource(string key, AudioSource audioSource)
    {
        if (string.IsNullOrEmpty(key) || audioSource == null)
        {
            return;
        }
        
        if (audioSourceDictionary.ContainsKey(key))
        {
            audioSourceDictionary[key] = audioSource;
        }
        else
        {
            audioSourceDictionary.Add(key, audioSource);
        }
    }
    
    /// <summary>
    /// AudioSourceを登録解除
    /// </summary>
    public void UnregisterAudioSource(string key)
    {
        if (audioSourceDictionary.ContainsKey(key))
        {
            audioSourceDictionary.Remove(key);
        }
    }
    
    /// <summary>
    /// キーからAudioSourceを取得
    /// </summary>
    public AudioSource GetAudioSourceByKey(string key)
    {
        if (audioSourceDictionary.TryGetValue(key, out AudioSource audioSource))
        {
            return audioSource;
        }
        return null;
    }
    
    /// <summary>
    /// Imageアクションを適用
    /// </summary>
    private void ApplyImageActions(ImageAction[] actions)
    {
        if (actions == null)
        {
            return;
        }
        
        foreach (ImageAction action in actions)
        {
            // Only the key is checked; a null sprite is assigned as well.
            if (action == null || string.IsNullOrEmpty(action.imageKey))
            {
                continue;
            }
            
            // キーからImageを取得
            if (imageDictionary.TryGetValue(action.imageKey, out Image targetImage))
            {
                if (targetImage != null)
                {
                    targetImage.sprite = action.sprite;
                }
            }
            else
            {
                Debug.LogWarning($"[DialogueManager] Imageキーが見つかりません: {action.imageKey}");
            }
        }
    }
    
    /// <summary>
    /// Image辞書を初期化
    /// </summary>
    private void InitializeImageDictionary()
    {
        imageDictionary.Clear();
        
        if (dialogueImages == null)
        {
            return;
        }
        
        foreach (DialogueImageEntry entry in dialogueImages)
        {
            if (entry != null && !string.IsNullOrEmpty(entry.key) && entry.targetImage != null)
            {
                // First entry wins on duplicates, as for the other registries.
                if (!imageDictionary.ContainsKey(entry.key))
                {
                    imageDictionary.Add(entry.key, entry.targetImage);
                }
                else
                {
                    Debug.LogWarning($"[DialogueManager] 重複したImageキーがあります: {entry.key}");
                }
            }
        }
    }
    
    /// <summary>
    /// Imageを登録（実行時に追加）
    /// </summary>
    public void RegisterImage(string key, Image image)
    {
        if (string.IsNullOrEmpty(key) || image == null)
        {
            return;
        }
        
        if (imageDictionary.ContainsKey(key))
        {
            imageDictionary[key] = image;
        }
        else
        {
            imageDictionary.Add(key, image);
        }
    }
    
    /// <summary>
    /// Imageを登録解除
    /// </summary>
    public void UnregisterImage(string key)
    {
        if (imageDictionary.ContainsKey(key))
        {
            imageDictionary.Remove(key);
        }
    }
    
    /// <summary>
    /// キーからImageを取得
    /// </summary>
    public Image GetImageByKey(string key)
    {
        if (imageDictionary.TryGetValue(key, out Image image))
        {
            return image;
        }
        return null;
    }
    
    /// <summary>
    /// 次の行を表示
    /// </summary>
    public void DisplayNextLine()
    {
        // After EndDialogue the flag is false, so further clicks on the next button do nothing.
        if (!isDialogueActive || currentDialogue == null)
        {
            return;
        }
        
        // Advance first, then test: with 3 lines, leaving index 2 makes it 3, which ends the
        // dialogue instead of showing a line.
        currentLineIndex++;
        
        // 現在の会話が終了したかチェック
        if (currentLineIndex >= currentDialogue.LineCount)
        {
            EndDialogue();
            return;
        }
        
        DisplayCurrentLine();
    }
    
    /// <summary>
    /// 会話を終了
    /// </summary>
    public void EndDialogue()
    {
        // Runs even when no dialogue is active, so OnDialogueEnded can fire without a matching
        // start.
        isDialogueActive = false;
        currentDialogue = null;
        currentLineIndex = 0;
        
        // パネルを非表示
        if (dialoguePanel != null)
        {
            dialoguePanel.SetActive(false);
        }
        
        // テキストをクリア
        if (speakerText != null)
        {
            speakerText.text = "";
        }
        
        if (dialogueText != null)
        {
            dialogueText.text = "";
        }
        
        // イベント発火
        OnDialogueEnded?.Invoke();
    }
    
    /// <summary>
    /// 会話を強制終了（外部から呼び出し可能）
    /// </summary>
    public void ForceEndDialogue()
    {
        // Identical to EndDialogue; it adds no step of its own.
        EndDialogue();
    }
    
    /// <summary>
    /// 指定した行にジャンプ
    /// </summary>
    public void JumpToLine(int lineIndex)
    {
        if (!isDialogueActive || currentDialogue == null)
        {
            return;
        }
        
        // Only existing lines can be targeted; the target line's actions are applied again, which
        // restarts its audio.
        if (lineIndex < 0 || lineIndex >= currentDialogue.LineCount)
        {
            return;
        }
        
        currentLineIndex = lineIndex;
        DisplayCurrentLine();
    }
    
    private void OnDestroy()
    {
        // イベントリスナーの解除
        if (nextButton != null)
        {
            nextButton.onClick.RemoveListener(DisplayNextLine);
        }
        
        if (dialogueStartButtons != null)
        {
            foreach (DialogueStartButtonPair pair in dialogueStartButtons)
            {
                if (pair.button != null)
                {
                    // Removes every runtime listener on each start button, not only the one added
                    // in Start.
                    pair.button.onClick.RemoveAllListeners();
                }
            }
        }
    }
}
