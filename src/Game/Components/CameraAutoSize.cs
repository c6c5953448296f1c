/*
 * Every frame, in the editor too, sets the main camera's orthographic size to screen height / 200,
 * so one unit spans 100 pixels; 1080 pixels gives 5.4.
 */
using UnityEngine;

namespace Game.Components {
[ExecuteInEditMode]
public class CameraAutoSize : MonoBehaviour {

    private Camera camera;

	public void Awake()
    {
        camera = Camera.main;
    }

	public void Update()
    {
        float width = Screen.width;
        float height = Screen.height;
        float pixelPerUnit = 100f;

        camera.orthographicSize = width / ( width / height * 2f * pixelPerUnit);
    }
}
}
