/*
 * Turns touch gestures into camera settings held in GameConfig. A two-finger pinch changes
 * distance and tilt angle together within set ranges, and a one-finger drag turns the lens
 * rotation. Update sorts each frame's touches and ignores fingers over UI. It passes pinch spans
 * to UpdateZoom and drag points to UpdateRotation, which keep the last span or point as a baseline
 * between frames. Each change is saved to PlayerPrefs and announced to Lua through
 * UpdateCameraConfig, and InitZoom restores the saved values at start.
 */
using UnityEngine;

public class CameraZoom : MonoBehaviour
{
    private static CameraZoom _instance;

    /// <summary>
    /// PlayerPrefs keys for the saved tilt angle, distance and lens rotation, read in InitZoom and
    /// written after gestures and on reset.
    /// </summary>
    public const string CAMERQ_ZOOM_ANGLE = "CAMERQ_ZOOM_ANGLE";
    public const string CAMERQ_ZOOM_DISTANCE = "CAMERQ_ZOOM_DISTANCE";
    public const string CAMERQ_ZOOM_ANGLE_Y = "CAMERQ_ZOOM_ANGLE_Y";


    public GameConfig gameConfig;

    //角度滑动比例
    public float distanceRate = 0.13f;
    //2个点的角度滑动
    public float rotationRate = 0.2f;
    //最大差距
    public int maxDistance = 14;
    /// <summary>
    /// Distance and angle ranges that clamp pinch zoom; their midpoints become the reset defaults.
    /// </summary>
    public int minDistance = 8;
    //角度
    public int maxAngle = 38;
    //最小角度
    public int minAngle = 32;

    [HideInInspector]
    public float ameraLensRotationDefault = 0;

    [HideInInspector]
    public float cameraAngleDefault = 0;

    [HideInInspector]
    public float cameraDistanceDefault = 0;


    /// <summary>
    /// Does nothing if no instance has woken yet; a disabled component skips Update, so gestures
    /// are ignored.
    /// </summary>
    public static void Enable(bool val)
    {
        if (_instance)
        {
            _instance.enabled = val;
        }
    }

    /// <summary>
    /// A second CameraZoom makes Awake throw, so _instance keeps pointing at the first.
    /// </summary>
    void Awake()
    {
        if (_instance != null)
        {
            throw new UnityException();
        }

        _instance = this;

        // Lets Input report the second finger that pinch zoom reads.
        Input.multiTouchEnabled = true;
    }

    void Start()
    {
        InitZoom();
    }

    private void InitZoom()
    {
        if (!gameConfig)
        {
            gameConfig = GameConfig.instance;
        }
        // Taken before the saved rotation is loaded below, so the reset default is the configured
        // lens rotation, not the player's last one.
        ameraLensRotationDefault = gameConfig.cameraLensRotation;
        // Midpoints of the ranges: with 32..38 and 8..14 the defaults are 35 and 11.
        cameraAngleDefault = minAngle + (maxAngle - minAngle) * 0.5f;
        cameraDistanceDefault = minDistance + (maxDistance - minDistance) * 0.5f;

        if (PlayerPrefs.HasKey(CAMERQ_ZOOM_ANGLE))
        {
            gameConfig.cameraAngle = PlayerPrefs.GetFloat(CAMERQ_ZOOM_ANGLE);
        }
        if (PlayerPrefs.HasKey(CAMERQ_ZOOM_DISTANCE))
        {
            gameConfig.cameraDistance = PlayerPrefs.GetFloat(CAMERQ_ZOOM_DISTANCE);
        }

        if (PlayerPrefs.HasKey(CAMERQ_ZOOM_ANGLE_Y))
        {
            gameConfig.cameraLensRotation = PlayerPrefs.GetFloat(CAMERQ_ZOOM_ANGLE_Y);
        }
            
        Clear();
    }



    /// <summary>
    /// Returns gesture state to idle: no pinch baseline, no rotation anchor (float.MinValue), no
    /// chosen finger, no UI block.
    /// </summary>
    void Clear()
    {
        _lastMag = 0;
        _zoomPos.Set(0, 0, 0);
        _rotationPosX = float.MinValue;
        _rotateTouch1 = false;
        _rotateTouch2 = false;
        _overUI = false;
        cleared = true;
    }

    /// <summary>
    /// Lets Update call Clear once after fingers lift instead of every empty frame.
    /// </summary>
    private bool cleared = false;

    /// <summary>
    /// Sticky for one gesture: once any finger lands on UI it stays true until all fingers lift, so
    /// that pinch never zooms.
    /// </summary>
    bool _overUI;
    Vector3 point1;
    Vector3 point2;
    void Update()
    {
        int touchCount = Input.touchCount;
        var hasTouch = touchCount > 0;
        if (!hasTouch)
        {
            if (!cleared)
            {
                Clear();
            }
            return;
        }
        cleared = false;
        bool hasTouch2 = false;

        //缩放 在屏幕滑动
        point1 = Input.GetTouch(0).position;
        hasTouch2 = Input.touchCount > 1;
        if (hasTouch2)
        {
            point2 = Input.GetTouch(1).position;
        }

        var hitUI1 = UICamera.Raycast(point1);
        var hitUI2 = hasTouch2 ? UICamera.Raycast(point2) : false;
        if (!_overUI) _overUI = hitUI1 || hitUI2;

        // Pinch zoom needs two fingers and no UI contact during the gesture; otherwise control
        // falls to the rotation branch.
        if (hasTouch2 && !_overUI)
        {
            //缩放
            float mag = 0;
            mag = (point1 - point2).magnitude;
            if (mag != 0)
            {
                // The first pinch frame only records the span; later frames zoom by the change
                // from it.
                if (_lastMag == 0)
                {
                    _lastMag = mag;
                }
                else if (mag != _lastMag)
                {
                    UpdateZoom(mag);
                }
            }
            // Drops the rotation anchor so a finger left after a pinch starts a fresh drag instead
            // of jumping.
            _rotationPosX = float.MinValue;
            _rotateTouch1 = false; _rotateTouch2 = false;
            return;
        }
        else
        {
            //旋转
            float posX = 0;
            float posY = 0;
            if (!hasTouch2)
            {
                if (_overUI) { _rotationPosX = float.MinValue; _rotateTouch1 = false; _rotateTouch2 = false; return; }

                else
                {
                    posX = point1.x;
                    posY = point1.y;
                    if (_rotationPosX == float.MinValue)
                    {
                        _rotationPosX = posX;
                        _rotationPosY = posY;
                        _rotateTouch1 = false; _rotateTouch2 = false;
                    }
                }
            }
            else
            {
                // With UI involved, the finger not on UI drives rotation, the first one preferred;
                // if both are on UI nothing turns.
                if (hitUI1 && hitUI2) { _rotationPosX = float.MinValue; _rotateTouch1 = false; _rotateTouch2 = false; return; }
                else if (!hitUI1)
                {
                    posX = point1.x;
                    posY = point1.y;
                    // Switching the driving finger re-anchors at its position, so the turn never
                    // uses the other finger's old point.
                    if (_rotateTouch1 == false || _rotationPosX == float.MinValue) { _rotationPosX = posX; _rotationPosY = posY; _rotateTouch1 = true; _rotateTouch2 = false; }
                }
                else
                {
                    posX = point2.x;
                    posY = point2.y;
                    if (_rotateTouch2 == false || _rotationPosX == float.MinValue) { _rotationPosX = posX; _rotationPosY = posY; _rotateTouch1 = false; _rotateTouch2 = true; }
                }
            }
            if (!hasTouch2 || _rotateTouch1 || _rotateTouch2)
            {
                if (_rotationPosX != posX || _rotationPosY != posY)
                {
                    UpdateRotation(posX, posY);
                }
            }
        }

        // Any frame that reaches rotation drops the pinch baseline, so the next pinch measures
        // anew.
        _lastMag = 0;
        _zoomPos.Set(0, 0, 0);
    }

    Vector3 _zoomPos;
    float _lastMag = 0;
    float _rotationPosX = float.MinValue;
    float _rotationPosY = float.MinValue;
    bool _rotateTouch1 = false;
    bool _rotateTouch2 = false;
    void UpdateZoom(float mag)
    {
        if (!gameConfig)
        {
            gameConfig = GameConfig.instance;
        }

        // Angle change per pixel, scaled so both values cross their ranges together: 0.13 *
        // (38-32)/(14-8) = 0.13 with the defaults.
        float rateAngleOldToNew = distanceRate * ((float)(maxAngle - minAngle) / (float)(maxDistance - minDistance));
        float offset = mag - _lastMag;
        // Spreading fingers lower distance and angle, clamped at the minimums: distance 11 with a
        // 10 pixel spread gives 11 - 1.3 = 9.7. Pinching in raises both, clamped at the maximums.
        if (offset > 0)
        {
            //距离
            float newDistance = gameConfig.cameraDistance - offset * distanceRate;
            if (newDistance < minDistance) newDistance = minDistance;

            float newAngle = gameConfig.cameraAngle - offset * rateAngleOldToNew;
            if (newAngle < minAngle) newAngle = minAngle;

            gameConfig.cameraDistance = newDistance;
            gameConfig.cameraAngle = newAngle;
        }
        else
        {
            //距离
            float newDistance = gameConfig.cameraDistance - offset * distanceRate;
            if (newDistance > maxDistance) newDistance = maxDistance;
            //角度
            float newAngle = gameConfig.cameraAngle - offset * rateAngleOldToNew;
            if (newAngle > maxAngle) newAngle = maxAngle;

            gameConfig.cameraDistance = newDistance;
            gameConfig.cameraAngle = newAngle;
        }
        _lastMag = mag;

        LuaClientMTJ.CallLuaFunction("UpdateCameraConfig");
        PlayerPrefs.SetFloat(CAMERQ_ZOOM_ANGLE, gameConfig.cameraAngle);
        PlayerPrefs.SetFloat(CAMERQ_ZOOM_DISTANCE, gameConfig.cameraDistance);
    }

    /// <summary>
    /// Turns the lens by the drag since the anchor, then makes the current point the new anchor.
    /// </summary>
    void UpdateRotation(float newX, float newY)
    {
        float offx = newX - _rotationPosX;
        float offy = newY - _rotationPosY;
        // Folds both axes into one signed amount of size |offx| + |offy|, taking their common sign
        // or else the sign of the larger axis: offx 10, offy -4 gives 14; offx -3, offy 8 gives
        // 11.
        float offset = offx * offy > 0 ? offx + offy : (Mathf.Abs(offx) > Mathf.Abs(offy) ? offx > 0 ? offx + -offy : offx - offy : offy > 0 ? offy + -offx : offy - offx);
        // 14 pixels times the default 0.2 adds 2.8; the rotation is neither wrapped nor clamped.
        gameConfig.cameraLensRotation += offset * rotationRate;
        _rotationPosX = newX;
        _rotationPosY = newY;

        LuaClientMTJ.CallLuaFunction("UpdateCameraConfig");
        PlayerPrefs.SetFloat(CAMERQ_ZOOM_ANGLE_Y, gameConfig.cameraLensRotation);
    }

    /// <summary>
    /// Restores the midpoint angle and distance and the configured lens rotation, and saves all
    /// three for the next InitZoom.
    /// </summary>
    private void ResetDefault()
    {
        gameConfig.cameraLensRotation = ameraLensRotationDefault;
        gameConfig.cameraAngle = cameraAngleDefault;
        gameConfig.cameraDistance = cameraDistanceDefault;

        PlayerPrefs.SetFloat(CAMERQ_ZOOM_ANGLE, gameConfig.cameraAngle);
        PlayerPrefs.SetFloat(CAMERQ_ZOOM_DISTANCE, gameConfig.cameraDistance);
        PlayerPrefs.SetFloat(CAMERQ_ZOOM_ANGLE_Y, gameConfig.cameraLensRotation);
    }

    /// <summary>
    /// Goes through the single instance, so a CameraZoom must have woken first.
    /// </summary>
    public static void CameraResetDefault()
    {
        _instance.ResetDefault();
    }
}
