/*
 * Keeps one process-wide window handle, wrapped as an IWin32Window, that MsgUtils passes as the
 * owner of modal dialogs. SetWindow replaces it, ReleaseInstance clears it, and GetInstance reads
 * it. All three use one lock, so a reader sees either a whole instance or null.
 */
using System;
using System.Windows.Forms;

namespace oracle.adf.client.windows.common.ui
{
	/// <summary>
	/// This class wraps a handle for MessageDialog to use it for
	/// being displayed as modal-dialog. Represents a singleton.
	/// </summary>
	public class ParentWindow : IWin32Window
	{
		/// <summary>
		/// Stored exactly as given, with no check on the handle.
		/// </summary>
		private readonly IntPtr m_intPtr;
		private static readonly object s_lock = new object();
		private static ParentWindow s_instance = null;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="parentWindow">The primary window.</param>
		ParentWindow(IntPtr parentWindow)
		{
			m_intPtr = parentWindow;
		}

		/// <summary>
		/// Sets the singelton ParentWindow instance parentWindow
		/// </summary>
		/// <param name="parentWindow">The parent window.</param>
		public static void SetWindow(IntPtr parentWindow)
		{
			lock (s_lock)
			{
				// Each call builds a fresh instance, so the latest handle wins.
				s_instance = new ParentWindow(parentWindow);
			}
		}

		/// <summary>
		/// Releases the reference to <see cref="ParentWindow.GetInstance"/>.
		/// </summary>
		public static void ReleaseInstance()
		{
			lock (s_lock)
			{
				// After this, GetInstance returns null until SetWindow is called again.
				s_instance = null;
			}
		}

		/// <summary>
		/// Gets singleton instance of this class
		/// </summary>
		public static IWin32Window GetInstance
		{
			get
			{
				lock (s_lock)
				{
					// Taking the lock makes this read see the latest SetWindow or ReleaseInstance.
					return s_instance;
				}
			}
		}

		/// <summary>
		/// Gets handle to parentWindow
		/// </summary>
		public IntPtr Handle { get { return m_intPtr; } }
	}
}
