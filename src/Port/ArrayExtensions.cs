using System;

namespace Port {
	public static class ArrayExtensions
	{
		#region Array extensions
		/// <summary>
		/// Moves the array element at the specified old index to the specified new index.
		/// </summary>
		/// <param name="array">The array whose item to move.</param>
		/// <param name="oldIndex">The zero-based index where the item to move is located.</param>
		/// <param name="newIndex">The zero-based index where to move the item.</param>
		public static void ShiftElement<T>(this T[] array, int oldIndex, int newIndex) {
			if (oldIndex == newIndex)
				return;							// No-op
			// The element is saved first because the following copy overwrites its slot.
			T el = array[oldIndex];
			// Moving toward the front shifts the block [newIndex, oldIndex) up one slot. Moving
			// toward the back shifts (oldIndex, newIndex] down one slot. Either way the slot at
			// newIndex is left free for the saved element.
			if (newIndex < oldIndex)
				Array.Copy(array, newIndex, array, newIndex + 1, oldIndex - newIndex);
			else
				Array.Copy(array, oldIndex + 1, array, oldIndex, newIndex - oldIndex);
			array[newIndex] = el;
		}
		#endregion
	}
}
