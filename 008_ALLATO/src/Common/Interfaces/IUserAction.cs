using System;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ALLATO.Common.Interfaces
{
    /// <summary>
    /// An action the user can start from a menu or list: shown by its name and image, found by its
    /// address.
    /// </summary>
    public interface IUserAction
    {
        string DisplayName { get; }
        BitmapSource Image { get; }
        string GetActionAddress();
        void RunActionSynchronously();
        Task RunAction();
    }
}
