using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
public static class CrossUtils
{
/// <summary>
/// World bounds of the object's own renderers.
/// </summary>
public static Bounds GetRendBounds(GameObject obj)
{
    return Encapsulate(obj.GetComponents<Renderer>(), obj.transform.position);
}

/// <summary>
/// World bounds of all renderers in the object's hierarchy.
/// </summary>
public static Bounds GetBoundsOfObjectGroupInWorldSpace(GameObject obj)
{
    return Encapsulate(obj.GetComponentsInChildren<Renderer>(), obj.transform.position);
}

static Bounds Encapsulate(Renderer[] renderers, Vector3 center)
{
    if (renderers.Length == 0)
    {
        return new Bounds(center, Vector3.zero);
    }
    Bounds bounds = renderers[0].bounds;
    for (int i = 1; i < renderers.Length; i++)
    {
        bounds.Encapsulate(renderers[i].bounds);
    }
    return bounds;
}
}
}
