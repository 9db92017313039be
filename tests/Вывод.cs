/*
 * Tests the output side. The main pane echoes typed text, and PageUp and PageDown scroll it.
 * ЭлементВывода is also checked on its own: long lines wrap, scrolling stops at both ends, and
 * colours are drawn, checked on a rendered bitmap.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class Вывод : Стенд
{
    [Fact]
    public void ЭхоВГлавнойПанелиИPageUpЛистает()
    {
        окно.ОбработатьВведенныйТекст("прайм меч");
        Assert.Equal(new[] { "[прайм меч]" }, Текст(Главная));
        // Three hundred lines is more than the window shows, so PageUp has room to move.
        Получить(Enumerable.Range(0, 300).Select(н => "строка " + н).ToArray());
        
        Assert.True(Нажать(Клавиша.PageUp));
        Assert.Equal(10, Поле<int>(Главная, "смещение"));
        Assert.True(Нажать(Клавиша.PageDown));
        Assert.Equal(0, Поле<int>(Главная, "смещение"));
    }
    
    [Fact]
    public void ПереносПрокруткаИЦвета()
    {
        ЭлементВывода панель = new ЭлементВывода();
        Size символ = TextRenderer.MeasureText("W", панель.Font, Size.Empty, TextFormatFlags.NoPadding);
        // Ten and a half characters wide gives 10 columns by integer division, and the pane holds
        // four rows.
        панель.Size = new Size(символ.Width * 10 + символ.Width / 2, символ.Height * 4);
        // Twenty-five characters wrap into rows of 10, 10 and 5.
        панель.Добавить("0123456789ABCDEFGHIJ01234");
        // 14 is bright brown, drawn yellow. 0x17 is light grey 7 on blue, from the high nibble 1.
        панель.Добавить(new Строка("желтый", 14), new Строка("синий фон", 0x17));
        
        // Five rows (10, 10, 5 characters and the two short lines) in a view of four.
        панель.Прокрутить(-100);
        // Ряды(104) yields all 5 rows, so the offset is min(100, 5 - 4) = 1. The oldest row is
        // then at the top, and желтый is at the bottom.
        Assert.Equal(1, Поле<int>(панель, "смещение"));
        Bitmap картинка = new Bitmap(панель.Width, панель.Height);
        панель.DrawToBitmap(картинка, new Rectangle(Point.Empty, панель.Size));
        Assert.True(Есть(картинка, 0, Серый));
        Assert.False(Есть(картинка, 0, Желтый));
        Assert.True(Есть(картинка, 3, Желтый));
        
        // min(1 - 100, …) is negative, so the offset is clamped back to 0.
        панель.Прокрутить(100);
        Assert.Equal(0, Поле<int>(панель, "смещение"));
        панель.DrawToBitmap(картинка, new Rectangle(Point.Empty, панель.Size));
        Assert.Equal(Color.FromArgb(0, 0, 128), картинка.GetPixel(1, символ.Height * 3 + 1));
        // Against the blue background the smoothed grey glyph pixels gain blue, which Серый allows
        // with B >= G.
        Assert.True(Есть(картинка, 3, Серый));
    }
    
    // The glyphs are smoothed, so their pixels are shades of the colour, blended with the background.
    static bool Серый(Color ц) { return ц.R > 100 && ц.R == ц.G && ц.B >= ц.G; }
    static bool Желтый(Color ц) { return ц.R > 100 && ц.R == ц.G && ц.B == 0; }
    
    /// <summary>
    /// The bitmap is treated as four bands of equal height. Band 0 is the top row, and the check is
    /// true if any pixel in that band matches.
    /// </summary>
    static bool Есть(Bitmap картинка, int ряд, System.Func<Color, bool> цвет)
    {
        int высота = картинка.Height / 4;
        return Enumerable.Range(0, картинка.Width).Any(x => Enumerable.Range(ряд * высота, высота).Any(y => цвет(картинка.GetPixel(x, y))));
    }
}
