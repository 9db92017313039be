/// <summary>
/// Pairs a character with an attribute byte whose high four bits hold the background color and low
/// four bits the foreground; the one-argument constructor uses 0x07, foreground 7 on background 0.
/// </summary>
struct Символ
{
    public char Значение;
    public byte Цвет;
    
    public byte ЦветФона
    {
        get
        {
            return (byte)(Цвет >> 4);
        }
    }
    
    public byte ЦветПереднегоПлана
    {
        get
        {
            return (byte)(Цвет & 15);
        }
    }

    public Символ(char значение)
    {
        Значение = значение;
        Цвет = 0x07;
    }
    
    public Символ(char значение, byte цвет)
    {
        Значение = значение;
        Цвет = цвет;
    }
    
    public Символ(char значение, byte цветПереднегоПлана, byte цветФона)
    {
        Значение = значение;
        цветПереднегоПлана &= 15;
        цветФона <<= 4;
        Цвет = (byte)(цветПереднегоПлана | цветФона);
    }
}
