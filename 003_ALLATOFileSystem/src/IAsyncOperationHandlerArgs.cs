/*
 * Base for asynchronous handler arguments, carrying the caller's user token.
 */
namespace ALLATO.FileSystem {
    public interface IAsyncOperationHandlerArgs {
        object UserToken { get; }
    }
}
