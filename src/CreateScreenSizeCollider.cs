using UnityEngine;

/// <summary>
/// Collider for capturing CloseUI touching on the whole screen is better to be created automatically (with this component on its prefab) to have exactly screen size.
/// </summary>
public class CreateScreenSizeCollider : MonoBehaviour
{
/// <summary>
/// Sizes the existing BoxCollider to the orthographic camera view and centers it on the camera.
/// </summary>
void Start()
{
var col = GetComponent<BoxCollider>();
if (col == null)
{
    return;
}

float camHeight = Camera.main.orthographicSize * 2f;
float camWidth = camHeight * Camera.main.aspect;
// Adds 50 units in each direction so the edges of the screen are still covered.
Vector2 colliderAddition = new Vector2(50f, 50f);
Vector2 size = new Vector2(camWidth + colliderAddition.x, camHeight + colliderAddition.y);

Vector2 worldPosition = new Vector2(Camera.main.transform.position.x, Camera.main.transform.position.y);
Vector3 colCenter = transform.InverseTransformPoint(worldPosition);

col.center = colCenter;

col.size = new Vector3(size.x, size.y, 1);
}
}
