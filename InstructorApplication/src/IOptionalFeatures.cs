/*
 * Declares one parameterless method that implementers provide to react to feature changes.
 */
namespace InstructorApplication;

interface IOptionalFeatures
{
    void UpdateGUIDueToFeatureChange();
}
