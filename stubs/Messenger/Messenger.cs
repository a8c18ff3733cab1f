// Stand-in for the Messenger event library (Callback delegates, Messenger): written from its callers in src/.
using System;
using System.Collections.Generic;

public delegate void Callback();
public delegate void Callback<T>(T arg1);
public delegate void Callback<T, U>(T arg1, U arg2);

public static class Messenger
{
    // One combined delegate per event; an event leaves the table when its last listener goes.
    public static Dictionary<string, Delegate> eventTable = new Dictionary<string, Delegate>();

    public static void AddListener(string eventType, Callback handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T>(string eventType, Callback<T> handler)
    {
        Add(eventType, handler);
    }

    public static void AddListener<T, U>(string eventType, Callback<T, U> handler)
    {
        Add(eventType, handler);
    }

    public static void RemoveListener(string eventType, Callback handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T>(string eventType, Callback<T> handler)
    {
        Remove(eventType, handler);
    }

    public static void RemoveListener<T, U>(string eventType, Callback<T, U> handler)
    {
        Remove(eventType, handler);
    }

    public static void Broadcast(string eventType)
    {
        Callback callback = Listeners<Callback>(eventType);
        if (callback != null)
        {
            callback();
        }
    }

    public static void Broadcast<T>(string eventType, T arg1)
    {
        Callback<T> callback = Listeners<Callback<T>>(eventType);
        if (callback != null)
        {
            callback(arg1);
        }
    }

    public static void Broadcast<T, U>(string eventType, T arg1, U arg2)
    {
        Callback<T, U> callback = Listeners<Callback<T, U>>(eventType);
        if (callback != null)
        {
            callback(arg1, arg2);
        }
    }

    private static void Add(string eventType, Delegate handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        Delegate current;
        eventTable.TryGetValue(eventType, out current);
        if (current != null && current.GetType() != handler.GetType())
        {
            throw new InvalidOperationException(string.Format(
                "Messenger: adding a {0} listener to event \"{1}\", whose listeners are {2}.",
                handler.GetType(), eventType, current.GetType()));
        }
        eventTable[eventType] = Delegate.Combine(current, handler);
    }

    private static void Remove(string eventType, Delegate handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException("handler");
        }
        Delegate current;
        if (!eventTable.TryGetValue(eventType, out current))
        {
            throw new InvalidOperationException(string.Format(
                "Messenger: removing a listener from event \"{0}\", which has none.", eventType));
        }
        if (current != null && current.GetType() != handler.GetType())
        {
            throw new InvalidOperationException(string.Format(
                "Messenger: removing a {0} listener from event \"{1}\", whose listeners are {2}.",
                handler.GetType(), eventType, current.GetType()));
        }
        Delegate rest = Delegate.Remove(current, handler);
        if (rest == null)
        {
            eventTable.Remove(eventType);
        }
        else
        {
            eventTable[eventType] = rest;
        }
    }

    // Null when nobody listens; throws when the listeners have another signature.
    private static TCallback Listeners<TCallback>(string eventType) where TCallback : Delegate
    {
        Delegate current;
        if (!eventTable.TryGetValue(eventType, out current) || current == null)
        {
            return null;
        }
        TCallback callback = current as TCallback;
        if (callback == null)
        {
            throw new InvalidOperationException(string.Format(
                "Messenger: broadcasting event \"{0}\" as {1}, but its listeners are {2}.",
                eventType, typeof(TCallback), current.GetType()));
        }
        return callback;
    }
}
