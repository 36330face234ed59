using Daldevel.NativeMessaging;

namespace Daldevel;

/// <summary>
/// The browser starts this program and talks to it over stdin and stdout.
/// </summary>
public static class Program
{
    public static void Main()
    {
        NativeMessagingHost.StartHost();
    }
}
