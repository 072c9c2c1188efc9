using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// ゲームを終了するマネージャー
/// 複数のボタンから登録・解除可能で、押下時にゲームを終了する
/// </summary>
public class GameExitManager : MonoBehaviour
{
    [Header("終了ボタン設定")]
    [Tooltip("ゲームを終了するボタン（複数設定可能）")]
    [SerializeField] private List<Button> exitButtons = new List<Button>();

    /// <summary>
    /// Startで初期設定済みの終了ボタンにイベントを登録する
    /// </summary>
    private void Start()
    {
        foreach (Button exitButton in exitButtons)
        {
            if (exitButton != null)
            {
                // Added only in Start, so buttons added to the list later are not wired.
                exitButton.onClick.AddListener(ExitGame);
            }
            else
            {
                Debug.LogWarning("[GameExitManager] 終了ボタンにnullが含まれています");
            }
        }
    }

    /// <summary>
    /// ゲームを終了する
    /// </summary>
    public void ExitGame()
    {
        Debug.Log("[GameExitManager] ゲームを終了します");
        // Has no effect in the Unity editor.
        Application.Quit();
    }

    private void OnDestroy()
    {
        foreach (Button exitButton in exitButtons)
        {
            if (exitButton != null)
            {
                // Only the listener added in Start is removed; others on these buttons stay.
                exitButton.onClick.RemoveListener(ExitGame);
            }
        }
    }
}
