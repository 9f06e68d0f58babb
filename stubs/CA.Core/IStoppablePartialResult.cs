// Stand-in for the product's CA.Core library: only kept out of the container by SetupActions.
namespace CA.Core.Threading
{
    /// <summary>
    /// A partial result of work that can be stopped.
    /// </summary>
    public interface IStoppablePartialResult<T>
    {
    }
}
