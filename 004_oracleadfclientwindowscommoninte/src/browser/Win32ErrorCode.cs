/*
 * Gives names to three numeric Win32 API error codes.
 */
namespace oracle.adf.client.windows.common_internal.browser
{
 /// <summary>
 /// Provides an enumeration of Win32 API error codes 
 /// </summary>
 enum Win32ErrorCode
 {
  ERROR_INVALID_PARAMETER = 87,
  ERROR_INSUFFICIENT_BUFFER = 122,
  ERROR_NO_MORE_ITEMS = 259
 }
}
