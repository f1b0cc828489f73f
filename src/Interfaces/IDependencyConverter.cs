/*
 * Contract for renaming a dependency and deciding whether it stays.
 */
namespace NupkgToUpm.CommonLogic.Interfaces
{
    public interface IDependencyConverter
    {
        Dependency Convert(Dependency dependency);

        bool ShouldInclude(Dependency dependency);
    }
}
