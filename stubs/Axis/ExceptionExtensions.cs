// Stand-in for the maker's Axis library: the exception extensions that SetupActions calls.
namespace System
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Tells whether the exception can be handled: false for the ones that leave the process unusable.
        /// </summary>
        public static bool IsNotFatal(this Exception exception)
        {
            return !(exception is OutOfMemoryException || exception is StackOverflowException || exception is AccessViolationException);
        }
    }
}
