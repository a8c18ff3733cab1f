using FullInspector;
using FullSerializer;
using UnityEngine;
using System;

namespace RENNOVIA.Services.CrossPromotion
{
/// <summary>
/// Sizing and positioning options for a promo prefab, edited through Full Inspector.
/// </summary>
[System.Serializable]
public class PromoPrefabScalingSettings
{
    /// <summary>
    /// Как использовать targetScale - как локальный скейл, или как глобальный.
    /// </summary>
    [InspectorTooltip("Как использовать targetScale - как локальный скейл, или как глобальный.")]
    [ShowInInspector]
    public bool targetScaleIsLocal;

    /// <summary>
    /// Фиксированный скейл префаба. Используется, если не нужно (или не удалось) поместить префаб в область.
    /// </summary>
    [InspectorTooltip("Фиксированный скейл префаба. Используется, если не нужно (или не удалось) поместить префаб в область.")]
    [ShowInInspector]
    public Vector3 targetScale = Vector3.one;

    /// <summary>
    /// Вписывать ли префаб в заданную область.
    /// </summary>
    [InspectorTooltip("Вписывать ли префаб в заданную область.")]
    [ShowInInspector]
    public bool scaleToGivenSize = true;

    /// <summary>
    /// Размер прямоугольника, в который вписывается префаб.
    /// </summary>
    [InspectorTooltip("Размер прямоугольника, в который вписывается префаб.")]
    [InspectorShowIf("scaleToGivenSize")]
    public Vector3 targetSize = new Vector3(2048f, 1536f, 10);

    /// <summary>
    /// Ограничение на увеличение префаба.
    /// </summary>
    [InspectorTooltip("Ограничение на увеличение префаба.")]
    [InspectorShowIf("scaleToGivenSize")]
    public Vector3 maxScale = new Vector3(10, 10, 10);

    /// <summary>
    /// Уменьшать ли масштаб префаба, если его размер превышает размер экрана.
    /// </summary>
    [InspectorTooltip("Уменьшать ли масштаб префаба, если его размер превышает размер экрана.")]
    [ShowInInspector]
    public bool limitToScreenSize = true;

    /// <summary>
    /// Сдвигать ли префаб, если его границы выходят за пределы экрана.
    /// </summary>
    [InspectorTooltip("Сдвигать ли префаб, если его границы выходят за пределы экрана.")]
    [ShowInInspector]
    public bool avoidGoingOffScreen = true;

    /// <summary>
    /// Copy constructor; every field is a bool or a Vector3, so the copy doesn't share state with
    /// the source.
    /// </summary>
    public PromoPrefabScalingSettings(PromoPrefabScalingSettings set)
    {
        this.targetScale = set.targetScale;
        this.targetScaleIsLocal = set.targetScaleIsLocal;
        this.scaleToGivenSize = set.scaleToGivenSize;
        this.targetSize = set.targetSize;
        this.maxScale = set.maxScale;
        this.limitToScreenSize = set.limitToScreenSize;
        this.avoidGoingOffScreen = set.avoidGoingOffScreen;
    }
}

[System.Serializable]
public class PromoPrefabTouchSettings
{
    /// <summary>
    /// Задать свои настройки включения парентал гейта.
    /// </summary>
    [InspectorComment(CommentType.None, "Задать свои настройки включения парентал гейта.")]
    [ShowInInspector]
    public bool overwriteParentalGateBehaviour = false;

    /// <summary>
    /// Включить парентал гейт.
    /// </summary>
    [InspectorComment(CommentType.None, "Включить парентал гейт.")]
    [InspectorShowIf("overwriteParentalGateBehaviour")]
    public bool enableParentalGate = true;

    /// <summary>
    /// Параметры эффекта нажатия на кнопку.
    /// </summary>
    [InspectorComment(CommentType.None, "Параметры эффекта нажатия на кнопку.")]
    [InspectorMargin(20)]
    [ShowInInspector]
    public TouchEffectParameters touchEffect;
}
}
