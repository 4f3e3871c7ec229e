namespace oracle.adf.client.windows.common_internal
{

    public interface IEventListener
    {
        void HookEvents();

        void UnhookEvents();
    }
}
