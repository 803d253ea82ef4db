/*
 * Fits the orthographic camera size and its parent's tilt to the screen aspect each frame. When
 * lerping is enabled, LateUpdate then eases the size toward desiredSize.
 */
using UnityEngine;

public class CameraScript : MonoBehaviour
{
    public bool enableOrthLerp = false;
    public float cameraLerp = 1.0f;
    public float minAspect = 0.5625f;
    public float maxAspect = 0.75f;
    public float orthMin = 8.0f;
    public float orthMax = 7.4f;
    public float tiltMin = -20.0f;
    public float tiltMax = -30.0f;

    Camera myCamera;

    public static CameraScript instance { get; private set; }
    public float desiredSize { get; set; }
    public float size
    {
        get
        {
            return myCamera.orthographicSize;
        }
        set
        {
            // Setting both values at once means the late lerp does not pull the size back.
            desiredSize = myCamera.orthographicSize = value;
        }
    }

    void Awake()
    {
        // A second instance destroys itself and keeps the first.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;

        myCamera = GetComponent<Camera>();
        desiredSize = myCamera.orthographicSize;
    }

    void Start()
    {
    }

    void Update()
    {
        UpdateOrthAndTilt();
    }

    void UpdateOrthAndTilt()
    {
        float aspect = (float)Screen.width / Screen.height;
        // InverseLerp clamps, so at 1080x1920 (aspect 0.5625) t is 0, giving size 8 and tilt -20,
        // and at 3:4 t is 1, giving 7.4 and -30.
        float t = Mathf.InverseLerp(minAspect, maxAspect, aspect);
        myCamera.orthographicSize = Mathf.Lerp(orthMin, orthMax, t);
        transform.parent.localRotation = Quaternion.AngleAxis(Mathf.Lerp(tiltMin, tiltMax, t), Vector3.right);
    }

    void LateUpdate()
    {
        if (enableOrthLerp)
        {
            myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize, desiredSize, cameraLerp * Time.unscaledDeltaTime);
        }
    }

}
