using System;

namespace Daldevel.Utils;

public static class NamedPipeUtils
{
    /// <summary>
    /// Each user's application serves its own pipe, so the name carries the user's name.
    /// </summary>
    public static string CreatePipeName(string name)
    {
        return $"{name}.{Environment.UserName}";
    }
}
