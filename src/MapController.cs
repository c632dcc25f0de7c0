/*
 * Converts GPS coordinates (longitude as x, latitude as y) into map positions with a linear scale
 * derived from anchor points. SetMapPosition scrolls the map so a position sits at the viewport
 * centre and sets the target that the player marker eases toward in Update. Update also turns the
 * map toward the compass heading. ARController uses the static distance and bearing helpers.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class MapAnchorPoint
{
    public Vector2 gpsPosition;
    public Vector2 mapPosition;
}

public class MapController : MonoBehaviour
{
    public static MapController Instance;

    public MapAnchorPoint mainAnchor;
    public MapAnchorPoint bottomAnchor;
    public MapAnchorPoint rightAnchor;
    public RectTransform map;
    public RectTransform canvas;
    public RectTransform marker;
    public RectTransform viewPort;
    
    public Vector2 mapScale;
    public float size;

    RectTransform rectTransform;
    
    Vector2 targetMapPosition;


    void Awake()
    {
        Instance = this;
        rectTransform = GetComponent<RectTransform>();

        // Map units per degree: x comes from the main and right anchors, y from the main and
        // bottom anchors. Computed in Awake so it is ready for other Start methods. The anchors
        // must differ in that coordinate, or this divides by zero.
        mapScale = new Vector2((rightAnchor.mapPosition.x - mainAnchor.mapPosition.x) / (rightAnchor.gpsPosition.x - mainAnchor.gpsPosition.x),
                                (bottomAnchor.mapPosition.y - mainAnchor.mapPosition.y) / (bottomAnchor.gpsPosition.y - mainAnchor.gpsPosition.y));
    }

    void Start()
    {
        // The map becomes a square whose side is the larger canvas side.
        size = Mathf.Max(canvas.rect.size.x, canvas.rect.size.y);

        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, size);

        // Fixed starting position, shown until the first GPS update arrives.
        SetMapPosition(new Vector2(14.4044520f, 50.0880000f));
    }

    void Update()
    {
        if (Input.compass.enabled)
        {
            // LerpAngle wraps, so going from 350 to 10 degrees turns the short way round.
            rectTransform.rotation = Quaternion.Euler(0, 0, Mathf.LerpAngle(rectTransform.rotation.eulerAngles.z, Input.compass.trueHeading, 5 * Time.deltaTime));
            marker.rotation = Quaternion.identity;
        }
        else
        {
            marker.rotation = Quaternion.Euler(0, 0, -Input.compass.trueHeading);
        }

        // Eases the marker toward its target by a deltaTime*10 fraction, so the jumps every 2
        // seconds glide.
        marker.anchoredPosition = Vector2.Lerp(marker.anchoredPosition, targetMapPosition, Time.deltaTime * 10);
    }

    public void SetMapPosition(Vector2 target)
    {
        var dist = new Vector2((target.x - mainAnchor.gpsPosition.x) * mapScale.x, (target.y - mainAnchor.gpsPosition.y) * mapScale.y);
        
        // Scrolls the map so the target's map point lands half a viewport right and down, at the
        // viewport centre.
        map.anchoredPosition = -mainAnchor.mapPosition - dist + new Vector2(viewPort.rect.width, -viewPort.rect.height) * 0.5f;

        // Simplifies to mainAnchor.mapPosition + dist, the same point GetPositionRelativeToMap
        // returns, so the marker sits on the player's spot.
        targetMapPosition = -map.anchoredPosition + new Vector2(viewPort.rect.width, -viewPort.rect.height) * 0.5f;

    }

    public Vector3 GetPositionRelativeToMap(Vector2 target)
    {
        Vector2 dist = new Vector2((target.x - mainAnchor.gpsPosition.x) * mapScale.x, (target.y - mainAnchor.gpsPosition.y) * mapScale.y);
        dist += mainAnchor.mapPosition;
               
        return dist;
    }

    // From Unity Answers. :)
    public static float GetGPSDistance(Vector2 point1, Vector2 point2)
    {
        // Great-circle distance by the haversine formula, on a spherical Earth.
        float R = 6371f; // Radius of the earth in km
        float dLat = (point2.y - point1.y) * Mathf.Deg2Rad;
        float dLon = (point2.x - point1.x) * Mathf.Deg2Rad;
        float lat1 = point1.y * Mathf.Deg2Rad;
        float lat2 = point2.y * Mathf.Deg2Rad;

        float a = Mathf.Sin(dLat / 2) * Mathf.Sin(dLat / 2) + Mathf.Sin(dLon / 2) * Mathf.Sin(dLon / 2) * Mathf.Cos(lat1) * Mathf.Cos(lat2);
        float c = 2 * Mathf.Atan2(Mathf.Sqrt(a), Mathf.Sqrt(1 - a));
        float d = R * c;
        // Floored to whole meters, so gaps under 1 m return 0.
        return Mathf.Floor(d * 1000f); // Return distance in meters
    }

    public static float Bearing(Vector2 coordinate1, Vector2 coordinate2)
    {
        float lat1 = coordinate1.y * Mathf.Deg2Rad;
        float lat2 = coordinate2.y * Mathf.Deg2Rad;

        float dLon = (coordinate2.x - coordinate1.x) * Mathf.Deg2Rad;

        float y = Mathf.Sin(dLon) * Mathf.Cos(lat2);
        float x = Mathf.Cos(lat1) * Mathf.Sin(lat2) - Mathf.Sin(lat1) * Mathf.Cos(lat2) * Mathf.Cos(dLon);
        // Initial bearing, clockwise from north; adding 360 before the modulo maps atan2's
        // -180..180 range to 0..360, so -90 becomes 270 (west).
        return (Mathf.Atan2(y, x) * Mathf.Rad2Deg + 360) % 360;
    }
}
