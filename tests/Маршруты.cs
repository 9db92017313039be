/*
 * Tests route recording. Movement messages from the server add direction letters to Маршрут, and
 * мс saves the route to a file under Маршруты. Home and End step back or forward once, or with
 * Shift run the rest of the way, while мр reverses, мо clears and мз loads. ПравилаМаршрута tests
 * Маршрут directly.
 */
using System.IO;
using System.Linq;
using Xunit;

public class Маршруты : Стенд
{
    /// <summary>
    /// Reads the window's private маршрут field.
    /// </summary>
    string Маршрут { get { return Поле<Маршрут>(окно, "маршрут").ToString(); } }
    
    [Fact]
    public void ЗаписьСохранениеИХодьбаПоМаршруту()
    {
        Подключить();
        Получить("Вы направили свой путь на север.", "Вы направили свой путь на север.", "Вы направили свой путь на восток.");
        Assert.Equal("nne", Маршрут);
        окно.ОбработатьВведенныйТекст("мс путь");
        Assert.Equal("nne", File.ReadAllText("Маршруты/путь.txt").Trim());
        
        // Home sends one step back (w), then Shift+Home sends the remaining two (s, s).
        Assert.True(Нажать(Клавиша.Home));
        Assert.True(Нажать(Клавиша.Home, shift: true));
        Assert.Equal(new[] { "w", "s", "s" }, Принято(3));
        // The moves made while walking come back as the same messages, yet the route is still nne
        // at 538, so they do not add steps.
        Получить("Вы направили свой путь на запад.", "Вы направили свой путь на юг.", "Вы направили свой путь на юг.");
        Assert.True(Нажать(Клавиша.End));
        Assert.True(Нажать(Клавиша.End, shift: true));
        Assert.Equal(new[] { "n", "n", "e" }, Принято(3));
        Получить("Вы направили свой путь на север.", "Вы направили свой путь на север.", "Вы направили свой путь на восток.");
        Assert.Equal("nne", Маршрут);
        
        окно.ОбработатьВведенныйТекст("мр");
        Assert.Equal("wss", Маршрут);
        окно.ОбработатьВведенныйТекст("мо");
        Assert.Equal("", Маршрут);
        // On the cleared route End sends nothing, as 549 shows.
        Assert.True(Нажать(Клавиша.End));
        окно.ОбработатьВведенныйТекст("мз путь");
        Assert.Equal("#Маршрут путь загружен (длина = 3).", Текст(Главная).Last());
        Assert.True(Нажать(Клавиша.End));
        // The End on the cleared route sent nothing.
        Assert.Equal(new[] { "n" }, Принято(1));
    }
    
    [Fact]
    public void ПравилаМаршрута()
    {
        Маршрут маршрут = new Маршрут();
        маршрут.Идти(Направление.Север);
        маршрут.Идти(Направление.Север);
        маршрут.Идти(Направление.Восток);
        // From the end of the route, a step back is the reverse of the last step.
        Assert.Equal("w", маршрут.ИдтиНазад());
        // Walking on from the middle drops the steps after it.
        маршрут.Идти(Направление.Верх);
        Assert.Equal("nnu", маршрут.ToString());
        // Running back reverses every step, newest first, and leaves the position at the start,
        // where another step back gives "".
        Assert.Equal(new[] { "d", "s", "s" }, маршрут.БежатьНазад());
        Assert.Equal("", маршрут.ИдтиНазад());
        Assert.Equal(new[] { "n", "n", "u" }, маршрут.БежатьВперед());
        Assert.Equal("", маршрут.ИдтиВперед());
        Assert.Equal("dss", маршрут.Реверсировать().ToString());
        Assert.Equal("d", маршрут.Реверсировать().ИдтиВперед());
        
        маршрут.Сохранить("м");
        Assert.Equal("nnu", global::Маршрут.Загрузить("м").ToString());
        File.WriteAllText("Маршруты/с ошибками.txt", "nxw?d\nee\n");
        // Only the first line is read, and characters that are no direction are skipped: nxw?d
        // keeps n, w and d, and ee is ignored.
        Assert.Equal("nwd", global::Маршрут.Загрузить("с ошибками").ToString());
        // A missing file gives an empty route, not an exception.
        Assert.Equal(0, global::Маршрут.Загрузить("нет такого").Длина);
    }
}
