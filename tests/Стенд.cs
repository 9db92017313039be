using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets a window made as Main makes it, in a fresh working folder (journal, routes,
/// items) and with no INI file at first, and may play the game server on the loopback, port 4000.
/// </summary>
public class Стенд : IDisposable
{
    internal static readonly Encoding Кодировка = Encoding.GetEncoding(1251);
    internal static readonly string ИниФайл = Application.StartupPath + "/Лидер.ini";
    internal Окно окно;
    TcpListener слушатель;
    internal TcpClient сервер;
    
    public Стенд()
    {
        File.Delete(ИниФайл);
        окно = Открыть();
    }
    
    /// <summary>
    /// Each window gets its own working folder, since its journal stays open.
    /// </summary>
    internal Окно Открыть()
    {
        Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "клиент-" + Guid.NewGuid())).FullName;
        Окно новое = new Окно();
        новое.Show();
        if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Application.DoEvents();
        return новое;
    }
    
    public void Dispose()
    {
        if (сервер != null) сервер.Close();
        if (слушатель != null) слушатель.Stop();
        foreach (Form форма in Application.OpenForms.Cast<Form>().ToList())
        {
            Application.RemoveMessageFilter((IMessageFilter)форма);
            форма.Dispose();
        }
    }
    
    internal ЭлементВывода Главная { get { return окно.Controls.OfType<ЭлементВывода>().First(); } }
    internal ЭлементВывода Чат { get { return окно.Controls.OfType<ЭлементВывода>().Last(); } }
    
    internal static T Поле<T>(object объект, string имя)
    {
        return (T)объект.GetType().GetField(имя, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(объект);
    }
    
    internal static List<Строка> Строки(ЭлементВывода элемент)
    {
        return Поле<List<Строка>>(элемент, "строки");
    }
    
    internal List<string> Текст(ЭлементВывода элемент)
    {
        return Строки(элемент).Select(с => с.ToString()).ToList();
    }
    
    /// <summary>
    /// A key as Windows delivers it: WM_KEYDOWN with the scan code in lParam, the modifiers held
    /// as Mono's X11 layer records them.
    /// </summary>
    internal bool Нажать(Клавиша клавиша, bool ctrl = false, bool shift = false)
    {
        Assembly winforms = typeof(Form).Assembly;
        object клавиатура = winforms.GetType("System.Windows.Forms.XplatUIX11").GetField("Keyboard", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        byte[] состояние = Поле<byte[]>(клавиатура, "key_state_table");
        состояние[0x11] = (byte)(ctrl ? 0x80 : 0);
        состояние[0x10] = (byte)(shift ? 0x80 : 0);
        try
        {
            Message m = Message.Create(окно.Handle, 256, IntPtr.Zero, new IntPtr(((int)клавиша << 16) | 1));
            return окно.PreFilterMessage(ref m);
        }
        finally
        {
            состояние[0x11] = состояние[0x10] = 0;
        }
    }
    
    internal static void Ждать(Func<bool> условие)
    {
        for (DateTime до = DateTime.Now.AddSeconds(10); !условие(); Thread.Sleep(10))
        {
            Assert.True(DateTime.Now < до, "не дождались");
            Application.DoEvents();
        }
    }
    
    /// <summary>
    /// Listens on port 4000, presses Ctrl+K and takes the client's connection.
    /// </summary>
    internal void Подключить()
    {
        слушатель = new TcpListener(IPAddress.Loopback, 4000);
        слушатель.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        слушатель.Start();
        Assert.True(Нажать(Клавиша.K, ctrl: true));
        сервер = слушатель.AcceptTcpClient();
        сервер.ReceiveTimeout = 5000;
    }
    
    internal void Послать(params byte[] байты)
    {
        сервер.GetStream().Write(байты, 0, байты.Length);
    }
    
    /// <summary>
    /// Text in code page 1251, where a character below 256 stands for its own byte.
    /// </summary>
    internal static byte[] Байты(string текст)
    {
        return текст.Select(с => с < 256 ? (byte)с : Кодировка.GetBytes(с.ToString())[0]).ToArray();
    }
    
    internal void Послать(string текст)
    {
        Послать(Байты(текст));
    }
    
    internal byte[] Принять(int сколько)
    {
        byte[] байты = new byte[сколько];
        for (int всего = 0; всего < сколько; )
            всего += сервер.GetStream().Read(байты, всего, сколько - всего);
        return байты;
    }
    
    /// <summary>
    /// The lines the client sent, as the server reads them: IAC IAC is one byte 255.
    /// </summary>
    internal List<string> Принято(int сколько)
    {
        List<string> строки = new List<string>();
        List<byte> строка = new List<byte>();
        while (строки.Count < сколько)
        {
            byte b = Принять(1)[0];
            if (b == 255) Принять(1);
            if (b == '\n')
            {
                строки.Add(Кодировка.GetString(строка.ToArray()).TrimEnd('\r'));
                строка.Clear();
            }
            else строка.Add(b);
        }
        return строки;
    }
    
    /// <summary>
    /// Hands the window lines as if the server had sent them.
    /// </summary>
    internal void Получить(params string[] строки)
    {
        окно.ОбработатьПолученныйТекст(строки.Select(с => new Строка(с)).ToArray());
    }
    
    internal static string Журнал()
    {
        using (FileStream поток = new FileStream("Журналы/" + DateTime.Now.ToString("yyyy-MM-dd") + ".txt", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        using (StreamReader чтение = new StreamReader(поток, Кодировка))
            return чтение.ReadToEnd();
    }
}
