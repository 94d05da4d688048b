/*
 * Keeps one process-wide FeatureFlagsContainer behind the Instance singleton and answers whether a
 * named feature is on. A null container or an unknown name counts as disabled. SetFeatureFlag
 * accepts only names that Features.IsFeatureListed approves, then updates the first flag with that
 * name or appends a new one.
 */
using System;
using System.Linq;

namespace FeatureFlags;

public sealed class FeatureFlagsManager
{
    private FeatureFlagsContainer _featureFlagsContainer;

    /// <summary>
    /// With an explicit static constructor, the runtime initializes Instance at the type's first
    /// use instead of at a point of its own choosing.
    /// </summary>
    static FeatureFlagsManager() { }

    private FeatureFlagsManager()
    {
        FeatureFlagsContainerLock = new object();
        // The setter locks on FeatureFlagsContainerLock, so the lock object has to exist before
        // this assignment.
        FeatureFlagsContainer = new FeatureFlagsContainer();
    }

    private object FeatureFlagsContainerLock { get; }
    
    public static FeatureFlagsManager Instance { get; } = new FeatureFlagsManager();

    public FeatureFlagsContainer FeatureFlagsContainer
    {
        get => _featureFlagsContainer;
        set
        {
            lock (FeatureFlagsContainerLock)
            {
                _featureFlagsContainer = value;
            }
        }
    }

    /// <summary>
    /// When several flags share a name, only the first one decides.
    /// </summary>
    public static bool IsFeatureEnabled(string featureName, FeatureFlagsContainer featureFlagsContainer)
    {
        if (featureFlagsContainer == null)
        {
            return false;
        }

        FeatureFlag featureFlag = featureFlagsContainer.FeatureFlags.FirstOrDefault(f => f.FeatureName == featureName);
        return featureFlag != null && featureFlag.FeatureEnabled;
    }

    public void SetFeatureFlag(string featureName, bool featureEnabled)
    {
        if (!Features.IsFeatureListed(featureName))
        {
            throw new InvalidOperationException("An attempt to set the flag for a feature that is not listed was made.");
        }

        // A null assigned through the public setter is replaced here with an empty container, so
        // the lookup below never dereferences null.
        if (Instance.FeatureFlagsContainer == null)
        {
            Instance.FeatureFlagsContainer = new FeatureFlagsContainer();
        }

        FeatureFlag featureFlag = Instance.FeatureFlagsContainer.FeatureFlags
            .FirstOrDefault(f => f.FeatureName == featureName);
        if (featureFlag != null)
        {
            featureFlag.FeatureEnabled = featureEnabled;
        }
        else
        {
            // New flags get only a name and a state; date, author and motivation stay at their
            // defaults.
            featureFlag = new FeatureFlag(featureName) { FeatureEnabled = featureEnabled};
            Instance.FeatureFlagsContainer.FeatureFlags.Add(featureFlag);            
        }
    }

    public bool IsFeatureEnabled(string featureName)
    {
        return IsFeatureEnabled(featureName, Instance.FeatureFlagsContainer);
    }
}
