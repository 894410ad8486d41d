/*
 * Start parameter kinds; Undefined is first, so it is the enum's default value.
 */
namespace Briveren.Client.Droid.Services
{
    public enum StartParameterType
    {
        Undefined,
        Vehicle,
        Preset,
    }
}
