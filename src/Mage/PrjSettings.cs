using UnityEngine;

namespace Mage
{
    public enum MageAppBrand
    {
        RENNOVIA,
        PUBLISHER
    }

    /// <summary>
    /// The project's settings, loaded from the PrjSettings asset in Resources.
    /// </summary>
    public class PrjSettings : ScriptableObject
    {
        public MageAppBrand brand = MageAppBrand.RENNOVIA;

        public static PrjSettings instance
        {
            get { return Resources.Load<PrjSettings>("PrjSettings"); }
        }
    }
}
