/*
 * Defines the serializable data behind a dialogue asset: a DialogueData holds an ordered array of
 * lines, and each line carries a speaker, text and four arrays of actions. Action entries name
 * their targets by string key, and DialogueManager resolves those keys against its own registries
 * when the line is shown, so each key must match a registered name exactly.
 */
using System;
using UnityEngine;

/// <summary>
/// 1セリフ中に設定可能なオブジェクト表示/非表示アクション
/// </summary>
[Serializable]
public class ObjectVisibilityAction
{
    [Tooltip("対象オブジェクトのキー名（DialogueManagerに登録した名前）")]
    public string objectKey;
    [Tooltip("trueなら表示、falseなら非表示")]
    public bool setVisible = true;
}

/// <summary>
/// 1セリフ中に設定可能なアニメーション再生アクション
/// DialogueAnimationManagerのAnimatorKey列挙型を参照
/// </summary>
[Serializable]
public class AnimationAction
{
    [Tooltip("対象Animatorのキー名（DialogueManagerに登録した名前）")]
    public string animatorKey;
    [Tooltip("発火させるトリガー名")]
    public string triggerName;
}

/// <summary>
/// 1セリフ中に設定可能なオーディオ再生アクション
/// </summary>
[Serializable]
public class AudioAction
{
    [Tooltip("対象AudioSourceのキー名（DialogueManagerに登録した名前）")]
    public string audioSourceKey;

    [Tooltip("再生するオーディオクリップ")]
    public AudioClip audioClip;

    [Tooltip("再生音量（0.0〜1.0）")]
    [Range(0f, 1f)]
    public float volume = 1f;
}

/// <summary>
/// 1セリフ中に設定可能な画像変更アクション
/// </summary>
[Serializable]
public class ImageAction
{
    [Tooltip("対象Imageのキー名（DialogueManagerに登録した名前）")]
    public string imageKey;
    /// <summary>
    /// May be left empty; DialogueManager assigns it even when it is null, which clears the
    /// target's sprite.
    /// </summary>
    [Tooltip("変更するスプライト")]
    public Sprite sprite;
}

/// <summary>
/// 1つのセリフを表すクラス
/// 話者の名前とセリフの内容を保持する
/// </summary>
[Serializable]
public class DialogueLine
{
    [Tooltip("話者の名前")]
    public string speakerName;

    [Tooltip("セリフの内容")]
    [TextArea(3, 10)]
    public string dialogueText;

    [Tooltip("この会話行を表示するときに実行するオブジェクト表示/非表示アクション")]
    public ObjectVisibilityAction[] visibilityActions;

    [Tooltip("この会話行を表示するときに実行するアニメーションアクション")]
    public AnimationAction[] animationActions;

    [Tooltip("この会話行を表示するときに再生するオーディオアクション")]
    public AudioAction[] audioActions;

    [Tooltip("この会話行を表示するときに変更する画像アクション")]
    public ImageAction[] imageActions;
}

/// <summary>
/// ある会話の会話情報を保持するScriptableObject
/// 複数のセリフ（DialogueLine）を配列で保持する
/// </summary>
[CreateAssetMenu(fileName = "NewDialogue", menuName = "Dialogue/DialogueData")]
public class DialogueData : ScriptableObject
{
    [Tooltip("会話のタイトル（識別用）")]
    public string dialogueTitle = "新しい会話";

    [Tooltip("会話の内容")]
    public DialogueLine[] dialogueLines;

    /// <summary>
    /// 会話の総セリフ数を取得
    /// </summary>
    public int LineCount => dialogueLines?.Length ?? 0;

    /// <summary>
    /// 特定のインデックスのセリフを取得
    /// </summary>
    public DialogueLine GetLine(int index)
    {
        // A missing array or an out-of-range index returns null instead of throwing; with 3 lines,
        // index 3 gives null.
        if (dialogueLines == null || index < 0 || index >= dialogueLines.Length)
        {
            return null;
        }

        return dialogueLines[index];
    }
}
