using System;
using UnityEngine;

/// <summary>
/// The parental gate: a request shows the gate's view under the UI container and waits until the view answers
/// it; only that answer lets it pass.
/// </summary>
public class MgParentalGateService
{
    Action<bool> _onSuccess;
    Action<bool> _onReject;
    bool _isPending;

    public void CreateUIView(Action<bool> onSuccess, Action<bool> onReject = null)
    {
        _onSuccess = onSuccess;
        _onReject = onReject;
        _isPending = true;

        GameObject prefab = Resources.Load<GameObject>(MgParentalGateView.prefabPath);
        GameObject view = UnityEngine.Object.Instantiate(prefab);
        view.name = prefab.name;
        GameObject container = AppState.instance.uiContainer;
        if (container != null) view.transform.parent = container.transform;
    }

    /// <summary>
    /// Called by the gate's view with the player's result.
    /// </summary>
    public void Answer(bool passed)
    {
        if (!_isPending) return;
        _isPending = false;

        Action<bool> callback = passed ? _onSuccess : _onReject;
        _onSuccess = null;
        _onReject = null;
        if (callback != null) callback(passed);

        string eventName = passed ? "mg_pgSuccess" : "mg_pgReject";
        if (Messenger.eventTable.ContainsKey(eventName))
        {
            Messenger.Broadcast(eventName);
        }
    }
}
