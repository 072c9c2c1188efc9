/*
 * Moves each active Transform under clothingRoot, the root included, beneath the first active
 * Transform under characterRoot with the same name. World pose is kept, so matched clothing bones
 * follow that skeleton.
 */
using UnityEngine;

public class ArmatureBinder : MonoBehaviour
{
    public Transform characterRoot; // キャラクターモデルのルート
    public Transform clothingRoot;  // 着せ替え素体のルート

    void Start()
    {

        if (characterRoot == null || clothingRoot == null)

        {
            Debug.LogError("Character root or clothing root is not assigned.");
            return;
        }

        // 両ルート配下のボーンを取得
        Transform[] characterBones = characterRoot.GetComponentsInChildren<Transform>();
        Transform[] clothingBones = clothingRoot.GetComponentsInChildren<Transform>();

        // Both arrays are captured before any reparenting, so moving bones does not change what
        // the loops visit; bones with unmatched names stay where they are.
        foreach (var clothingBone in clothingBones)
        {
            foreach (var characterBone in characterBones)
            {
                if (clothingBone.name == characterBone.name) // ボーン名で一致
                {
                    clothingBone.SetParent(characterBone, true);
                    Debug.Log($"Bound {clothingBone.name} to {characterBone.name}");
                    break;
                }
            }
        }
    }
}
