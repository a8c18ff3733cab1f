using System;

/// <summary>
/// The parental gate: a request waits until the gate's view answers it; only that answer lets it pass.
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
