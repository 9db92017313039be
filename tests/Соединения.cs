/*
 * Tests Соединение against a server played on the loopback. Covered are telnet negotiation of MCCP
 * 1 and 2, a compressed stream that starts or ends inside one write, ANSI colours, the инфо
 * counters, and disconnection by key and by the server. Декомпрессор is also tested on its own
 * with a small buffer.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using ICSharpCode.SharpZipLib.Zip.Compression.Streams;
using Xunit;

public class Соединения : Стенд
{
    /// <summary>
    /// Finish writes the end of the zlib stream, so the bytes taken afterwards are complete.
    /// </summary>
    static byte[] Сжать(string текст)
    {
        MemoryStream поток = new MemoryStream();
        DeflaterOutputStream сжатие = new DeflaterOutputStream(поток);
        byte[] байты = Байты(текст);
        сжатие.Write(байты, 0, байты.Length);
        сжатие.Finish();
        return поток.ToArray();
    }
    
    [Fact]
    public void ПодключениеMccp2ИнфоИРазрыв()
    {
        Подключить();
        Assert.Contains("****** Подключение: ", Журнал());
        // IAC WILL 86 (COMPRESS2) is answered with IAC DO 86.
        Послать(255, 251, 86);
        Assert.Equal(new byte[] { 255, 253, 86 }, Принять(3));
        
        окно.ОбработатьВведенныйТекст("смотреть я");
        Assert.Equal(new[] { "смотреть я" }, Принято(1));
        Assert.Contains("[смотреть я]", Журнал());
        
        // The start marker and the first compressed bytes in one write, as a real server sends them.
        const string текст = "\x1b[1;33mЗападные ворота\x1b[0m\r\nОбычный текст\r\n";
        // IAC SB 86 IAC SE starts compression, and every byte after it is zlib data.
        Послать(new byte[] { 255, 250, 86, 255, 240 }.Concat(Сжать(текст)).ToArray());
        Ждать(() => Текст(Главная).Contains("Обычный текст"));
        Строка заголовок = Строки(Главная).Single(с => с.ToString() == "Западные ворота");
        // In ESC[1;33m, 1 sets the bright bit 8 and 33 maps through цветаAnsi[3] to 6, giving 14.
        // ESC[0m then resets the next line to 7.
        Assert.All(заголовок, с => Assert.Equal(14, с.Цвет));
        Assert.All(Строки(Главная).Single(с => с.ToString() == "Обычный текст"), с => Assert.Equal(7, с.Цвет));
        Assert.Contains("#М0: звгд-шахты", Текст(Главная));
        Assert.Contains("Западные ворота" + System.Environment.NewLine + "#М0: звгд-шахты", Журнал());
        
        окно.ОбработатьВведенныйТекст("инфо");
        Assert.Equal(new[]
        {
            "[инфо]", "#Версия MCCP: 2.", "#Размер несжатых данных: 8 байт.", "#Размер сжатых данных: " + Сжать(текст).Length + " байт.",
            "#Размер распакованных данных: " + текст.Length + " байт.",
        }, Текст(Главная).SkipWhile(с => с != "[инфо]").Take(5));
        // Thirteen bytes: "смотреть я" is 10, я as byte 255 is doubled to make 11, and \r\n adds
        // 2.
        Assert.Contains("#Размер отправленных данных: 13 байт.", Текст(Главная));
        
        Assert.True(Нажать(Клавиша.J, ctrl: true));
        // A read of 0 shows that the client closed the connection.
        Assert.Equal(0, сервер.GetStream().Read(new byte[1], 0, 1));
    }
    
    [Fact]
    public void Mccp1ИНетСервера()
    {
        // Nothing listens yet, so the connection attempt fails and prints one line.
        Assert.True(Нажать(Клавиша.K, ctrl: true));
        Assert.StartsWith("#Нет соединения с localhost:4000", Текст(Главная).Single());
        Подключить();
        Послать(255, 251, 85);
        Assert.Equal(new byte[] { 255, 253, 85 }, Принять(3));
        // The compressed stream ends, and plain text follows it in the same write.
        Послать(new byte[] { 255, 250, 85, 251, 240 }.Concat(Сжать("Добро пожаловать!\r\n")).Concat(Байты("Сжатие выключено.\r\n")).ToArray());
        Ждать(() => Текст(Главная).Contains("Сжатие выключено."));
        // Skip(1) passes over the earlier no-connection message.
        Assert.Equal(new[] { "Добро пожаловать!", "Сжатие выключено." }, Текст(Главная).Skip(1));
        окно.ОбработатьВведенныйТекст("инфо");
        Assert.Contains("#Версия MCCP: 1.", Текст(Главная));
        Assert.Contains("#Размер сжатых данных: " + Сжать("Добро пожаловать!\r\n").Length + " байт.", Текст(Главная));
    }
    
    /// <summary>
    /// Read with a small buffer: the compressed stream spans several reads, and one read inflates to
    /// more than the output buffer holds.
    /// </summary>
    [Fact]
    public void ДекомпрессорМалымиЧастями()
    {
        // Port 0 lets the system choose a free port.
        TcpListener слушатель = new TcpListener(IPAddress.Loopback, 0);
        слушатель.Start();
        TcpClient клиент = new TcpClient("localhost", ((IPEndPoint)слушатель.LocalEndpoint).Port);
        сервер = слушатель.AcceptTcpClient();
        слушатель.Stop();
        string текст = new string(' ', 100000) + "конец";
        Послать(new byte[] { 255, 250, 86, 255, 240 }.Concat(Сжать(текст)).Concat(Байты("после")).ToArray());
        
        Декомпрессор декомпрессор = new Декомпрессор(клиент.GetStream());
        MemoryStream принято = new MemoryStream();
        byte[] буфер = new byte[64];
        // Read can return less than the buffer, so the loop runs until all 100005 bytes arrive.
        // The spaces compress to little but inflate to far more than 64 bytes.
        while (принято.Length < текст.Length + 5)
            принято.Write(буфер, 0, декомпрессор.Read(буфер, 0, буфер.Length));
        Assert.Equal(текст + "после", Кодировка.GetString(принято.ToArray()));
        // Only the zlib stream counts as compressed, not the marker or "после".
        Assert.Equal((ulong)Сжать(текст).Length, декомпрессор.РазмерСжатыхДанных);
        клиент.Close();
    }
    
    [Fact]
    public void БезСжатияКомандыTelnetПриглашениеИЗакрытиеСервером()
    {
        Подключить();
        // Байты maps characters below 256 to their own byte. So \xff\xfb\x01 and the SB…SE block
        // are dropped, and \xff\xff is byte 255, я.
        const string текст = "Яблоко \xff\xfb\x01и \xff\xfa\x18\x01\xff\xf0\xff\xff\x1b[32mзелень\r\n\x1b[41mПароль: ";
        Послать(текст);
        Ждать(() => Текст(Главная).Contains("Пароль: "));
        Assert.Equal(new[] { "Яблоко и я" + "зелень", "Пароль: " }, Текст(Главная));
        Assert.Equal(new byte[] { 7, 7, 7, 7, 7, 7, 7, 7, 7, 7, 2, 2, 2, 2, 2, 2 }, Строки(Главная)[0].Select(с => с.Цвет));
        // ESC[41m sets the background to цветаAnsi[1] = 4, shifted into the high nibble as 0x40.
        // The green 2 carries over the line break, giving 0x42.
        Assert.Equal(0x42, Строки(Главная)[1][0].Цвет);
        
        окно.ОбработатьВведенныйТекст("инфо");
        // Without compression the received size is текст.Length, one byte per character.
        Assert.Equal(new[] { "[инфо]", "#Сжатие отсутствует.", "#Размер полученных данных: " + текст.Length + " байт.", "#Размер отправленных данных: 0 байт.", "#Размер переданных данных: " + текст.Length + " байт." }, Текст(Главная).Skip(2));
        
        // Closing the server ends the reading thread, which posts Разорвать, so tcpClient becomes
        // null. Typed text is then only echoed.
        сервер.Close();
        object соединение = Поле<object>(окно, "соединение");
        Ждать(() => Поле<object>(соединение, "tcpClient") == null);
        окно.ОбработатьВведенныйТекст("смотреть");
        Assert.Equal("[смотреть]", Текст(Главная).Last());
    }
}
