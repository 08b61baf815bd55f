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

        public async void SetCurrent(FieldDeviceContext context)
        {
            if (!await _semaphore.WaitAsync(_timeout))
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
