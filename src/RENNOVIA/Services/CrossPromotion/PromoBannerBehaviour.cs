using UnityEngine;

namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// A loaded promo banner.
/// </summary>
public class PromoBannerBehaviour : MonoBehaviour
{
public string appTag;
}
}
