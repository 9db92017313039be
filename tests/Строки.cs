using System.Linq;
using Xunit;

public class Строки
{
    [Fact]
    public void ЗаменитьПервоеВхождениеЦветомНайденного()
    {
        Строка строка = new Строка("ab", 2);
        строка.AddRange(new Строка("cab", 5));
        // "bc" starts at index 1, so its 'b' has color 2, and all of "XYZ" gets color 2. The later
        // "ab" keeps color 5.
        Строка замена = строка.Заменить("bc", "XYZ");
        Assert.Equal("aXYZab", замена.ToString());
        Assert.Equal(new byte[] { 2, 2, 2, 2, 5, 5 }, замена.Select(с => с.Цвет));
        // When the pattern is absent, the text comes back unchanged.
        Assert.Equal("abcab", строка.Заменить("нет", "X").ToString());
    }
    
    [Fact]
    public void РазрезатьПоДлине()
    {
        Assert.Equal(new[] { "0123", "4567", "89" }, new Строка("0123456789").Разрезать(4).Select(с => с.ToString()));
        // A length that is an exact multiple of 4 gives no trailing empty piece.
        Assert.Equal(new[] { "0123", "4567" }, new Строка("01234567").Разрезать(4).Select(с => с.ToString()));
        // An empty string still gives one empty piece.
        Assert.Equal(new[] { "" }, new Строка("").Разрезать(4).Select(с => с.ToString()));
    }
}
