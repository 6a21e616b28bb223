/*
 * Compile-time constants for the version string and the integer release code.
 */
namespace Jaltador;
public static class ReleaseInfo
{
    public const string Version = "0.9.3";
    public const int Code = 18;
}
