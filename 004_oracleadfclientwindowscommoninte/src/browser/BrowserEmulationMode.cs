/*
 * Lists the emulation modes a process may run under. NotSet, zero, means no mode.
 */
namespace oracle.adf.client.windows.common_internal.browser
{
 /// <summary>
 /// Represents the mode that current process will run in
 /// </summary>
 enum BrowserEmulationMode
 {
  NotSet = 0,
  IE7 = 7000,
  IE8 = 8000,
  IE8Forced = 8888,
  IE9 = 9000,
  IE9Forced = 9999
 }
}
