/*
 * Wraps one disposable object in a lock-guarded reference count and disposes it once the count
 * falls to zero. Callers get handles from GetObjectReferenceIPromiseToDispose: each handle adds
 * one count when created and removes it when disposed or finalized. The wrapper can also hold a
 * count of its own, which it gives up when it is disposed itself. Example: a wrapper holding its
 * own count (1) hands out two handles (3); disposing the wrapper leaves 2, and disposing both
 * handles reaches 0 and disposes the object.
 */
using System;
using GARTARO.ResharperAnnotations;

namespace ALLATO.Framework
{
    public class ReferenceCountedIDisposable<T> : Disposable where T : IDisposable
    {
        /// <summary>
        /// Set to default once disposed, so later handles get default(T) and freeing their count
        /// disposes nothing.
        /// </summary>
        private T m_object;
        [NotNull] private readonly object m_lock = new object();
        private long m_referenceCount;
        /// <summary>
        /// When true, the wrapper counts as a holder from construction until
        /// ReleaseUnmanagedResources; when false, the object lives only as long as handles exist.
        /// </summary>
        private readonly bool m_thisHasOneReference;

        public ReferenceCountedIDisposable(T argObj, bool argThisHasOneReference)
        {
            m_thisHasOneReference = argThisHasOneReference;

            m_object = argObj;

            if (m_thisHasOneReference)
            {
                AddReference();
            }
        }

        [NotNull]
        public ReferenceCountedReference GetObjectReferenceIPromiseToDispose()
        {
            // The handle constructor calls AddReference, which takes this same lock again; Monitor
            // locks are re-entrant, so this does not block.
            lock (m_lock)
            {
                return new ReferenceCountedReference(m_object, this);
            }
        }

        protected void AddReference()
        {
            lock (m_lock)
            {
                m_referenceCount++;
            }
        }

        protected void FreeReference()
        {
            lock (m_lock)
            {
                m_referenceCount--;
                // The null check stops a second disposal if the count climbs again after the
                // object has been cleared.
                if (m_referenceCount == 0 && m_object != null)
                {
                    m_object.Dispose();
                    m_object = default;
                }
            }
        }

        protected override void ReleaseUnmanagedResources()
        {
            try
            {
                if (m_thisHasOneReference)
                {
                    // Gives up only the count the constructor added, so handles still open keep
                    // the object alive.
                    FreeReference();
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged rather than rethrown so that the base cleanup below still
                // runs.
                Log.LogLine(Log.TraceLevel.Information, Log.TraceTag.Origin, "ReferenceCountedIDisposable can't be disposed: " + e);
            }

            base.ReleaseUnmanagedResources();
        }

        public class ReferenceCountedReference : IDisposable
        {
            private bool m_disposed;

            public T Object { get; private set; }

            /// <summary>
            /// Null when built without an owner; Dispose then only clears Object.
            /// </summary>
            private ReferenceCountedIDisposable<T> Owner { get; set; }

            public ReferenceCountedReference(T argObj, ReferenceCountedIDisposable<T> argOwner)
            {
                if (argOwner != null)
                {
                    Owner = argOwner;
                    Owner.AddReference();
                }

                Object = argObj;
            }

            ~ReferenceCountedReference()
            {
                // Also reached from the finalizer, so a handle that is never disposed still gives
                // up its count when collected.
                Dispose(false);
            }

            /// <summary>
            /// Implement IDisposable.
            /// Do not make this method virtual.
            /// A derived class should not be able to override this method.
            /// </summary>
            public void Dispose()
            {
                // Suppressing first means the finalizer will not run for a handle disposed
                // explicitly.
                GC.SuppressFinalize(this);
                Dispose(true);
            }

            /// <summary>
            /// Dispose() calls this method.
            /// </summary>
            /// <param name="argDisposing">because a method can't be overridden "final."</param>
            private void Dispose(bool argDisposing)
            {
                try
                {
                    // Be sure we have not already been disposed
                    if (!m_disposed)
                    {
                        // The m_disposed flag and clearing Owner make sure each handle frees its
                        // count at most once.
                        if (Owner != null)
                        {
                            Owner.FreeReference();
                            Owner = null;
                        }

                        Object = default;

                        m_disposed = true;
                    }
                }
                catch (Exception e)
                {
                    Log.LogLine(Log.TraceLevel.Information, Log.TraceTag.Origin, "ReferenceCountedReference can't be disposed: " + e);
                }
            }
        }
    }
}
