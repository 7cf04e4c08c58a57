/*
 * Carries the content and asset involved in a download event to the handlers, along with a flag
 * that lets a handler cancel the action and say why.
 */
using System;

using EPiServer.Core;

using Cymevex.ContentPlatform.Plugins.Optimizely.Models;

#nullable enable

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Events;

public class CymevexContentEventArgs : EventArgs
{
    /// <summary>
    /// The media that is sent to Media Manager.
    /// </summary>
    public IContent? Content { get; set; }

    /// <summary>
    /// The asset data that goes with Content; it may be null.
    /// </summary>
    public ICymevexAsset? CymevexAsset { get; set; }

    /// <summary>
    /// A bool if you want to cancel action
    /// </summary>
    public bool CancelAction { get; set; }

    /// <summary>
    /// The reason for cancel
    /// </summary>
    public string CancelReason { get; set; } = string.Empty;
}
