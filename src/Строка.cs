/*
 * A list of colored characters that converts to plain text and builds new lists by copying ranges,
 * replacing the first match of a text pattern, or cutting itself into fixed-width pieces. Each
 * operation returns a new list and leaves the original unchanged. Заменить searches the text from
 * ToString, so list indexes and text positions line up one to one.
 */
using System;
using System.Collections.Generic;
using System.Text;

class Строка : List<Символ>
{    
    public Строка()
    {
    }
    
    public Строка(string значение)
    {
        foreach (char букв in значение)
        {
            Add(new Символ(букв));
        }
    }
    
    public Строка(string значение, byte цвет)
    {
        foreach (char ч in значение)
        {
            Add(new Символ(ч, цвет));
        }
    }
    
    public override string ToString()
    {
        StringBuilder result = new StringBuilder();
        
        foreach (Символ ч in this)
        {
            result.Append(ч.Значение);
        }
        
        return result.ToString();
    }
    
    public Строка Копировать(int начало, int длина)
    {
        // A range ending exactly at Count is allowed, so a zero-length copy at the end returns an
        // empty list.
        if (начало < 0 || длина < 0 || начало + длина > Count)
        {
            throw new ArgumentOutOfRangeException();
        }
        
        Строка результат = new Строка();
        
        for (int i = начало; i < начало + длина; i++)
        {
            результат.Add(this[i]);
        }
        
        return результат;
    }
    
    public Строка Копировать(int начало)
    {
        return Копировать(начало, Count - начало);
    }
    
    public Строка Копировать()
    {
        return Копировать(0);
    }
    
    public Строка Заменить(string образец, string новоеЗначение)
    {
        string строка = ToString();
        int позиция = строка.IndexOf(образец, StringComparison.Ordinal);
        
        if (позиция == -1)
        {
            return Копировать(0);
        }
        else
        {
            Строка результат = new Строка();
            
            // The inserted text takes the color of the first matched character; replacing "ab" in
            // "xaby" colors the new text like 'a'.
            Символ символ = this[позиция];
            byte цвет = символ.Цвет;
            
            for (int i = 0; i < позиция; i++)
            {
                результат.Add(this[i]);
            }
            foreach (char ч in новоеЗначение)
            {
                результат.Add(new Символ(ч, цвет));
            }
            for (int i = позиция + образец.Length; i < строка.Length; i++)
            {
                результат.Add(this[i]);
            }
            
            return результат;
        }
    }
    
    public Строка[] Разрезать(int максДлина)
    {
        int количество = Count / максДлина;
        // Rounds up, and an empty list still yields one piece: 10 characters at width 4 give 2,
        // then 3 pieces, the last holding 2.
        if (количество * максДлина < Count || количество == 0)
        {
            количество++;
        }
        
        Строка[] результат = new Строка[количество];
        
        int i;
        for (i = 0; i < количество - 1; i++)
        {
            результат[i] = Копировать(i * максДлина, максДлина);
        }
        
        результат[i] = Копировать(i * максДлина);
        
        return результат;
    }
    
    public int Длина
    {
        get
        {
            return Count;
        }
    }
}
