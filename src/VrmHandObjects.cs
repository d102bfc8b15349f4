/*
 * Rotates the left and right hand root transforms so that their finger and thumb axes match
 * directions given by a caller. Awake fixes a reference frame per hand and records each hand's
 * starting world rotation, so it must run before MappingHandRotation. Each mapping call then sets
 * the hand rotation from that recorded start rather than adding to the previous call.
 */
using UnityEngine;

public class VrmHandObjects : MonoBehaviour
{
    /// <summary>
    /// 좌우 손바닥 방향
    /// </summary>
    public Transform leftHandTr;
    public Transform rightHandTr;

    /// <summary>
    /// 좌우 손의 방향
    /// </summary>
    private Vector3 leftFingerDirection;
    private Vector3 leftThumbDirection;

    private Vector3 rightFingerDirection;
    private Vector3 rightThumbDirection;

    /// <summary>
    /// 좌우 손가락 방향과 엄지 방향
    /// </summary>
    private Quaternion leftFTRotation;
    private Quaternion rightFTRotation;

    /// <summary>
    /// 통과본의 기본 방향
    /// </summary>
    Quaternion leftHandOriginalQ;
    Quaternion rightHandOriginalQ;

    void Awake()
    {
        leftFingerDirection = -Vector3.right;
        rightFingerDirection = Vector3.right;
        leftThumbDirection = Vector3.forward;
        rightThumbDirection = Vector3.forward;

        leftFTRotation = Quaternion.LookRotation(leftFingerDirection, leftThumbDirection);
        rightFTRotation = Quaternion.LookRotation(rightFingerDirection, rightThumbDirection);
        leftHandOriginalQ = leftHandTr.rotation;
        rightHandOriginalQ = rightHandTr.rotation;
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    public void MappingHandRotation(bool bLeft, Vector3 fingerDirection, Vector3 thumbDirection)
    {
        // The double cross product keeps the part of the thumb direction that is perpendicular to
        // the finger: for finger (1,0,0) and thumb (0,1,1) it gives (0,1,1), which normalizes to
        // (0,0.707,0.707).
        Vector3 zAxis = Vector3.Cross(Vector3.Cross(fingerDirection, thumbDirection), fingerDirection);
        zAxis.Normalize();
        Quaternion targetZ = Quaternion.LookRotation(fingerDirection, zAxis);

        if (bLeft)
        {
            // This rotation carries the reference finger/thumb frame onto the target frame and is
            // then applied on top of the starting rotation.
            var resultQ = targetZ * Quaternion.Inverse(leftFTRotation);
            leftHandTr.rotation = resultQ * leftHandOriginalQ;
        }
        else
        {
            var resultQ = targetZ * Quaternion.Inverse(rightFTRotation);
            rightHandTr.rotation = resultQ * rightHandOriginalQ;
        }
    }
}
