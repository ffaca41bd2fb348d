using System.Text;

/// <summary>
/// A buff on a character: Values holds an amount per Stat.
/// </summary>
public class Buff
{
    public BuffType Type;
    public int[] Values = new int[0];
    public bool Infinite;

    // The buff's name and one line per stat it changes, as its icon's hint shows it.
    public override string ToString()
    {
        StringBuilder text = new StringBuilder(Type.ToString());
        for (int i = 0; i < Values.Length; i++)
            if (Values[i] != 0) text.Append($"\n{(Stat)i} {(Values[i] > 0 ? "+" : "")}{Values[i]}");
        if (!Infinite) text.Append("\nTemporary");
        return text.ToString();
    }
}
