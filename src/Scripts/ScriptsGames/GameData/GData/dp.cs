// A name paired with a value, used to tally things by name (e.g. floor entities per room).
public class dp<T1, T2>
{
    public T1 Name;
    public T2 Count;

    public dp(T1 name, T2 count)
    {
        Name = name;
        Count = count;
    }
}
