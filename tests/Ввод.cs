/*
 * Tests the input side. Enter in ЭлементВвода sends every typed line to the server and echoes it
 * in brackets in the main pane, and Up and Down walk the history of entries. Text handed to
 * Окно.ОбработатьВведенныйТекст may be rewritten by local commands before it is sent. Each test
 * connects to the loopback server from Стенд and reads what the client wrote with Принято.
 */
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

public class Ввод : Стенд
{
    /// <summary>
    /// Invokes a protected handler such as OnKeyPress by reflection, the way the control would run
    /// it on a real key.
    /// </summary>
    static void Вызвать(Control элемент, string метод, object аргумент)
    {
        элемент.GetType().GetMethod(метод, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(элемент, new[] { аргумент });
    }
    
    [Fact]
    public void EnterОтправляетКаждуюСтрокуИИсторияЛистается()
    {
        Подключить();
        ЭлементВвода ввод = окно.Controls.OfType<ЭлементВвода>().Single();
        // One entry holding two lines is sent as two separate server lines, and the box is emptied
        // afterwards.
        ввод.Text = "сев\r\nюг";
        Вызвать(ввод, "OnKeyPress", new KeyPressEventArgs('\r'));
        Assert.Equal(new[] { "сев", "юг" }, Принято(2));
        Assert.Equal("", ввод.Text);
        ввод.Text = "смотреть";
        Вызвать(ввод, "OnKeyPress", new KeyPressEventArgs('\r'));
        Assert.Equal(new[] { "смотреть" }, Принято(1));
        
        Вызвать(ввод, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Assert.Equal("смотреть", ввод.Text);
        // There are only two entries, yet three Ups still give the oldest one, so the history does
        // not wrap around.
        Вызвать(ввод, "OnKeyDown", new KeyEventArgs(Keys.Up));
        Вызвать(ввод, "OnKeyDown", new KeyEventArgs(Keys.Up));
        // The box may hold the line break as \r\n, so \r is removed before comparing.
        Assert.Equal("сев\nюг", ввод.Text.Replace("\r", ""));
        Вызвать(ввод, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Assert.Equal("смотреть", ввод.Text);
        // Down past the newest entry gives an empty box.
        Вызвать(ввод, "OnKeyDown", new KeyEventArgs(Keys.Down));
        Assert.Equal("", ввод.Text);
        Assert.Equal(new[] { "[сев]", "[юг]", "[смотреть]" }, Текст(Главная));
    }
    
    [Fact]
    public void МестныеКоманды()
    {
        Подключить();
        // The local command's argument loses its extra spaces, while the plain second line goes
        // out exactly as typed.
        окно.ОбработатьВведенныйТекст("вма  вася ", "  привет   всем ");
        Assert.Equal(new[] { "кол вид.маг вася", "  привет   всем " }, Принято(2));
        Assert.Equal(new[] { "[кол вид.маг вася]", "[  привет   всем ]" }, Текст(Главная));
        
        // The first пить prints a message and sends nothing. Once конт сумка is set, each use is
        // wrapped in a line before and a line after with сумка. The 2 from пища хлеб 2 is both the
        // count taken and the number of есть lines, which gives 12 lines in all.
        окно.ОбработатьВведенныйТекст("пить", "сосуд мех", "пить", "конт сумка", "пить", "пища хлеб 2", "есть", "р");
        Assert.Contains("#Сосуд не определен.", Текст(Главная));
        Assert.Equal(new[]
        {
            "пить мех", "пить мех",
            "взя мех сумка", "пить мех", "пить мех", "полож мех сумка",
            "взя 2 хлеб сумка", "есть хлеб", "есть хлеб", "полож все.хлеб сумка",
            "зачит возв ", "взя возв сумка",
        }, Принято(12));
        
        окно.ОбработатьВведенныйТекст("яя", "яя вася", "яя вася идти");
        Assert.Equal(new[] { "#Укажите цель и приказ.", "#Укажите приказ." }, Текст(Главная).Skip(11).Take(2));
        string[] приказ = Принято(3).ToArray();
        // The digit in the first line is not fixed, so the test reads it and expects the same
        // digit in the third line.
        Match число = Regex.Match(приказ[0], @"^гип вася (\d) идти$");
        Assert.True(число.Success);
        Assert.Equal(new[] { "беж", "шеп вася " + число.Groups[1].Value }, приказ.Skip(1));
        
        окно.ОбработатьВведенныйТекст("тест");
        Assert.Equal(new[] { "эмо : Тест связи." }, Принято(1));
        // The server's echo of the emote makes the client answer with the round trip in
        // milliseconds and print it as well.
        Получить("Вася : Тест связи.");
        Assert.Matches(@"^эмо : Пинг = \d+ мс\.$", Принято(1)[0]);
        Assert.Matches(@"^#Пинг = \d+ мс\.$", Текст(Главная).Last());
    }
}
