/*
 * Keeps the handlers for the "downloading" and "downloaded" events and raises them by name.
 * Handlers sit in an EventHandlerList under one key object per event name. Those keys are created
 * on first use and guarded by a shared lock. One lazily created shared instance is exposed through
 * Instance, which the service registration uses as its factory member. Raising returns false when
 * a handler asks to cancel. After Dispose the handler list is gone, and any add, remove or raise
 * throws ObjectDisposedException.
 */
using EPiServer.Logging;
using EPiServer.ServiceLocation;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;

#nullable enable

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Events;

/// <summary>
/// Cymevex content events
/// </summary>
[ServiceConfiguration(typeof(CymevexEvents), FactoryMember = "Instance", Lifecycle = ServiceInstanceScope.Singleton)]
public class CymevexEvents : IDisposable
{
    private readonly ILogger _logger = LogManager.GetLogger(typeof(CymevexEvents));
    private static CymevexEvents? _instance;
    /// <summary>
    /// Set to null by Dispose; Events uses the null to detect use after disposal.
    /// </summary>
    private EventHandlerList? _events = new EventHandlerList();
    /// <summary>
    /// Maps an event name to the object used as its key in the handler list, so adding, removing
    /// and raising by the same name reach the same handlers.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _eventKeys = new();
    private EventHandlerList Events
    {
        get
        {
            if (_events == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }

            return _events;
        }
    }
    /// <summary>
    /// Double-checked lookup: a quick read without the lock, then a second check under KeyLock so
    /// that two threads asking for a new name at once still end up with one key object.
    /// </summary>
    private object GetEventKey(string stringKey)
    {
        if (!_eventKeys.TryGetValue(stringKey, out var eventKey))
        {
            lock (KeyLock)
            {
                if (!_eventKeys.TryGetValue(stringKey, out eventKey))
                {
                    eventKey = new object();
                    _eventKeys[stringKey] = eventKey;
                }
            }
        }
        return eventKey;
    }
    /// <summary>
    /// Lazily creates the shared instance under KeyLock, with a second null check inside the lock
    /// so that only one instance is built.
    /// </summary>
    public static CymevexEvents Instance
    {
        get
        {
            if (_instance == null)
            {
                lock (KeyLock)
                {
                    if (_instance == null)
                    {
                        _instance = new CymevexEvents();
                    }
                }
            }
            return _instance;
        }
    }

    public event EventHandler<CymevexContentEventArgs> OnContentDownloaded
    {
        add => Events.AddHandler(GetEventKey(ContentDownloadedEvent), value);
        remove => Events.RemoveHandler(GetEventKey(ContentDownloadedEvent), value);
    }

    public event EventHandler<CymevexContentEventArgs> OnContentDownloading
    {
        add => Events.AddHandler(GetEventKey(ContentDownloadingEvent), value);
        remove => Events.RemoveHandler(GetEventKey(ContentDownloadingEvent), value);
    }

    public const string ContentDownloadedEvent = "ContentDownloadedEvent";
    public const string ContentDownloadingEvent = "ContentDownloadingEvent";

    /// <summary>
    /// Looks up the delegate stored under the event's key, invokes it when present and returns
    /// whether the action may continue. It returns false if any handler set CancelAction. It also
    /// returns false if the args arrived with CancelAction already true and no handler is
    /// registered.
    /// </summary>
    internal virtual bool RaiseCymevexEvent(string cymevexEventsName, object sender, CymevexContentEventArgs eventArgs)
    {
        // If there is any registered handler - raise it
        var evt = Events[GetEventKey(cymevexEventsName)] as EventHandler<CymevexContentEventArgs>;
        if (evt != null)
        {
            // Logs the event name and the handler's method name, only when a handler exists.
            _logger.Information($"RaiseCymevexEvent: {cymevexEventsName} {evt.Method.Name}");
        }

        evt?.Invoke(sender, eventArgs);

        // Do not cancel event
        return !eventArgs.CancelAction;
    }

    /// <summary>
    /// One static lock object serves both key creation and creation of the shared instance.
    /// </summary>
    private static readonly object KeyLock = new object();

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Frees the handler list only on an explicit Dispose. When the disposed object is the shared
    /// instance, Instance is cleared so the next access builds a fresh one instead of returning a
    /// disposed object.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        if (_events != null)
        {
            _events.Dispose();
            _events = null;
        }

        if (this != _instance)
        {
            return;
        }
        _instance = null;
    }
}
