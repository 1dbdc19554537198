/*
 * Holds a user-visible action (label, image and address string) and runs it by handing itself to a
 * caller-supplied delegate, either on the calling thread or on a thread-pool thread through
 * Task.Run.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using ALLATO.Common.Interfaces;

namespace ALLATO.Common
{
    public class BasicUserAction : IUserAction
    {
        public string DisplayName { get; set; }
        public BitmapSource Image { get; set; }
        [SuppressMessage("Design", "CA1056:URI-like properties should not be strings",
            Justification = "<Pending>")]
        public string ActionAddress { get; set; }

        public string GetActionAddress()
        {
            return ActionAddress;
        }
        
        public Action<IUserAction> ActionRunner { get; set; }

        public BasicUserAction(string argAddress, string argDisplayName, BitmapSource argImage, Action<IUserAction> argActionRunner)
        {
            ActionAddress = argAddress;
            DisplayName = argDisplayName;
            Image = argImage;
            ActionRunner = argActionRunner;
        }

        public void RunActionSynchronously()
        {
            ActionRunner?.Invoke(this);
        }

        /// <summary>
        /// With no runner, the returned task still completes normally; an exception thrown by the
        /// runner faults the task instead of reaching the caller.
        /// </summary>
        public Task RunAction()
        {
            return Task.Run(() => { ActionRunner?.Invoke(this); });
        }
    }
}
