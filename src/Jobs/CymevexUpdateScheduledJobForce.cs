/*
 * Variant of the synchronization job that does the same work with ForceUpdate set, so every item
 * is passed to the asset service with forcing on.
 */
using EPiServer.PlugIn;

namespace Cymevex.ContentPlatform.Plugins.Optimizely.Jobs;

[ScheduledPlugIn(
    DisplayName = "Cymevex - Synchronize assets - Force",
    Description = "Synchronizes previously imported assets from Cymevex. Force download of assets. Force update metadata. Only to be run manually if needed"
)]
public class CymevexUpdateScheduledJobForce : CymevexUpdateScheduledJob
{
    /// <summary>
    /// Builds the dependencies through the base parameterless constructor, then turns forcing on
    /// before the job can run.
    /// </summary>
    public CymevexUpdateScheduledJobForce()
                : base()
    {
        ForceUpdate = true;
    }

}
