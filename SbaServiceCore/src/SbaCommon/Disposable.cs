using System;
using System.Threading;

namespace SbaCommon
{
    /// <summary>
    /// Base of classes that free their resources in DisposeManaged. Dispose runs it once, also
    /// when called from several threads.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) == 1)
                return;

            DisposeManaged();
        }

        public virtual void DisposeManaged()
        {
        }
    }
}
