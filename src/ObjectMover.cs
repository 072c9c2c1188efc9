/*
 * Snaps one transform to another's world position and rotation when any listed button is clicked
 * or MoveToDestination is called; Start resolves the target and subscribes, and OnDestroy removes
 * the same method from the same buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ObjectMover : MonoBehaviour
{
    [Header("移動の設定")]
    [Tooltip("移動させるオブジェクト（空欄の場合はこのスクリプトがついているオブジェクト）")]
    [SerializeField] private Transform targetObject;

    [Tooltip("移動先の位置の基準となるオブジェクト")]
    [SerializeField] private Transform destination;

    [Header("UIの設定")]
    [Tooltip("移動のトリガーとなるUIボタンのリスト")]
    [SerializeField] private Button[] moveButtons;

    void Start()
    {
        // 移動させるオブジェクトが未設定なら、自分自身を移動させる設定にする
        if (targetObject == null)
        {
            // Falls back to this object's own transform.
            targetObject = this.transform;
        }

        // 渡されたボタンの配列をすべて回し、クリックイベントを登録する
        if (moveButtons != null)
        {
            foreach (var btn in moveButtons)
            {
                if (btn != null)
                {
                    btn.onClick.AddListener(MoveToDestination);
                }
            }
        }
    }

    // 登録したクリックイベントを解除する
    void OnDestroy()
    {
        if (moveButtons != null)
        {
            foreach (Button btn in moveButtons)
            {
                if (btn != null)
                {
                    // Removes only this method, leaving other listeners on the buttons.
                    btn.onClick.RemoveListener(MoveToDestination);
                }
            }
        }
    }

    // 外部からの呼び出しも可能
    public void MoveToDestination()
    {
        if (destination != null)
        {
            // Position and rotation are copied in one step with no interpolation; scale is left as
            // is.
            targetObject.position = destination.position;
            targetObject.rotation = destination.rotation;
        }
        else
        {
            Debug.LogWarning("インスペクターで移動先(Destination)が設定されていません！");
        }
    }
}
