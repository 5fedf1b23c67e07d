/*
 * Turns four licence flags into the set of features the application may use and a single licence
 * tier. LicenseManager builds a new instance each time it refreshes licence state and answers
 * feature queries through it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObsaVex
{
    sealed class LicenseFeatures
    {
        internal LicenseFeatures(bool basicia, bool fullia, bool ctg, bool pmlinkbox)
        {
            List<FeatureEnum> ef = new List<FeatureEnum>();
            // Either IA flag grants the five shared features, and fullia adds two more. For
            // example, (false, true, true, false) gives the seven IA features plus CTG, eight in
            // all.
            if (basicia || fullia)
            {
                ef.Add(FeatureEnum.ConnectToSimViewServer);
                ef.Add(FeatureEnum.ConnectPatientMonitorToSession);
                ef.Add(FeatureEnum.SaveDebriefFile);
                ef.Add(FeatureEnum.ConnectToRemoteSessionViewer);
                ef.Add(FeatureEnum.SessionViewerCanRecordVideo);
            }
            if (fullia)
            {
                ef.Add(FeatureEnum.ConnectToManikin);                
                ef.Add(FeatureEnum.ConnectToRemoteVirtualSimulationEngine);
            }
            if (ctg)
            {
                ef.Add(FeatureEnum.CTG);
            }
            if (pmlinkbox)
            {
                ef.Add(FeatureEnum.PatientMonitorConnectToLinkBox);
            }

            features = ef.ToArray();

            // FullIA takes precedence when both IA flags are set.
            if (fullia)
            {
                licenseType = LicenseType.FullIA;
            }
            else if (basicia)
            {
                licenseType = LicenseType.BasicIA;
            }
            else
            {
                licenseType = LicenseType.None;
            }
        }

        /// <summary>
        /// Does a linear search over the small feature array.
        /// </summary>
        internal bool HasFeature(FeatureEnum feature)
        {
            if (features == null)
            {
                return false;
            }
            return features.Contains(feature);
        }

        internal LicenseType LicenseType { get { return licenseType; } }

        FeatureEnum[] features;
        LicenseType licenseType;
    }

}
