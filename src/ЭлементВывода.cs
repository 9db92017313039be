using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Shows coloured lines in a monospace font on black, the newest at the bottom. Each line is cut to
/// the pane's width in characters when it is painted.
/// </summary>
class ЭлементВывода : Control
{
    /// <summary>
    /// The 16 console colours that the colour byte of Символ uses: 0 black, 1 blue, 2 green, 3 cyan,
    /// 4 red, 5 magenta, 6 brown, 7 light grey, and 8 to 15 their bright forms.
    /// </summary>
    static readonly Color[] цвета =
    {
        Color.FromArgb(0, 0, 0),       Color.FromArgb(0, 0, 128),     Color.FromArgb(0, 128, 0),     Color.FromArgb(0, 128, 128),
        Color.FromArgb(128, 0, 0),     Color.FromArgb(128, 0, 128),   Color.FromArgb(128, 128, 0),   Color.FromArgb(192, 192, 192),
        Color.FromArgb(128, 128, 128), Color.FromArgb(0, 0, 255),     Color.FromArgb(0, 255, 0),     Color.FromArgb(0, 255, 255),
        Color.FromArgb(255, 0, 0),     Color.FromArgb(255, 0, 255),   Color.FromArgb(255, 255, 0),   Color.FromArgb(255, 255, 255),
    };
    
    List<Строка> строки = new List<Строка>();
    
    /// <summary>
    /// How many screen rows the view is moved back from the newest one; 0 shows the newest line.
    /// </summary>
    int смещение = 0;
    
    public ЭлементВывода()
    {
        Font = new Font(FontFamily.GenericMonospace, 12);
        BackColor = Color.Black;
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
    }
    
    public void Добавить(params string[] строки)
    {
        foreach (string строка in строки)
        {
            this.строки.Add(new Строка(строка));
        }
        Invalidate();
    }
    
    public void Добавить(params Строка[] строки)
    {
        this.строки.AddRange(строки);
        Invalidate();
    }
    
    /// <summary>
    /// A negative number moves the view back to older lines, a positive one forward, never past
    /// either end of the text.
    /// </summary>
    public void Прокрутить(int количество)
    {
        int видимых = ВидимыхРядов();
        смещение = Math.Max(0, Math.Min(смещение - количество, Ряды(смещение - количество + видимых).Count - видимых));
        Invalidate();
    }
    
    Size РазмерСимвола()
    {
        return TextRenderer.MeasureText("W", Font, Size.Empty, TextFormatFlags.NoPadding);
    }
    
    int ВидимыхРядов()
    {
        return ClientSize.Height / РазмерСимвола().Height;
    }
    
    /// <summary>
    /// The lines cut to the pane's width, newest row first, from the newest line back until there
    /// are at least the rows asked for.
    /// </summary>
    List<Строка> Ряды(int сколько)
    {
        int ширина = Math.Max(1, ClientSize.Width / РазмерСимвола().Width);
        List<Строка> ряды = new List<Строка>();
        for (int i = строки.Count - 1; i >= 0 && ряды.Count < сколько; i--)
        {
            Строка[] куски = строки[i].Разрезать(ширина);
            Array.Reverse(куски);
            ряды.AddRange(куски);
        }
        return ряды;
    }
    
    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        Size размер = РазмерСимвола();
        List<Строка> ряды = Ряды(смещение + ВидимыхРядов() + 1);
        
        for (int i = смещение; i < ряды.Count; i++)
        {
            int y = ClientSize.Height - (i - смещение + 1) * размер.Height;
            for (int x = 0; x < ряды[i].Count; x++)
            {
                Символ символ = ряды[i][x];
                Rectangle место = new Rectangle(x * размер.Width, y, размер.Width, размер.Height);
                if (символ.ЦветФона != 0)
                {
                    using (SolidBrush кисть = new SolidBrush(цвета[символ.ЦветФона]))
                        e.Graphics.FillRectangle(кисть, место);
                }
                TextRenderer.DrawText(e.Graphics, символ.Значение.ToString(), Font, место, цвета[символ.ЦветПереднегоПлана], TextFormatFlags.NoPadding);
            }
        }
    }
}
