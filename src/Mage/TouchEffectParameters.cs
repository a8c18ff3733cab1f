using System;

/// <summary>
/// Settings of a button's touch effect, as PromoPrefabTouchSettings holds them.
/// </summary>
[Serializable]
public class TouchEffectParameters
{
}
