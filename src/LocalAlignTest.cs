/*
 * Makes three transforms follow three sources. Start stores each follower's initial local rotation
 * as an offset, and Update sets it to the source's local rotation times that offset, so a source
 * at identity leaves its follower unchanged.
 */
using UnityEngine;

public class LocalAlignTest : MonoBehaviour
{
    public Transform src1;
    public Transform src2;

    public Transform src11;
    public Transform src22;

    public Transform src111;
    public Transform src222;

    Quaternion alignRot;
    Quaternion alignRot1;
    Quaternion alignRot2;

    void Start()
    {
        alignRot = src1.localRotation;
        alignRot1 = src11.localRotation;
        alignRot2 = src111.localRotation;
    }

    // Update is called once per frame
    void Update()
    {
        src1.localRotation = src2.localRotation * alignRot;
        src11.localRotation = src22.localRotation * alignRot1;
        src111.localRotation = src222.localRotation * alignRot2;
    }
}
