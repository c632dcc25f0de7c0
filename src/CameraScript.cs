/*
 * Scales the orthographic size by aspectRatio over the screen aspect.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour {
    public float aspectRatio;

    void Start () {
        Camera cam = GetComponent<Camera>();
        cam.orthographicSize *= aspectRatio / cam.aspect;
    }
}
