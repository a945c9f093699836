using System.Collections.Generic;

/// <summary>
/// A stack (last in, first out) from which any item can also be removed.
/// </summary>
public class ListStack<T>
{
    private List<T> _items;

    public ListStack()
    {
        _items = new List<T>();
    }

    public int Count { get { return _items.Count; } }

    public void Push(T item)
    {
        _items.Add(item);
    }

    public T Pop()
    {
        T item = Peek();
        _items.RemoveAt(_items.Count - 1);
        return item;
    }

    public T Peek()
    {
        if (_items.Count == 0)
            throw new System.InvalidOperationException("ListStack is empty");
        return _items[_items.Count - 1];
    }

    /// <summary>
    /// Removes the item nearest the top; false when it is not in the stack.
    /// </summary>
    public bool Remove(T item)
    {
        int index = _items.LastIndexOf(item);
        if (index < 0)
            return false;
        _items.RemoveAt(index);
        return true;
    }
}
