/*
 * A base class that gives services the standard dispose pattern, with OnDisposing as the hook
 * subclasses override to release resources. The hook runs only on the first Dispose() call,
 * because _disposed is set afterwards.
 */
using System;

namespace Brinevex.Pos.Facade.Services
{
    public abstract class ServiceBase : IDisposable
    {
        private bool _disposed = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    this.OnDisposing();
                }
            }

            _disposed = true;
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void OnDisposing()
        {

        }
    }
}
