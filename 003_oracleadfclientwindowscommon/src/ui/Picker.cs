/*
 * Shows a GenericPickerDialog over the given choices with the starting item preselected, and
 * reports the pick back through the ref parameter. The dialog is always disposed, even if showing
 * it throws.
 */
using System;
using System.Collections.Generic;
using oracle.adf.client.windows.common.res;

namespace oracle.adf.client.windows.common.ui
{
	/// <summary>
	/// Provides static convenience-methods for letting the user pick
	/// an item from a list.
	/// </summary>
	public static class Picker
	{
		/// <summary>
		/// Pops a dialog displaying a bunch of items, from which user
		/// can pick one item.
		/// </summary>
		/// <typeparam name="T">Type of the items.</typeparam>
		/// <param name="choices">List of items from which user can pick
		/// one</param>
		/// <param name="displayMember">Owning object's display member - used
		/// for display the item in the dialog</param>
		/// <param name="title">Dialog box caption</param>
		/// <param name="prompt">Instructional text to the user, that shows
		/// up above grid-view.</param>
		/// <param name="item">Ref param. Initially selected item; on return,
		/// the item that user picked.</param>
		/// <returns>Whether the user confirmed a choice, in response to
		/// the prompt.</returns>
		public static bool PickItem<T>(List<T> choices,
			 string displayMember, string title, string prompt, ref T item)
		{
			var dlg = new GenericPickerDialog<T>(choices, item);
			try
			{
				dlg.Title = title;
				// A null prompt falls back to the shared default prompt resource.
				dlg.Prompt = prompt ??
					CommonResources.PickerDefaultPrompt;
				dlg.AutoSortChoices = true;
				// Without a display member, the dialog keeps its own default display of items.
				if (displayMember != null)
				{
					dlg.SetDisplayMember(displayMember);
				}

				if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					item = dlg.SelectedItem;
					return true;
				}
				// Any result other than OK resets item to default(T), so a cancelled pick does not
				// keep the item that was passed in.
				item = default(T);
				return false;
			}
			finally
			{
				dlg.Dispose();
			}
		}
	}
}
