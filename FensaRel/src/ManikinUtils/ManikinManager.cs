using System;
using System.Collections.Generic;
using System.Reflection;
using CL = Zalrevel.ManikinCapabilitiesLib;
using SF = Zalrevel.ScenarioFileLib;

namespace FensaRel.ManikinUtils
{
  /// <summary>
    /// helper class for dealing with manikin type and PC Type
    /// </summary>
  public class ManikinManager
  {
    Zalrevel.ScenarioFileLib.ScenarioFile scenarioFile;

    /// <summary>
    /// constructor
    /// </summary>
    /// <param name="scenarioFile">the currently loaded scenario</param>
    public ManikinManager(Zalrevel.ScenarioFileLib.ScenarioFile scenarioFile)
    {
        this.scenarioFile = scenarioFile;
    }

    /// <summary>
    /// Check Compatibility if set manikin type for current scenario
    /// </summary>
    /// <param name="platform">current PC/Laptop type</param>
    /// <param name="newManikinName">The manikin type you want to check on this scenario</param>
    public bool CheckCompatibility(CL.Enumerations.PlatformNameEnum platform, CL.Enumerations.ManikinNameEnum newManikinName, out string message)
    {
      ManikinConverter converter = new ManikinConverter(this.scenarioFile);

      if (!converter.IsCompatibleWith(platform, newManikinName))
      {
          string messages = converter.Evaluation.GetMessages();

          message = messages;

          return false;
      }

      message = "";

      return true;
    }

    /// <summary>
    /// Check Compatibility to the manikin set in the current scenario
    /// </summary>
    /// <param name="currentManikin"></param>
    public List<string> CheckCurrentCompatibility(CL.Enumerations.ManikinNameEnum currentManikin)
    {
      List<string> incompatibilityMessages = new List<string>();
      string message = "";
        
      // Platform Unknown is passed, so only the manikin is checked here.
      CheckCompatibility(CL.Enumerations.PlatformNameEnum.Unknown, currentManikin, out message);

      // A compatible result leaves message empty, so the list is empty; otherwise it holds one
      // multi-line entry.
      if (!string.IsNullOrEmpty(message))
      {
          incompatibilityMessages.Add(string.Format("{0}", message));
      }

      return incompatibilityMessages;
    }

    /// <summary>
    /// check manikin type compatibility
    /// </summary>
    /// <param name="mType">manikin type</param>
    /// <returns>true if manikin type is supported</returns>
    public static bool IsSupportedManikin(string mType) 
    {
      // A null mType throws here instead of returning false.
      if (mType.Length == 0)
        return false;

      if (mType.Contains("DEPRECATED"))
        return false;

      CL.Enumerations.ManikinNameEnum  manikinType;

      // Strings that are not manikin names make the Liquid Technologies runtime throw
      // LtInvalidValueException, which is treated as unsupported.
      try
      {
      manikinType = CL.Enumerations.ManikinNameEnumFromString(mType);
      }
      catch (LiquidTechnologies.Runtime.LtInvalidValueException)
      {
        return false;
      }

      return (manikinType != CL.Enumerations.ManikinNameEnum.AIRMAN);
    }

    /// <summary>
    /// Lists every public static field of T parsed back as T, i.e. all members of an enum type; a
    /// non-enum T throws from Enum.Parse.
    /// </summary>
    public static List<T> GetNames<T>() 
    {
      Type type = typeof(T);
      List<T> names = new List<T>();

      foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
      {
        names.Add((T)Enum.Parse(type, field.Name, true));
      }

      return names;
    }
  }
}
