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
    /// This is the name ObjectVisibilityAction.objectKey refers to.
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
    /// <summary>
    /// This is the name AnimationAction.animatorKey refers to.
    /// </summary>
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
    /// <summary>
    /// This is the name ImageAction.imageKey refers to.
    /// </summary>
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
    [Tooltip("会話を開始するボタン")]
    public Button button;
    /// <summary>
    /// The conversation started when the button above is pressed.
    /// </summary>
    [Tooltip("開始する会話データ")]
    public DialogueData dialogueData;
    [Tooltip("ペアの名前（識別用）")]
    public string pairName = "会話開始設定";
}
