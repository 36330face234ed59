/*
 * Declares three empty behaviour classes with no members and no shared base.
 */
namespace PsrApi.Data.Behaviours
{
    public class PsrBehaviours { }
    public class PsrBehaviour { }
    public class PsrIncludeBehaviour { }
}
