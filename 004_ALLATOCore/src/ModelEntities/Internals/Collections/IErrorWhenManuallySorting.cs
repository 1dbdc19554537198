namespace ALLATO.Core.ModelEntities.Internals.Collections
{
    /// <summary>
    /// Communicates the user that there has been an error while trying to sort images manually.
    /// </summary>
    public interface IErrorWhenManuallySorting
    {

        /// <summary>
        /// Presents the message to the user.
        /// </summary>
        void Show();
    }
}
