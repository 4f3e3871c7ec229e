namespace oracle.adf.client.windows.common_internal
{
 /// <summary>
 /// Interface to provide global WinForms event hooking and unhooking logic
 /// <seealso cref="GlobalEventRouter"/>
 /// </summary>
 public interface IEventListener
 {
  /// <summary>
  /// Method to hook up events to be monitored
  /// </summary>
  void HookEvents();
  
  /// <summary>
  /// Method to unhook events being monitored
  /// </summary>
  void UnhookEvents();
 }
}
