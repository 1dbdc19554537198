namespace ALLATO.Common
{
    /// <summary>
    /// The group a Command belongs to.
    /// </summary>
    public class CommandGroup
    {
    }
}
