/*
 * Selects which environment the Adjust SDK targets: Sandbox or Production.
 */
namespace com.adjust.sdk
{
    public enum AdjustEnvironment {
        Sandbox,
        Production
    };
}
