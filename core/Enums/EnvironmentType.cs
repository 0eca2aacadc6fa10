/*
 * Names the kind of environment the program runs in, using three values.
 */
namespace Elvavex.Enums
{
    public enum EnvironmentType
    {
        Development,
        Testing,
        Live
    }
}
