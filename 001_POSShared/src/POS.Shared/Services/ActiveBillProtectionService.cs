/*
 * Keeps a list of async callbacks. Register adds one and returns a handle whose Dispose removes it
 * once. ProtectActiveBillsAsync awaits each callback in registration order and runs over a copy of
 * the list, so a handler may unregister during the run.
 */
namespace POS.Shared.Services;

public sealed class ActiveBillProtectionService
{
    private readonly List<Func<Task>> _handlers = [];

    public IDisposable Register(Func<Task> protectActiveBill)
    {
        _handlers.Add(protectActiveBill);
        return new Registration(() => _handlers.Remove(protectActiveBill));
    }

    public async Task ProtectActiveBillsAsync()
    {
        foreach (var handler in _handlers.ToList())
        {
            await handler();
        }
    }

    private sealed class Registration(Action release) : IDisposable
    {
        private Action? _release = release;

        public void Dispose()
        {
            _release?.Invoke();
            _release = null;
        }
    }
}
