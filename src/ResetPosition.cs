/*
 * Snaps the object back to where it stood at Start once it drifts the set distance or more away
 * from there.
 */
using UnityEngine;

public class ResetPosition : MonoBehaviour
{
    Vector3 startPosition;

    // リセットする距離
    public float distanceToReset = 5f;

    void Start()
    {
        startPosition = transform.position;
    }

    void Update()
    {
        // スタート地点から距離が離れたら、オブジェクトの位置をスタート地点に戻す
        if (Vector3.Distance(startPosition, transform.position) >= distanceToReset)
        {
            transform.position = startPosition;
        }
    }
}
