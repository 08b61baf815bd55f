/*
 * Keeps one shared FieldDeviceContext, starting from a fresh default instance, which callers
 * replace through SetCurrent and read through GetCurrent. Writers are serialized by a one-slot
 * semaphore, while readers take no lock.
 */
namespace Ellera.FieldComponentLibrary.ExecutionContext
{
    using global::Ellera.FieldComponentLibrary.Abstractions.ExecutionContext;
    using global::Ellera.FieldComponentLibrary.Abstractions.Interfaces;

    public class FieldDeviceExecutionContext : IFieldDeviceExecutionContext
    {
        private FieldDeviceContext CurrentContext { get; set; }
        private readonly SemaphoreSlim _semaphore = new(1, 1);
        private readonly TimeSpan _timeout = TimeSpan.FromSeconds(30);
        public FieldDeviceExecutionContext()
        {
            CurrentContext = new FieldDeviceContext();
        }

        public void SetCurrent(FieldDeviceContext context)
        {
            // Waits at most 30 seconds for the semaphore. On timeout the method returns without
            // error and the previous context stays current.
            if (!_semaphore.Wait(_timeout))
            {
                return;
            }
            try
            {
                CurrentContext = context;
            }
            finally
            {
                _semaphore.Release();
            }
        }

        public FieldDeviceContext GetCurrent()
        {
            return CurrentContext;
        }
    }
}
