/*
 * Checks that keys pressed through Стенд.Нажать send the lines bound to them. A trigger number
 * with nothing defined prints a message, and keys with no binding return false.
 */
using System.Linq;
using Xunit;

public class Клавиши : Стенд
{
    [Fact]
    public void ГорячиеКлавиши()
    {
        Подключить();
        окно.ОбработатьВведенныйТекст("пд огл+см", "танк вася");
        Assert.True(Нажать(Клавиша.Num8));
        Assert.True(Нажать(Клавиша.Num8, ctrl: true));
        Assert.True(Нажать(Клавиша.Tab));
        Assert.True(Нажать(Клавиша.F1));
        Assert.True(Нажать(Клавиша.Escape));
        Assert.True(Нажать(Клавиша.Num0));
        Assert.True(Нажать(Клавиша.NumDiv));
        // A + splits the text into separate lines, so eight presses give the ten lines below.
        окно.ОбработатьВведенныйТекст("спам кол вид.маг+отд");
        Assert.True(Нажать(Клавиша.NumDiv));
        Assert.Equal(new[] { "n", "огл", "см", "гг ВАСЯ -> N", "сбросить", "пом", "зачит возв ", "взя все все.труп", "кол вид.маг", "отд" }, Принято(10));
        
        Assert.True(Нажать(Клавиша.D5, ctrl: true));
        Assert.Equal("#В этом месте триггер с таким номером не определен.", Текст(Главная).Last());
        // A key that is no hotkey is left to the input box.
        Assert.False(Нажать(Клавиша.K));
        Assert.False(Нажать(Клавиша.Home, ctrl: true));
    }
}
