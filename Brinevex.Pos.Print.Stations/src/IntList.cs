using System;

/// <summary>
/// Growable list of integers.
/// </summary>
internal class IntList
{
    private int[] items;
    private int count;

    /// <summary>
    /// Gets the number of items in the list.
    /// </summary>
    public int Count
    {
        get
        {
            return count;
        }
    }

    /// <summary>
    /// Gets the item at the specified index.
    /// </summary>
    public int this[int index]
    {
        get
        {
            return items[index];
        }
    }

    public IntList()
    {
        items = new int[16];
    }

    /// <summary>
    /// Adds a value and returns its index.
    /// </summary>
    public int Add(int value)
    {
        // Capacity starts at 16 and doubles when full, so the 17th Add grows the array to 32.
        if (count == items.Length)
        {
            int[] grown = new int[count * 2];
            Array.Copy(items, 0, grown, 0, count);
            items = grown;
        }

        items[count] = value;
        // Returns the new value's index, which is the count before the increment.
        return count++;
    }

    /// <summary>
    /// Copies the items to a new array.
    /// </summary>
    public int[] ToArray()
    {
        int[] result = new int[count];
        Array.Copy(items, 0, result, 0, count);
        return result;
    }
}
