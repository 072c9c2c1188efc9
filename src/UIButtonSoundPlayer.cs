/*
 * Plays a per-button sound effect through one shared AudioSource. Awake binds each pair that has
 * both a button and a clip to PlaySound with that clip captured. If the AudioSource is missing,
 * Awake binds nothing at all. PlaySound swaps the source's clip and calls Play, which restarts
 * playback, so a click cuts off whatever was playing on that source.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 1つのUIボタンとそのクリック時に鳴らすAudioClipを保持する設定クラス
/// インスペクター上でリスト構造（ButtonAudioPair）として表示され、
/// ボタンごとに効果音を差し替えできる
/// </summary>
[System.Serializable]
public class ButtonAudioPair
{
    [Tooltip("クリックされるUIボタン")]
    public Button button;

    [Tooltip("ボタンが押された時に切り替えて再生する効果音")]
    public AudioClip clip;
}

/// <summary>
/// 複数のUIボタンから、それぞれ個別に設定されたAudioClipを別オブジェクトのAudioSourceで鳴らすクラス
/// インスペクター上のボタンリストから任意の本数を追加でき、
/// 各ボタンごとに、クリックされた時に再生する効果音（AudioClip）を切り替えられる
/// </summary>
public class UIButtonSoundPlayer : MonoBehaviour
{
    [Header("再生に使用するAudioSource")]
    [Tooltip("音を鳴らす別のオブジェクトのAudioSourceをアサインしてください")]
    public AudioSource targetAudioSource;

    [Header("ボタンと効果音の設定")]
    public List<ButtonAudioPair> buttonAudioPairs = new List<ButtonAudioPair>();

    void Awake()
    {
        if (targetAudioSource == null)
        {
            Debug.LogError("対象のAudioSourceが設定されていません。インスペクターからアサインしてください。");
            return;
        }

        // リスト内の各ボタンに対して、クリック時のアクションを個別に登録する
        foreach (ButtonAudioPair pair in buttonAudioPairs)
        {
            if (pair.button != null && pair.clip != null)
            {
                AudioClip clipToPlay = pair.clip; // クロージャ用にローカル変数へ退避
                // The clip was copied into a local when the listener was bound, so later changes
                // to the pair's clip field do not affect this button; listeners are never removed
                // here.
                pair.button.onClick.AddListener(() => PlaySound(clipToPlay));
            }
            else
            {
                Debug.LogWarning("ButtonまたはAudioClipが設定されていないペアがあります。");
            }
        }
    }

    /// <summary>
    /// ボタンがクリックされた時に、そのボタンに設定されたAudioClipをセットして再生する
    /// </summary>
    /// <param name="clip">そのボタンに対応する効果音のクリップ</param>
    void PlaySound(AudioClip clip)
    {
        if (targetAudioSource != null)
        {
            // Changing the clip replaces the source's clip for all later playback, so the source
            // keeps the last clicked button's sound.
            targetAudioSource.clip = clip; // 鳴らす音をこのボタンに対応するAudioClipに切り替える
            targetAudioSource.Play();      // 再生する
        }
    }
}
