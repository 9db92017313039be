using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>
/// The telnet connection to the game server. Reading runs on a background thread through
/// Декомпрессор, and the lines it gives are raised by ПолучениеДанных on the thread that connected.
/// </summary>
class Соединение
{
    static readonly Encoding кодировка = Encoding.GetEncoding(1251);
    
    /// <summary>
    /// The console colour for each ANSI colour number: black, red, green, brown, blue, magenta,
    /// cyan, light grey.
    /// </summary>
    static readonly byte[] цветаAnsi = { 0, 4, 2, 6, 1, 5, 3, 7 };
    
    TcpClient tcpClient = null;
    NetworkStream networkStream = null;
    Декомпрессор декомпрессор = null;
    SynchronizationContext контекст = null;
    ulong размерОтправленныхДанных = 0;
    
    // What the reading thread has seen so far of a telnet command or an escape sequence, and the
    // colour that the next character takes.
    int telnet = 0;
    StringBuilder escape = null;
    byte цвет = 0x07;
    
    public event ДелегатСобытияПолучениеДанных ПолучениеДанных;
    
    public int ВерсияMccp { get { return декомпрессор == null ? 0 : декомпрессор.Версия; } }
    public ulong РазмерНесжатыхДанных { get { return декомпрессор == null ? 0 : декомпрессор.РазмерНесжатыхДанных; } }
    public ulong РазмерСжатыхДанных { get { return декомпрессор == null ? 0 : декомпрессор.РазмерСжатыхДанных; } }
    public ulong РазмерРаспакованныхДанных { get { return декомпрессор == null ? 0 : декомпрессор.РазмерРаспакованныхДанных; } }
    public ulong РазмерПолученныхДанных { get { return декомпрессор == null ? 0 : декомпрессор.РазмерПоступившихДанных; } }
    public ulong РазмерОтправленныхДанных { get { return размерОтправленныхДанных; } }
    public ulong РазмерПереданныхДанных { get { return РазмерПолученныхДанных + размерОтправленныхДанных; } }
    
    /// <summary>
    /// Connects, closing a connection that is still open first. The last two arguments are taken
    /// and not used; every caller passes null and 0.
    /// </summary>
    public void Установить(string хост, int порт, string прокси, int портПрокси)
    {
        Разорвать();
        контекст = SynchronizationContext.Current ?? new SynchronizationContext();
        try
        {
            tcpClient = new TcpClient(хост, порт);
        }
        catch (SocketException e)
        {
            ПередатьСтроки(new Строка[] { new Строка("#Нет соединения с " + хост + ":" + порт + ": " + e.Message) });
            return;
        }
        networkStream = tcpClient.GetStream();
        декомпрессор = new Декомпрессор(networkStream);
        размерОтправленныхДанных = 0;
        telnet = 0;
        escape = null;
        цвет = 0x07;
        Thread поток = new Thread(Читать);
        поток.IsBackground = true;
        поток.Start(декомпрессор);
    }
    
    public void Разорвать()
    {
        if (tcpClient != null)
        {
            tcpClient.Close();
        }
        tcpClient = null;
        networkStream = null;
    }
    
    /// <summary>
    /// Sends each string as a line in code page 1251. The byte 255 (я) is doubled, as telnet needs.
    /// </summary>
    public void Отправить(params string[] строки)
    {
        if (networkStream == null)
        {
            return;
        }
        List<byte> байты = new List<byte>();
        foreach (string строка in строки)
        {
            foreach (byte b in кодировка.GetBytes(строка + "\r\n"))
            {
                байты.Add(b);
                if (b == 255)
                {
                    байты.Add(b);
                }
            }
        }
        networkStream.Write(байты.ToArray(), 0, байты.Count);
        размерОтправленныхДанных += (ulong)байты.Count;
    }
    
    void Читать(object чтение)
    {
        byte[] буфер = new byte[4096];
        Декомпрессор поток = (Декомпрессор)чтение;
        try
        {
            int размер;
            while ((размер = поток.Read(буфер, 0, буфер.Length)) > 0)
            {
                контекст.Post(ПередатьСтроки, Разобрать(буфер, размер));
            }
        }
        // Разорвать closes the socket under a blocked read.
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        // A server that closed leaves the connection closed for Отправить too.
        контекст.Post(_ => { if (декомпрессор == поток) Разорвать(); }, null);
    }
    
    void ПередатьСтроки(object строки)
    {
        if (ПолучениеДанных != null && ((Строка[])строки).Length > 0)
        {
            ПолучениеДанных((Строка[])строки);
        }
    }
    
    /// <summary>
    /// Turns one read into lines: telnet commands are dropped (IAC IAC is the byte 255), ANSI
    /// colour codes set the colour, lines end at \n and \r is dropped. Text after the last line
    /// break is a line too. A command or a code cut by the end of a read goes on in the next.
    /// </summary>
    Строка[] Разобрать(byte[] буфер, int размер)
    {
        List<Строка> строки = new List<Строка>();
        Строка строка = new Строка();
        for (int n = 0; n < размер; n++)
        {
            byte b = буфер[n];
            if (telnet == 1 && b == 255)
            {
                // IAC IAC is the byte 255 itself, taken as text below.
                telnet = 0;
            }
            else if (telnet != 0 || b == 255)
            {
                telnet = Telnet(b);
                continue;
            }
            
            if (escape != null)
            {
                // ESC [ parameters and a final letter; only m, the colour, is used.
                if (escape.Length > 0 && b >= 64 && b <= 126)
                {
                    if (b == 'm')
                    {
                        Цвет(escape.ToString(1, escape.Length - 1));
                    }
                    escape = null;
                }
                else
                {
                    escape = escape.Length == 0 && b != '[' ? null : escape.Append((char)b);
                }
            }
            else if (b == 27)
            {
                escape = new StringBuilder();
            }
            else if (b == '\n')
            {
                строки.Add(строка);
                строка = new Строка();
            }
            else if (b != '\r')
            {
                строка.Add(new Символ(кодировка.GetChars(буфер, n, 1)[0], цвет));
            }
        }
        if (строка.Count > 0)
        {
            строки.Add(строка);
        }
        return строки.ToArray();
    }
    
    /// <summary>
    /// The telnet state after the byte b: 0 text, 1 after IAC, 2 before the option of WILL, WONT,
    /// DO or DONT, 3 inside a subnegotiation, 4 after IAC inside it.
    /// </summary>
    int Telnet(byte b)
    {
        switch (telnet)
        {
            case 0:  return 1;
            case 1:  return b == 250 ? 3 : b >= 251 ? 2 : 0;
            case 3:  return b == 255 ? 4 : 3;
            case 4:  return b == 240 ? 0 : 3;
            default: return 0;
        }
    }
    
    /// <summary>
    /// Applies the parameters of ESC[...m: 0 (or none) back to 0x07, 1 bright, 30 to 37 the
    /// foreground, 40 to 47 the background.
    /// </summary>
    void Цвет(string параметры)
    {
        foreach (string параметр in параметры.Split(';'))
        {
            int число;
            int.TryParse(параметр, out число);
            if (число == 0)
                цвет = 0x07;
            else if (число == 1)
                цвет |= 8;
            else if (число >= 30 && число <= 37)
                цвет = (byte)((цвет & 0xF8) | цветаAnsi[число - 30]);
            else if (число >= 40 && число <= 47)
                цвет = (byte)((цвет & 0x0F) | (цветаAnsi[число - 40] << 4));
        }
    }
}
