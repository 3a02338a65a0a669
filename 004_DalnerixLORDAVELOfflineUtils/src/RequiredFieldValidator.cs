namespace Dalnerix.LORDAVEL.Offline.Utils
{
    /// <summary>
    /// A required-field validator of a form; ValidatorManager keeps them per container.
    /// </summary>
    public class RequiredFieldValidator
    {
    }
}
