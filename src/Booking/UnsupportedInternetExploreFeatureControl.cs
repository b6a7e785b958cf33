using System;
using System.Collections.Generic;
using System.Linq;
using Tallerel.Utils;

namespace QuabeLio.Booking
{
    /// <summary>
    /// Represents an unsupported IE feature control wrapper containing the feature, the supported value and the current value.
    /// </summary>
    public class UnsupportedInternetExploreFeatureControl
    {
        /// <summary>
        /// Each entry gives a feature name and the value required for the browser to work, for
        /// example FEATURE_OBJECT_CACHING must be "1".
        /// </summary>
        private static readonly IEnumerable<RequiredInternetExplorerFeatureControl> _requiredFeatureControls =
            new List<RequiredInternetExplorerFeatureControl>
                {
                    new RequiredInternetExplorerFeatureControl(
                        "FEATURE_OBJECT_CACHING", "1")
                };

        /// <summary>
        /// Gets the IE feature control.
        /// </summary>
        /// <value>The feature.</value>
        public InternetExplorerFeatureControl FeatureControl { get; private set; }

        /// <summary>
        /// Gets the supported value for the feature.
        /// </summary>
        /// <value>The supported value.</value>
        public string SupportedValue { get; private set; }

        private UnsupportedInternetExploreFeatureControl(InternetExplorerFeatureControl featureControl, string supportedValue)
        {
            FeatureControl = featureControl;
            SupportedValue = supportedValue;
        }

        /// <summary>
        /// Returns all unsupported IE features.
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<UnsupportedInternetExploreFeatureControl> GetUnsupportedFeatures()
        {
            // This overload reads the current feature settings and then checks them.
            return GetUnsupportedFeatures(InternetExplorer.GetFeatures());
        }

        /// <summary>
        /// Returns all unsupported features out of the provided features.
        /// </summary>
        /// <param name="features">The features to check for.</param>
        /// <returns></returns>
        public static IEnumerable<UnsupportedInternetExploreFeatureControl> GetUnsupportedFeatures(
            IEnumerable<InternetExplorerFeatureControl> features)
        {
            // The results are lazy, so the features are enumerated each time the result is
            // iterated.
            foreach (var feature in features)
            {
                // SingleOrDefault throws if two required entries share a name, so names in the
                // list must be unique, ignoring case.
                var requiredFeatureControl =
                    _requiredFeatureControls.SingleOrDefault(
                        x => x.FeatureName.Equals(feature.Name, StringComparison.OrdinalIgnoreCase));
                // Features that have no requirement are ignored, as are required features that are
                // absent from the input.
                if (requiredFeatureControl != null)
                {
                    // This is an ordinal, case-sensitive string comparison, so a feature reported
                    // with a value of null also counts as unsupported.
                    if (feature.Value != requiredFeatureControl.RequiredValue)
                    {
                        yield
                            return new UnsupportedInternetExploreFeatureControl(feature, requiredFeatureControl.RequiredValue);
                    }
                }
            }
        }

        private class RequiredInternetExplorerFeatureControl
        {
            public string FeatureName { get; private set; }
            public string RequiredValue { get; private set; }

            public RequiredInternetExplorerFeatureControl(string featureName, string requiredValue)
            {
                FeatureName = featureName;
                RequiredValue = requiredValue;
            }
        }
    }
}
