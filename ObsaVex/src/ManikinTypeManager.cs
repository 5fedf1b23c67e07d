/*
 * Provides static conversions for the manikin type enum: to and from plain integers, from the
 * integer codes of a second manikin type enum, to a localized display name, and to a virtual
 * manikin command line. None of the helpers keeps state, so they can be called in any order.
 */
using System;
using NetParamLibCS;
using UnifiedToolsUnmanagedWrapper;
using LiquidTechnologies.Runtime;
using SapsCommonResources;

using Zalrevel.ManikinCapabilitiesLib;
using Zalrevel.ManikinCapabilitiesLib.PureXml.Manikin;
using static Zalrevel.ManikinCapabilitiesLib.Enumerations;
using Zalrevel.Events.Models;
using Zalrevel.ManikinCapabilitiesLib.Util;

namespace ObsaVex
{
    public class ManikinTypeManager
    {
        /// <summary>
        /// Builds the lookup key from the enum's type name and the member name, e.g.
        /// "ManikinNameEnum_SimBaby2", and returns whatever the translation call writes into the
        /// ref string, which starts out empty.
        /// </summary>
        public static string GetManikinDisplayName( ManikinNameEnum type )
        {
            string localizedManikinName = "";
            SessionResources.Get().TranslatePresentation( typeof(ManikinNameEnum).Name + "_" + type.ToString(), ref localizedManikinName );
            return localizedManikinName;
        }

        /// <summary>
        /// Returns the bare member name with no localization, e.g. "SimMom", unlike
        /// GetManikinDisplayName.
        /// </summary>
        public static string GetManikinTypeName( ManikinNameEnum type )
        {
            return type.ToString();
        }

        public static ManikinNameEnum GetManikinTypeFromInt( int manikinTypeAsInt )
        {
            // The cast does no range check, so an integer with no named member comes back as an
            // unnamed enum value rather than UNKNOWN.
            return (ManikinNameEnum)manikinTypeAsInt;
        }

        public static ManikinNameEnum GetManikinTypeFromSimPadInt( int a_SimPadManikintype )
        {
            // The integer is reinterpreted as the second enum before matching, so only its listed
            // members map to named manikins.
            switch( (SimPadManikinType)a_SimPadManikintype )
            {
                case SimPadManikinType.P77:         return ManikinNameEnum.SimBaby1;
                case SimPadManikinType.SIMBABY2:    return ManikinNameEnum.SimBaby2;
                case SimPadManikinType.SIMNEWB2:    return ManikinNameEnum.SimNewB2;
                case SimPadManikinType.ALS_SIM:     return ManikinNameEnum.ALS;
                case SimPadManikinType.MCK_BASIC:   return ManikinNameEnum.SimManBasic;
                case SimPadManikinType.MCK_ADULT_MALE:  return ManikinNameEnum.SimManAdultMale;
                case SimPadManikinType.MCK_ADULT_FEMALE:return ManikinNameEnum.SimManAdultFemale;
                case SimPadManikinType.MCK_CHILD:       return ManikinNameEnum.SimManChild;
                case SimPadManikinType.MCK_INFANT:      return ManikinNameEnum.SimManInfant;
                case SimPadManikinType.RA_SIM:          return ManikinNameEnum.SimManRA;
                case SimPadManikinType.SIM_JUNIOR:  return ManikinNameEnum.SimJunior;
                case SimPadManikinType.SIM_MOM:     return ManikinNameEnum.SimMom;
                case SimPadManikinType.SIMMAN_ALS:  return ManikinNameEnum.ALSadult;
                case SimPadManikinType.ADV_SKILLTRAINER:    return ManikinNameEnum.ACLS_Adult;
                // SIM_NEW_B and SIM_NEW_B_ADV both map to SimNewB, so the mapping cannot be
                // inverted for those two codes.
                case SimPadManikinType.SIM_NEW_B:   return ManikinNameEnum.SimNewB;
                case SimPadManikinType.SIM_NEW_B_ADV:   return ManikinNameEnum.SimNewB;
                case SimPadManikinType.BP_TRAINER:  return ManikinNameEnum.BP_Trainer;
                case SimPadManikinType.ECG_TRAINER: return ManikinNameEnum.ECG_Trainer;
                case SimPadManikinType.SOUNDS_TRAINER:  return ManikinNameEnum.Sound_Trainer;
                case SimPadManikinType.PREMATURE_ANNE:  return ManikinNameEnum.Premature_Anne;
                // Any unlisted code, including out-of-range integers, falls back to UNKNOWN
                // instead of throwing.
                default:            return ManikinNameEnum.UNKNOWN;
            }
        }

        /// <summary>
        /// Inverse of GetManikinTypeFromInt: (int)ManikinNameEnum.X cast back gives X.
        /// </summary>
        public static int GetManikinIntFromType( Zalrevel.ManikinCapabilitiesLib.Enumerations.ManikinNameEnum name )
        {	    
            return (int)name;
        }

        public static String GetVirtualManikinTypeCommandLine( ManikinNameEnum? type )
        {
            // A null type selects SimMan3G as the default mode.
            if( type == null )
            {
                return "VirtualManikin: manikinmode:SimMan3G";
            }
            // ToString on a non-null nullable enum yields the member name, e.g. SimJunior gives
            // "VirtualManikin: manikinmode:SimJunior".
            return "VirtualManikin: manikinmode:" + type.ToString();
        }
    }
}
