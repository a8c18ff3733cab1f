using System.Collections;
using UnityEngine;

namespace Mage.Effects
{
    /// <summary>
    /// Fades a full-screen black overlay: OutContinued darkens the screen and leaves it dark until an In.
    /// </summary>
    public class MgScreenFaderController : GlobalSingletonBehaviour<MgScreenFaderController>
    {
        Renderer _overlay;
        int _fadeId;

        public static void Run(MageAppFadingMode mode, float time)
        {
            instance.StartCoroutine(instance.Fade(mode == MageAppFadingMode.In ? 0f : 1f, time));
        }

        protected override void DoAwake()
        {
            _overlay = gameObject.AddComponent<MeshRenderer>();
            _overlay.material.color = Color.clear;
            _overlay.enabled = false;
        }

        IEnumerator Fade(float target, float time)
        {
            // A newer fade takes over from this one.
            int id = ++_fadeId;
            float start = _overlay.material.color.a;
            _overlay.enabled = true;
            for (float t = 0f; t < time; t += Time.deltaTime)
            {
                _overlay.material.color = new Color(0f, 0f, 0f, Mathf.Lerp(start, target, t / time));
                yield return null;
                if (id != _fadeId) yield break;
            }
            _overlay.material.color = new Color(0f, 0f, 0f, target);
            _overlay.enabled = target > 0f;
        }
    }
}
