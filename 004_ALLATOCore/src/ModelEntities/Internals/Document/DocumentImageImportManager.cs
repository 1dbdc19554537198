using System;
using System.ComponentModel;
using System.Threading;
using ALLATO.Core.Import;
using ALLATO.Core.Import.Messaging;
using ALLATO.Framework;
using ALLATO.Framework.Messaging;

namespace ALLATO.Core.ModelEntities.Internals.Document
{
    internal class DocumentImageImportManager : IDocumentImageImportManager, IImportImagesProgressSink
    {
        private readonly BackgroundWorker m_importWorker;
        private readonly IMessageBus m_globalMessageBus;

        /// <summary>
        /// Set from the worker thread in DoWork and from the caller thread elsewhere; changes are
        /// broadcast through the global message bus.
        /// </summary>
        private bool m_importing;

        public event ImportProgressChangedEventHandler? ImportProgressChanged;
        public event RunWorkerCompletedEventHandler? ImportCompleted;

        public bool IsImporting
        {
            get => m_importing;
            set
            {
                // Only real transitions are posted, so repeated sets to the same value send no
                // message.
                if( m_importing != value )
                {
                    m_importing = value;

                    m_globalMessageBus.Post( new IsImportingChangedMessage( value ) );
                }
            }
        }

        public void CancelImportAsync()
        {
            // Cleared at once so progress stops being forwarded and new imports are not refused by
            // this flag; the worker may still be running until cancellation is observed.
            IsImporting = false;
            m_importWorker.CancelAsync();
        }

        public DocumentImageImportManager( IMessageBus argGlobalMessageBus )
        {
            m_importWorker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true
            };

            m_importWorker.RunWorkerCompleted += NotifyWorkerCompleted;
            m_importWorker.DoWork += DoWork;

            m_globalMessageBus = argGlobalMessageBus;
        }

        private void DoWork( object sender, DoWorkEventArgs e )
        {
            // Checking input parameter, everything else relays on the argument being valid
            if( e.Argument is not ImportArgs )
            {
                throw new ArgumentException( $"The argument passed to BackgroundWorkerThread.{nameof( BackgroundWorker.RunWorkerAsync )}() must be of type {nameof( ImportProcess )}.{nameof( ImportArgs )}" );
            }

            // We know it is of the correct type, so the cast below is safe

            ImportArgs importArgs = (ImportArgs)e.Argument;
            // The sender is always m_importWorker, since this handler is attached only to it.
            BackgroundWorker worker = (BackgroundWorker)sender;

            // Realistically we shouldn't have anyone else using that thread name, but let's be safe anyway
            if( Thread.CurrentThread.Name == null )
            {
                Thread.CurrentThread.Name = nameof( ImportProcess );
            }

            // Raised on the worker thread, so IsImportingChangedMessage is posted from there.
            IsImporting = true;

            try
            {
                // And the actual import process
                e.Result = ImportProcess.DoImport( importArgs, worker, this );
            }
            finally
            {
                // Reset in finally so an exception from the import still clears the flag; the
                // exception then reaches RunWorkerCompleted through the event args.
                IsImporting = false;
            }

            // It might have been cancelled whilst waiting
            if( worker.CancellationPending )
            {
                // Marks the result as cancelled if CancelImportAsync ran during the import, even
                // though DoImport returned.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// To be called when the background worker is ready <br/>
        /// Will try to call <see cref="BackgroundWorker.RunWorkerAsync(object)"/> on <see cref="BackgroundWorker"/><br/>
        /// </summary>
        /// <returns>Returns if it should list to changes on the progress bar</returns>
        public bool ImportImages( ImportArgs argImportArgs )
        {
            // IsImporting is checked first, and IsBusy covers the gap before DoWork sets the flag;
            // RunWorkerAsync throws if the worker is busy.
            if( IsImporting )
            {
                return false;
            }

            if( m_importWorker.IsBusy )
            {
                // Should not come here since Gui should not allow importing to take place
                return false;
            }

            try
            {
                m_importWorker.RunWorkerAsync( argImportArgs );
            }
            catch( Exception e )
            {
                Log.LogLineAndDebugFail( Log.TraceLevel.E_ERROR, Log.TraceTag.E_SERIOUS_ERROR, $"ImportImages failed: {e}" );
                return false;
            }

            return true;
        }

        public void OnImportProgressChanged( int argFinishedSteps, int argTotalSteps, double argTotalProgress, bool argIsDefined )
        {
            // Progress reported after cancellation or completion is dropped, because the flag is
            // already false then.
            if( IsImporting )
            {
                ImportProgressChanged?.Invoke( argFinishedSteps, argTotalSteps, argTotalProgress, argIsDefined );
            }
        }

        private void NotifyWorkerCompleted( object argSender, RunWorkerCompletedEventArgs argRunWorkerCompletedEventArgs )
        {
            // Cleared again here in case completion arrives without DoWork having reset it.
            IsImporting = false;
            
            ImportCompleted?.Invoke( argSender, argRunWorkerCompletedEventArgs );
        }
    }
}
