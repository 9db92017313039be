using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.InteropServices;


class Окно : Form, IMessageFilter
{
    /// <summary>
    /// Win32 ids for WM_KEYDOWN and WM_SYSKEYDOWN. Windows sends the second one while Alt is held,
    /// so both must be checked for Alt combinations to reach the key handler.
    /// </summary>
    private const int wmKeyDown = 256;
    private const int wmSysKeyDown = 260;
    /// <summary>
    /// INI section that holds every setting this window reads in the constructor and writes back
    /// when a command changes it.
    /// </summary>
    private const string секция = "Переменные";

    /// <summary>
    /// kernel32 INI writer. It is called right after each setting command, so a change is on disk
    /// before the next line is handled. Its return value is ignored.
    /// </summary>
    [DllImport("kernel32.dll")]
    static extern bool WritePrivateProfileString(string section, string key, string value, string file);

    /// <summary>
    /// kernel32 INI reader. When the key or the file is missing it copies defaultValue into the
    /// buffer. It copies at most maxValueLen minus one characters, so with the 100-character
    /// buffers used here a longer stored value comes back cut short.
    /// </summary>
    [DllImport("kernel32.dll")]
    static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int maxValueLen, string file);

    /// <summary>
    /// Path of the settings file, next to the executable and computed once when the type loads.
    /// Windows file APIs accept the forward slash as a separator.
    /// </summary>
    private static readonly string iniФайл = Application.StartupPath + "/Лидер.ini";

    /// <summary>
    /// Message-filter hook registered in the constructor. It sees messages from the application's
    /// queue before they are dispatched, and returning true swallows a message, so a key the
    /// handler claims never reaches the input box.
    /// </summary>
    public bool PreFilterMessage(ref Message m)
    {
        // Only keystrokes aimed at the form or the input box are examined. Keys for the output
        // panes or other windows pass through unchanged.
        if
        (
            m.HWnd != Handle &&
            m.HWnd != элементВвода.Handle
        )
        {
            return false;
        }

        // Every message other than the two key-down kinds is passed on for normal processing.
        if
        (
            m.Msg != wmKeyDown &&
            m.Msg != wmSysKeyDown
        )
        {
            return false;
        }

        uint кодКлавиши;

        bool ctrl;
        bool alt;
        bool shift;

        // In a key message's lParam, bits 16–23 hold the scan code and bit 24 the extended-key
        // flag. Shifting right by 16 and masking with 511 (nine bits) keeps both, so a numpad key
        // and the gray key with the same scan code give different values. Example: lParam
        // 0x01480001 becomes 0x0148 after the shift and stays 0x148 after the mask.
        кодКлавиши = (uint) (int) m.LParam;
        кодКлавиши >>= 16;
        кодКлавиши &= 511;

        // Modifiers come from Control.ModifierKeys, the live keyboard state when the filter runs,
        // not from the message itself.
        ctrl = (ModifierKeys & Keys.Control) == Keys.Control;
        alt = (ModifierKeys & Keys.Alt) == Keys.Alt;
        shift = (ModifierKeys & Keys.Shift) == Keys.Shift;

        // The handler's result decides whether the keystroke is consumed (true) or passed on to
        // the focused control (false).
        return
            ОбработатьНажатиеКлавиши
            (
                (Клавиша) кодКлавиши,
                ctrl,
                alt,
                shift
            );
    }

    /// <summary>
    /// Main pane, docked to fill the window. Echoed commands, status lines starting with # and
    /// received game text all end up here.
    /// </summary>
    private ЭлементВывода элементВывода = new ЭлементВывода();
    /// <summary>
    /// Splitter controls. They get a parent in the constructor but no docking there.
    /// </summary>
    private Разделитель разделитель = new Разделитель();
    /// <summary>
    /// Input box. Its Ввод event hands typed lines to ОбработатьВведенныйТекст.
    /// </summary>
    private ЭлементВвода элементВвода = new ЭлементВвода();
    /// <summary>
    /// Network connection. ПолучениеДанных delivers received lines, Отправить sends a batch of
    /// commands, and it also keeps the byte counters shown by "инфо".
    /// </summary>
    private Соединение соединение = new Соединение();
    private Разделитель разделитель2 = new Разделитель();
    /// <summary>
    /// Lower pane for chat. Received lines that match chat phrases are copied here and still appear
    /// in the main pane.
    /// </summary>
    private ЭлементВывода элементВывода2 = new ЭлементВывода();
    /// <summary>
    /// Current route. "мз", "м&lt;digit&gt;" and "мр" replace it, "мо" clears it, confirmed manual
    /// moves extend it, and Home/End walk it.
    /// </summary>
    private Маршрут маршрут = new Маршрут();
    /// <summary>
    /// Log. Each batch of lines added to the main pane is written here first.
    /// </summary>
    private Журнал журнал = new Журнал();
    /// <summary>
    /// Open file while an item description is being captured. Non-null means capture mode: every
    /// received line is written to the file until an empty line closes it and sets this back to
    /// null.
    /// </summary>
    private StreamWriter познаваемыйПредмет = null;
    /// <summary>
    /// Name placed in the Ctrl+numpad group messages. Defaults to ТАНК and is stored upper-cased.
    /// </summary>
    private string танк = "ТАНК";
    /// <summary>
    /// Extra commands appended to every numpad move. Stored with a leading '+', so splitting the
    /// joined string on '+' gives the move first. Example: "пд см" stores "+см", and Num8 then
    /// sends "n+см", which splits into "n" and "см".
    /// </summary>
    private string приДвижении = "";
    /// <summary>
    /// Number of route moves sent by the client whose "Вы направили свой путь" confirmations must
    /// not be recorded into the route a second time.
    /// </summary>
    private int пропуститьПеремещения = 0;
    /// <summary>
    /// Environment.TickCount at the moment "тест" was sent. Zero means no ping reply is expected.
    /// </summary>
    private int предыдущееВремя = 0;
    /// <summary>
    /// When true, the experience message triggers taking everything from all corpses. Saved as "1"
    /// or "0".
    /// </summary>
    private bool автолут = true;
    /// <summary>
    /// Random source for the single digit 0–9 used by "яя".
    /// </summary>
    private Random гсч = new Random();
    /// <summary>
    /// Route names offered at the current location, refilled when a known location line arrives.
    /// The command "м&lt;digit&gt;" picks one by index.
    /// </summary>
    private List<string> маршруты = new List<string>();
    /// <summary>
    /// Item names for the main-hand weapon, off-hand item, two-handed weapon, container, drinking
    /// vessel, food and the spam macro. An empty string means "not set", and commands that use an
    /// item skip it then.
    /// </summary>
    private string прайм = "";
    private string офф = "";
    private string двуруч = "";
    private string контейнер = "";
    private string сосуд = "";
    private string пища = "";
    private string спам = "";
    /// <summary>
    /// Number of food items taken and eaten by "есть". It is set together with the food name and
    /// falls back to 1 when it cannot be parsed.
    /// </summary>
    private int количествоПищи = 1;
    /// <summary>
    /// Macros for Ctrl+0 to Ctrl+9, each a '+'-separated list of commands. Received location and
    /// NPC lines rebuild or extend this list, and each change is announced with its index.
    /// </summary>
    private List<string> быстрыеТриггеры = new List<string>();

    public Окно()
    {
        Text = "Лидер 1.30 [Конструктор 0.90]";
        WindowState = FormWindowState.Maximized;
        элементВывода.Parent = this;
        элементВывода.Dock = DockStyle.Fill;
        разделитель.Parent = this;
        элементВвода.Parent = this;
        разделитель2.Parent = this;
        // The lower pane starts as tall as the input box. Its size is set before it is added to
        // the form.
        элементВывода2.Dock = DockStyle.Bottom;
        элементВывода2.Height = элементВвода.Height;
        элементВывода2.Parent = this;
        // From here on, typed lines and received data run through the two handlers below.
        элементВвода.Ввод += ОбработатьВведенныйТекст;
        соединение.ПолучениеДанных += ОбработатьПолученныйТекст;
        // Registers PreFilterMessage for the whole application thread's message queue.
        Application.AddMessageFilter(this);

        StringBuilder значение;

        // Each setting is read into a fresh 100-character buffer, and the default applies when the
        // key is missing.
        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Танк", "ТАНК", значение, значение.Capacity, iniФайл);
        танк = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "ПриДвижении", "", значение, значение.Capacity, iniФайл);
        приДвижении = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Автолут", "1", значение, значение.Capacity, iniФайл);

        string s = значение.ToString();

        // Only a first character of '1' turns autoloot on. An empty value or any other text turns
        // it off. Examples: "10" gives true; "0" or "да" gives false. The default "1" keeps it on
        // when the file has no such key.
        if (s.Length > 0 && s[0] == '1')
        {
            автолут = true;
        }
        else
        {
            автолут = false;
        }

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Прайм", "", значение, значение.Capacity, iniФайл);
        прайм = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Офф", "", значение, значение.Capacity, iniФайл);
        офф = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Двуруч", "", значение, значение.Capacity, iniФайл);
        двуруч = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Контейнер", "", значение, значение.Capacity, iniФайл);
        контейнер = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Сосуд", "", значение, значение.Capacity, iniФайл);
        сосуд = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Пища", "", значение, значение.Capacity, iniФайл);
        пища = значение.ToString();

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "Спам", "", значение, значение.Capacity, iniФайл);
        спам = значение.ToString();

        string sz;

        значение = new StringBuilder(100);
        GetPrivateProfileString(секция, "КоличествоПищи", "1", значение, значение.Capacity, iniФайл);
        sz = значение.ToString();

        // Any integer string parses, including zero or a negative number; with those "есть" sends
        // no eat commands. Text or an empty value falls back to 1.
        try
        {
            количествоПищи = int.Parse(sz);
        }
        catch
        {
            количествоПищи = 1;
        }
    }

    /// <summary>
    /// Handles one or more command lines from the input box, the key handler or a macro. Each line
    /// is normalized, split into its first word and the rest, and compared against a chain of
    /// aliases. The first matching branch adds status or echo lines to вывод and game commands to
    /// ввод. After all lines are processed, the echo is logged and shown once and every command
    /// goes out in a single Отправить call, so a macro's commands stay in order.
    /// </summary>
    virtual public void ОбработатьВведенныйТекст(params string[] строки)
    {
        List<string> вывод;
        List<string> ввод;

        вывод = new List<string>();
        ввод = new List<string>();

        string sx;
        string s1;
        string s2;
        int i1;
        string[] sy;

        foreach (string s in строки)
        {
            // Trim, then collapse runs of spaces. The loop is needed because one Replace pass only
            // halves a run. Example: three spaces become two after the first pass and one after
            // the second.
            sx = s.Trim();

            while (sx.IndexOf("  ") != -1)
            {
                sx = sx.Replace("  ", " ");
            }

            s1 = "";

            // Splits at the first space: "вма цель" gives "вма" as the command word and "цель" as
            // the rest. A line with no space leaves the rest empty.
            i1 = sx.IndexOf(' ');

            if (i1 != -1)
            {
                s1 = sx.Substring(i1 + 1);
                sx = sx.Remove(i1);
            }

            // Splitting an empty rest gives a one-element array holding an empty string. That is
            // why a bare "пища" clears the food name rather than skipping the assignment.
            sy = s1.Split(' ');

            // Command words are matched exactly and with case, except for the "м<digit>" form
            // further down.
            if (sx == "мс")
            {
                if (s1 == "")
                {
                    вывод.Add("#Укажите имя маршрута.");
                }
                else
                {
                    // Saves the current route under the given name; storage is up to
                    // Маршрут.Сохранить.
                    маршрут.Сохранить(s1);
                    вывод.Add("#Маршрут " + s1 + " сохранен.");
                }
            }
            else if (sx == "танк")
            {
                // With no argument the tank name goes back to the default. Otherwise it is
                // upper-cased, and it is saved either way.
                if (s1 == "")
                {
                    танк = "ТАНК";
                }
                else
                {
                    танк = s1.ToUpper();
                }
                вывод.Add("#Танк теперь - " + танк + ".");
                WritePrivateProfileString(секция, "Танк", танк, iniФайл);
            }
            else if (sx == "пить")
            {
                // With a container set, the vessel is taken out, drunk from twice and put back.
                // Without a container only the two drink commands are sent.
                if (сосуд == "")
                {
                    вывод.Add("#Сосуд не определен.");
                }
                else
                {
                    s1 = "взя " + сосуд + " " + контейнер;
                    s2 = "пить " + сосуд;

                    вывод.Add("[пить]");

                    if (контейнер != "")
                    {
                        ввод.Add(s1);
                    }

                    ввод.Add(s2);
                    ввод.Add(s2);

                    if (контейнер != "")
                    {
                        ввод.Add("полож " + сосуд + " " + контейнер);
                    }
                }
            }
            else if (sx == "есть")
            {
                // Example: food "хлеб", count 2, container "мешок" sends "взя 2 хлеб мешок", "есть
                // хлеб" twice, then "полож все.хлеб мешок". Without a container only the eat
                // commands are sent.
                if (пища == "")
                {
                    вывод.Add("#Пища не определена.");
                }
                else
                {
                    s1 = "взя " + количествоПищи + " " + пища + " " + контейнер;
                    s2 = "есть " + пища;

                    вывод.Add("[есть]");

                    if (контейнер != "")
                    {
                        ввод.Add(s1);
                    }

                    for (i1 = 0; i1 < количествоПищи; i1++)
                    {
                        ввод.Add(s2);
                    }

                    if (контейнер != "")
                    {
                        ввод.Add("полож все." + пища + " " + контейнер);
                    }
                }
            }
            else if (sx == "моли")
            {
                // Sends rest and relax commands and the prayer line, then re-equips each weapon
                // that is set, in the order main, off-hand, two-handed, and ends with the closing
                // command.
                s1 = "отд";
                s2 = "рассл";

                string s3 = "моли Дисбаду";
                string s4 = "воор " + прайм;
                string s5 = "держ " + офф;
                string s6 = "двур " + двуруч;
                string s7 = "насто";

                вывод.Add("[моли]");

                ввод.Add(s1);
                ввод.Add(s2);
                ввод.Add(s3);

                if (прайм != "")
                {
                    ввод.Add(s4);
                }

                if (офф != "")
                {
                    ввод.Add(s5);
                }

                if (двуруч != "")
                {
                    ввод.Add(s6);
                }

                ввод.Add(s7);
            }
            else if (sx == "прайм")
            {
                // The setting commands below echo the raw line, store the rest verbatim and save
                // it. A bare command word therefore clears that setting.
                вывод.Add("[" + s + "]");
                прайм = s1;
                WritePrivateProfileString(секция, "Прайм", прайм, iniФайл);
            }
            else if (sx == "офф")
            {
                вывод.Add("[" + s + "]");
                офф = s1;
                WritePrivateProfileString(секция, "Офф", офф, iniФайл);
            }
            else if (sx == "двуруч")
            {
                вывод.Add("[" + s + "]");
                двуруч = s1;
                WritePrivateProfileString(секция, "Двуруч", двуруч, iniФайл);
            }
            else if (sx == "конт")
            {
                вывод.Add("[" + s + "]");
                контейнер = s1;
                WritePrivateProfileString(секция, "Контейнер", контейнер, iniФайл);
            }
            else if (sx == "спам")
            {
                вывод.Add("[" + s + "]");
                спам = s1;
                WritePrivateProfileString(секция, "Спам", спам, iniФайл);
            }
            else if (sx == "сосуд")
            {
                вывод.Add("[" + s + "]");
                сосуд = s1;
                WritePrivateProfileString(секция, "Сосуд", сосуд, iniФайл);
            }
            else if (sx == "пища")
            {
                вывод.Add("[" + s + "]");
                // The first word is the food name and the optional second word is the count. A
                // count that cannot be parsed, or no count at all, gives 1. Both values are saved.
                if (sy.Length > 0)
                {
                    пища = sy[0];
                }
                else
                {
                    пища = "";
                }
                if (sy.Length > 1)
                {
                    try
                    {
                        количествоПищи = int.Parse(sy[1]);
                    }
                    catch
                    {
                        количествоПищи = 1;
                    }
                }
                else
                {
                    количествоПищи = 1;
                }
                WritePrivateProfileString(секция, "Пища", пища, iniФайл);
                WritePrivateProfileString(секция, "КоличествоПищи", количествоПищи.ToString(), iniФайл);
            }
            else if (sx == "мр")
            {
                // Реверсировать returns a new route object, which replaces the current one.
                маршрут = маршрут.Реверсировать();
                вывод.Add("#Маршрут реверсирован.");
            }
            else if (sx == "пд")
            {
                // A bare "пд" clears the extra commands. Otherwise the rest is stored after a '+'
                // so the numpad handlers can append it to the move and split on '+'.
                if (s1 == "")
                {
                    вывод.Add("#При движении теперь ничего особенного не выполняется.");
                    приДвижении = "";
                    WritePrivateProfileString(секция, "ПриДвижении", приДвижении, iniФайл);
                }
                else
                {
                    приДвижении = "+" + s1;
                    вывод.Add("#При каждом перемещении теперь выполняется: " + s1 + ".");
                    WritePrivateProfileString(секция, "ПриДвижении", приДвижении, iniФайл);
                }
            }
            else if (sx == "мз")
            {
                if (s1 == "")
                {
                    вывод.Add("#Укажите имя маршрута.");
                }
                else
                {
                    // The loaded route replaces the current one, and its length is reported to
                    // confirm the load.
                    маршрут = Маршрут.Загрузить(s1);
                    вывод.Add("#Маршрут " + s1 + " загружен (длина = " + маршрут.Длина + ").");
                }
            }
            else if (sx == "мо")
            {
                маршрут.Очистить();
                вывод.Add("#Маршрут очищен.");
            }
            else if (sx == "вма")
            {
                // The spell aliases below put a fixed "кол <spell>" prefix before the rest, which
                // is usually a target. The echo is trimmed but the command is not. Example: a bare
                // "вма" sends "кол вид.маг " with a trailing space and echoes "[кол вид.маг]".
                s1 = "кол вид.маг " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "вне")
            {
                s1 = "кол вид.нев " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "защ")
            {
                s1 = "кол защит " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "мпо")
            {
                s1 = "кол мал.пои " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "мор")
            {
                s1 = "кол моро " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "чч")
            {
                s1 = "прик все " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "нев")
            {
                s1 = "кол невид " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "б")
            {
                вывод.Add("[беж]");

                ввод.Add("беж");
            }
            else if (sx == "яя")
            {
                // Needs a target and an order. Example: "яя цель бей" with a random digit of 7
                // sends "гип цель 7 бей", then "беж", then "шеп цель 7", echoing the same three
                // lines.
                if (s1 == "")
                {
                    вывод.Add("#Укажите цель и приказ.");
                }
                else
                {
                    i1 = s1.IndexOf(' ');

                    if (i1 == -1)
                    {
                        вывод.Add("#Укажите приказ.");
                    }
                    else
                    {
                        s2 = s1.Substring(i1 + 1);
                        s1 = s1.Remove(i1);

                        // Random.Next(10) returns 0 to 9, so the code is always a single digit.
                        string число = гсч.Next(10).ToString();
                        string s3;
                        string s4;

                        s3 = "гип " + s1 + " " + число + " " + s2;
                        s4 = "шеп " + s1 + " " + число;

                        ввод.Add(s3);
                        ввод.Add("беж");
                        ввод.Add(s4);

                        вывод.Add("[" + s3 + "]");
                        вывод.Add("[беж]");
                        вывод.Add("[" + s4 + "]");
                    }
                }
            }
            else if (sx == "поз")
            {
                s1 = "кол позн " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "р")
            {
                // Escape also maps here. When a container is set, an extra command takes the
                // "возв" item from that container.
                s1 = "зачит возв " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);

                if (контейнер != "")
                {
                    вывод.Add("[взя возв " + контейнер + "]");

                    ввод.Add("взя возв " + контейнер);
                }
            }
            else if (sx == "а")
            {
                вывод.Add("[возд]");

                ввод.Add("возд");
            }
            else if (sx == "тест")
            {
                вывод.Add("[тест]");

                ввод.Add("эмо : Тест связи.");

                // Records when the test emote was sent. The receive handler computes the ping from
                // this when the echo comes back and then resets it to zero.
                предыдущееВремя = Environment.TickCount;
            }
            else if (sx == "рма")
            {
                s1 = "кол раск.маг " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "сво")
            {
                s1 = "кол сло.воз " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "уси")
            {
                s1 = "кол усил " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "лутда")
            {
                // The autoloot switch is saved as "1" or "0", which matches the first-character
                // test in the constructor.
                вывод.Add("[лутда]");

                автолут = true;

                WritePrivateProfileString(секция, "Автолут", "1", iniФайл);
            }
            else if (sx == "читда")
            {
                вывод.Add("#Авточитинг включен.");

                // The читинг switch is not saved, so it starts false at every launch.
                читинг = true;
            }
            else if (sx == "читнет")
            {
                вывод.Add("#Авточитинг выключен.");

                читинг = false;
            }
            else if (sx == "лутнет")
            {
                вывод.Add("[лутнет]");

                автолут = false;

                WritePrivateProfileString(секция, "Автолут", "0", iniФайл);
            }
            else if (sx.Length == 2 && (sx[0] == 'м' || sx[0] == 'М') && Char.IsDigit(sx[1]))
            {
                вывод.Add("[" + sx + "]");

                i1 = sx[1] - '0';

                if (i1 >= маршруты.Count)
                {
                    вывод.Add("#Нет такого маршрута.");
                }
                else
                {
                    маршрут = Маршрут.Загрузить(маршруты[i1]);
                }
            }
            else if (sx == "инфо")
            {
                // Compression statistics from the connection. The ratio is unpacked bytes divided
                // by compressed bytes. Float division does not throw, so a zero compressed size
                // prints infinity or NaN.
                вывод.Add("[инфо]");

                if (соединение.ВерсияMccp != 0)
                {
                    вывод.Add("#Версия MCCP: " + соединение.ВерсияMccp + ".");
                }
                else
                {
                    вывод.Add("#Сжатие отсутствует.");
                }

                if (соединение.ВерсияMccp != 0)
                {
                    вывод.Add("#Размер несжатых данных: " + соединение.РазмерНесжатыхДанных + " байт.");
                    вывод.Add("#Размер сжатых данных: " + соединение.РазмерСжатыхДанных + " байт.");
                    вывод.Add("#Размер распакованных данных: " + соединение.РазмерРаспакованныхДанных + " байт.");

                    float v;

                    v = (float) соединение.РазмерРаспакованныхДанных / (float) соединение.РазмерСжатыхДанных;
                    вывод.Add("#Коэффициент сжатия: " + v.ToString("F2") + ".");
                }

                вывод.Add("#Размер полученных данных: " + соединение.РазмерПолученныхДанных + " байт.");
                вывод.Add("#Размер отправленных данных: " + соединение.РазмерОтправленныхДанных + " байт.");
                вывод.Add("#Размер переданных данных: " + соединение.РазмерПереданныхДанных + " байт.");
            }
            else if (sx == "йй")
            {
                s1 = "кол вол.сн " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "цц")
            {
                s1 = "кол уда.эл " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "уу")
            {
                s1 = "кол расп.душ " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "кк")
            {
                s1 = "кол рад.луч " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "фф")
            {
                s1 = "кол ослеп " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else if (sx == "ыы")
            {
                s1 = "кол усыпл " + s1;

                вывод.Add("[" + s1.Trim() + "]");

                ввод.Add(s1);
            }
            else
            {
                вывод.Add("[" + s + "]");

                ввод.Add(s);
            }
        }

        // The log is written before the screen is updated, and all commands are sent in one call
        // after the echo.
        if (вывод.Count > 0)
        {
            журнал.Записать(вывод.ToArray());

            элементВывода.Добавить(вывод.ToArray());
        }

        if (ввод.Count > 0)
        {
            соединение.Отправить(ввод.ToArray());
        }
    }

    /// <summary>
    /// Handles a batch of received lines. Each line first gets spell-name substitution and is
    /// checked for chat copies and corpse looting. Then either capture mode writes it to the item
    /// file, or the first matching trigger in a long else-if chain runs. Every branch still adds
    /// the line itself to вывод, so nothing is hidden. After the batch, one put-away for corpse
    /// loot may be added, and echo and replies go out just as they do for typed input.
    /// </summary>
    virtual public void ОбработатьПолученныйТекст(params Строка[] строки)
    {
        List<Строка> вывод;
        List<string> ввод;

        вывод = new List<Строка>();
        ввод = new List<string>();

        bool надоВзятьТруп = false;

        foreach (Строка х in строки)
        {
            Строка s = х;

            // Replacements run in array order. A longer name must come before any shorter name it
            // starts with. Example: "Invisibilis Totum" becomes "массовая невидимость" only
            // because it comes before "Invisibilis"; in the other order the result would be
            // "невидимость Totum".
            for (int i = 0; i < замены.Length; i += 2)
            {
                s = s.Заменить(замены[i], замены[i + 1]);
            }

            // s1 is the plain text used for matching, while s keeps the per-character data (such
            // as Цвет) used for display and the room-title checks.
            string s1 = s.ToString();
            string s2;

            // The chat checks are independent ifs, not else-ifs. A line that matches several
            // phrases is added to the lower pane once per match, and it still goes through the
            // chain below.
            if (s1.StartsWith("[ОФФТОПИК]"))
            {
                элементВывода2.Добавить(s);
            }

            if (s1.StartsWith("Новичок:"))
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" сказал") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" (новички)") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" заявил") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" крикнул") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" заорал") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" поторговал") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" воззвал") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" пpошептал") != -1)
            {
                элементВывода2.Добавить(s);
            }

            if (s1.IndexOf(" поздравил") != -1)
            {
                элементВывода2.Добавить(s);
            }

            Match m;

            // A line "Вы взяли ... из трупа" that does not mention coins, while a container is
            // set, only sets a flag. The put-away runs once after the batch, so several looted
            // items lead to one put-away.
            m = Regex.Match(s1, @"^Вы взяли .* из трупа", RegexOptions.Compiled);

            if
            (
                m.Success &&
                s1.IndexOf("монет") == -1 &&
                контейнер != ""
            )
            {
                надоВзятьТруп = true;
            }

            // In capture mode each line is written to the item file and shown, and the trigger
            // chain is skipped. The first empty line writes the capture date, closes the file and
            // leaves capture mode.
            if (познаваемыйПредмет != null)
            {
                if (s1 == "")
                {
                    познаваемыйПредмет.WriteLine("Дата познания: " + DateTime.Now.ToString("dd.MM.yyyy"));
                    познаваемыйПредмет.Close();
                    познаваемыйПредмет = null;
                    вывод.Add(new Строка("#Характеристики предмета сохранены."));
                    вывод.Add(s);
                }
                else
                {
                    вывод.Add(s);
                    познаваемыйПредмет.WriteLine(s1);
                }
            }
            else
            {
                // A line "Вещь '<name>', Тип ..." starts a capture. The folder is relative to the
                // current working directory, an existing file with the same name is overwritten,
                // and the text is written in Windows-1251.
                m = Regex.Match(s1, @"^Вещь '(.+)', Тип ", RegexOptions.Compiled);

                if (m.Success)
                {
                    if (!Directory.Exists("Характеристики"))
                    {
                        Directory.CreateDirectory("Характеристики");
                    }
                    познаваемыйПредмет = new StreamWriter("Характеристики/" + ИмяФайлаПредмета(m.Groups[1].Value) + ".txt", false, Encoding.GetEncoding(1251));
                    познаваемыйПредмет.WriteLine(s1);
                    вывод.Add(s);
                }
                else if (s1.StartsWith("Please, select your encoding"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[4]"));
                    ввод.Add("4");
                }
                else if
                (
                    s1.IndexOf("сказал группе: \"соо\"") != -1 ||
                    s1.IndexOf("сказала группе: \"соо\"") != -1
                )
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[соо]"));
                    ввод.Add("соо");
                }
                else if (s1.IndexOf("Тест связи") != -1 && предыдущееВремя != 0)
                {
                    int пинг;

                    пинг = Environment.TickCount - предыдущееВремя;
                    предыдущееВремя = 0;
                    вывод.Add(s);
                    вывод.Add(new Строка("#Пинг = " + пинг + " мс."));
                    ввод.Add("эмо : Пинг = " + пинг + " мс.");
                }
                else if (s1.StartsWith("Вы вновь обрели тело, но оно кем-то уже"))
                {
                    // On this message the client sends a compression-mode command followed by a
                    // fixed gossip line.
                    вывод.Add(s);
                    вывод.Add(new Строка("[реж сжат]"));
                    вывод.Add(new Строка("[г Провайдер нехороший человек. Редиска.]"));
                    ввод.Add("реж сжат");
                    ввод.Add("г Провайдер нехороший человек. Редиска.");
                }
                else if (s1.StartsWith("Вы получили драгоценный опыт") && автолут)
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[взя все все.труп]"));
                    ввод.Add("взя все все.труп");
                }
                else if (s1 == "Проход в заборе" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("шахты-звгд");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Западные ворота" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("звгд-шахты");
                    маршруты.Add("звгд-берлога");
                    маршруты.Add("звгд-цирк");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Вход Лабиринт смерти" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("лабиринт-трактир");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Проход в берлогу" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("берлога-звгд");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "У входа" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("башня-трактир");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Высокий шатер" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("цирк-звгд");
                    маршруты.Add("цирк-трактир");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "В воротах Гамайры" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("свгм-орки");
                    маршруты.Add("свгм-камень");
                    маршруты.Add("ювгм-волки");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Перед воротами" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("орки-свгм");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "У пешеры" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("волки-ювгм");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "У входа на постоялый двор" && s[0].Цвет == 14)
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("трактир-лабиринт");
                    маршруты.Add("трактир-цирк");
                    маршруты.Add("трактир-башня");
                    маршруты.Add("трактир-камень");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Большой дорожный камень стоит на обочине.")
                {
                    вывод.Add(s);

                    маршруты.Clear();

                    маршруты.Add("камень-трактир");
                    маршруты.Add("камень-свгм");

                    for (int i = 0; i < маршруты.Count; i++)
                    {
                        вывод.Add(new Строка("#М" + i + ": " + маршруты[i]));
                    }
                }
                else if (s1 == "Стоянка караванов")
                {
                    вывод.Add(s);
                    // Arriving at the caravan stop clears the macros. The NPC lines below then
                    // build them up again.
                    быстрыеТриггеры.Clear();
                }
                else if (s1.StartsWith("Охранник повернулся к Вам и сообщил"))
                {
                    вывод.Add(s);
                    быстрыеТриггеры.Clear();
                    // The guard's message replaces all macros with a single exit command on
                    // Ctrl+0.
                    быстрыеТриггеры.Add("вылезти");

                    for (int i = 0; i < быстрыеТриггеры.Count; i++)
                    {
                        вывод.Add(new Строка("#Ctrl+" + i + ": " + быстрыеТриггеры[i]));
                    }
                }
                else if (s1 == "Хитрый караванщик стоит у каравана.")
                {
                    вывод.Add(s);
                    // Appends without clearing and announces the index of the new macro, Count −
                    // 1.
                    быстрыеТриггеры.Add(@"г куда+г сколько");
                    вывод.Add(new Строка("#Ctrl+" + (быстрыеТриггеры.Count - 1) + ": " + быстрыеТриггеры[быстрыеТриггеры.Count - 1]));
                }
                else if ((m = Regex.Match(s1, @"^Хитрый караванщик сказал: ""Всего (.*) мон.*""", RegexOptions.Compiled)).Success)
                {
                    вывод.Add(s);
                    // The amount captured from the price line goes into a pay command. Example:
                    // "Всего 30 монет" adds "дат 30 монет хитры".
                    быстрыеТриггеры.Add(m.Result(@"дат $1 монет хитры"));
                    вывод.Add(new Строка("#Ctrl+" + (быстрыеТриггеры.Count - 1) + ": " + быстрыеТриггеры[быстрыеТриггеры.Count - 1]));
                }
                else if (s1.StartsWith("Гранитный фонтан со статуей рыбки поставлен посреди площади."))
                {
                    вывод.Add(s);
                    быстрыеТриггеры.Clear();

                    string sx;

                    // Builds one Ctrl+0 macro: drink from the fountain twice, then if a vessel is
                    // set, take it from the container (when one is set), empty it, refill it at
                    // the fountain and put it back. Example with "фляга" and "мешок": "пит
                    // фонт+пит фонт+взя фляга мешок+выли фляга+напол фляга фонт+поло фляга мешок".
                    sx = "пит фонт+пит фонт";

                    if (контейнер != "" && сосуд != "")
                    {
                        sx += "+взя " + сосуд + " " + контейнер;
                    }

                    if (сосуд != "")
                    {
                        sx += "+выли " + сосуд + "+напол " + сосуд + " фонт";
                    }

                    if (контейнер != "" && сосуд != "")
                    {
                        sx += "+поло " + сосуд + " " + контейнер;
                    }

                    быстрыеТриггеры.Add(sx);

                    for (int i = 0; i < быстрыеТриггеры.Count; i++)
                    {
                        вывод.Add(new Строка("#Ctrl+" + i + ": " + быстрыеТриггеры[i]));
                    }
                }
                else if (s1.StartsWith("Вы почувствовали, что Вас больше ничто не защищает."))
                {
                    вывод.Add(s);

                    // When a protective effect wears off, the lines below send a fixed group
                    // message asking for it again.
                    s2 = "гг Даруйте мне ЗАЩИТУ от врага моего!";
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Кокон из огня распался."))
                {
                    вывод.Add(s);

                    s2 = "гг ЩИТ ОГНЯ пропал!";
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Вы больше не чувствуете себя столь праведно!"))
                {
                    вывод.Add(s);

                    s2 = "гг ОСВЯТИТЕ меня, ибо я согрешил...";
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Вы чувствуете себя менее праведным."))
                {
                    вывод.Add(s);

                    s2 = "гг БЛАГОСЛАВИТЕ меня на великие свершения!";
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if ((m = Regex.Match(s1, @"^\*\*\*\*\*\* Вы достигли совершенства в области ""(.+)"" на нынешнем этапе своих возможностей!", RegexOptions.Compiled)).Success)
                {
                    // $1 copies the skill name from the server line into the emote.
                    s2 = m.Result(@"эмо достиг потолка в области ""$1"".");
                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if ((m = Regex.Match(s1, @"^\*\*\*\*\*\*\* Ваши познания в области ""(.+)"" немного улучшились", RegexOptions.Compiled)).Success)
                {
                    s2 = m.Result(@"эмо : просвет ""$1"".");
                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if ((m = Regex.Match(s1, @"^Вам стоит посетить гильдию и немного попрактиковаться в области ""(.+)""", RegexOptions.Compiled)).Success)
                {
                    s2 = m.Result(@"эмо : гильда ""$1"".");
                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if ((m = Regex.Match(s1, @"выпал.? у Вас из рук", RegexOptions.Compiled)).Success)
                {
                    вывод.Add(s);

                    // When something drops from the hands, a pick-up command is sent for each
                    // weapon that is set.
                    s1 = "взя " + прайм;
                    s2 = "взя " + офф;
                    string s3 = "взя " + двуруч;

                    if (прайм != "")
                    {
                        вывод.Add(new Строка("[" + s1 + "]"));
                        ввод.Add(s1);
                    }

                    if (офф != "")
                    {
                        вывод.Add(new Строка("[" + s2 + "]"));
                        ввод.Add(s2);
                    }

                    if (двуруч != "")
                    {
                        вывод.Add(new Строка("[" + s3 + "]"));
                        ввод.Add(s3);
                    }
                }
                else if (s1 == "Ваша сломанная правая рука зажила в мгновенье ока.")
                {
                    string s4;
                    string s5;

                    // When the right arm heals, the main weapon and the two-handed weapon are
                    // equipped again, each only if set.
                    s4 = "воор " + прайм;
                    s5 = "двур " + двуруч;

                    вывод.Add(s);

                    if (прайм != "")
                    {
                        вывод.Add(new Строка("[" + s4 + "]"));
                        ввод.Add(s4);
                    }

                    if (двуруч != "")
                    {
                        вывод.Add(new Строка("[" + s5 + "]"));
                        ввод.Add(s5);
                    }
                }
                else if (s1 == "Ваша сломанная левая рука зажила в мгновенье ока.")
                {
                    string s4;
                    string s5;

                    s4 = "держ " + офф;
                    s5 = "двур " + двуруч;

                    вывод.Add(s);

                    if (офф != "")
                    {
                        вывод.Add(new Строка("[" + s4 + "]"));
                        ввод.Add(s4);
                    }

                    if (двуруч != "")
                    {
                        вывод.Add(new Строка("[" + s5 + "]"));
                        ввод.Add(s5);
                    }
                }
                else if ((m = Regex.Match(s1, @"ловко выбил.? .+ из Ваших рук", RegexOptions.Compiled)).Success || s1 == "От страха у Вас все валится из рук!")
                {
                    string s4;
                    string s5;
                    string s6;
                    string s7;
                    string s8;
                    string s9;

                    // Disarm or fear: pick up every set item first, then equip them, so all of
                    // them are in the inventory before any equip command.
                    s4 = "взя " + прайм;
                    s5 = "воор " + прайм;
                    s6 = "взя " + офф;
                    s7 = "держ " + офф;
                    s8 = "взя " + двуруч;
                    s9 = "двур " + двуруч;

                    вывод.Add(s);

                    if (прайм != "")
                    {
                        вывод.Add(new Строка("[" + s4 + "]"));
                        ввод.Add(s4);
                    }

                    if (офф != "")
                    {
                        вывод.Add(new Строка("[" + s6 + "]"));
                        ввод.Add(s6);
                    }

                    if (двуруч != "")
                    {
                        вывод.Add(new Строка("[" + s8 + "]"));
                        ввод.Add(s8);
                    }

                    if (прайм != "")
                    {
                        вывод.Add(new Строка("[" + s5 + "]"));
                        ввод.Add(s5);
                    }

                    if (офф != "")
                    {
                        вывод.Add(new Строка("[" + s7 + "]"));
                        ввод.Add(s7);
                    }

                    if (двуруч != "")
                    {
                        вывод.Add(new Строка("[" + s9 + "]"));
                        ввод.Add(s9);
                    }
                }
                else if (s1.StartsWith("****** Вы получили уровень!"))
                {
                    s2 = "эмо получил уровень!";

                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Вам показалось, что Вы стали слабее."))
                {
                    вывод.Add(s);

                    s2 = "гг СИЛУ придайте мышцам моим, чтобы мог я покарать злодея!";
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if
                (
                    s1.StartsWith("Этот сундук выглядит достаточно прочным.") ||
                    s1.StartsWith("Ветхий сундук вот-вот развалится.") ||
                    s1.StartsWith("Грубосколоченный сундук стоит тут.") ||
                    s1.StartsWith("Кто-то сломал на этом сундуке замок.") ||
                    s1.StartsWith("Сундук окованный прочными булатными полосами стоит тут.") ||
                    s1.StartsWith("Приоткрытый сундук выглядит разграбленным до Вас.") ||
                    s1.StartsWith("Окованный железом сундук стоит тут.") ||
                    s1.StartsWith("Сундук из мифрила прочно заперт.") ||
                    s1.StartsWith("Замок этого сундука внушает уважения своим размером.")
                )
                {
                    вывод.Add(s);

                    // Any of the listed chest descriptions makes the client open the chest and
                    // take everything from it.
                    s1 = "отк сунд";
                    s2 = "взя все сунд";

                    вывод.Add(new Строка("[" + s1 + "]"));
                    вывод.Add(new Строка("[" + s2 + "]"));

                    ввод.Add(s1);
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Коричневокрылый сокол бесшумно пронесся"))
                {
                    вывод.Add(s);

                    s2 = "эмо пристрелил сокола.";

                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Вам лучше встать") || s1.StartsWith("В страхе Вы оступились и упали!"))
                {
                    s2 = "вст";

                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("*** НАЖМИТЕ ENTER"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[]"));
                    // An empty command answers the press-Enter prompt.
                    ввод.Add("");
                }
                else if (s1.StartsWith("Вас закрутило, завертело, у Вас на мгновение"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[дат все.предс гадал]"));
                    ввод.Add("дат все.предс гадал");
                }
                else if (s1.StartsWith("Старая гадалка дала Вам 50 золотых"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[подели 50]"));
                    ввод.Add("подели 50");
                }
                else if (s1.StartsWith("Старый сторож дал Вам 100 золотых"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[подели 100]"));
                    ввод.Add("подели 100");
                }
                else if ((m = Regex.Match(s1, @"^Вы насчитали (.+) моне", RegexOptions.Compiled)).Success)
                {
                    // The counted coin amount is passed on to the split command.
                    s2 = m.Result("подел $1");

                    вывод.Add(s);
                    вывод.Add(new Строка("[" + s2 + "]"));
                    ввод.Add(s2);
                }
                else if (s1.StartsWith("Вы повернулись на другой бок"))
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[просн]"));
                    ввод.Add("просн");
                }
                else if ((m = Regex.Match(s1, @"мон.+ лежит здесь", RegexOptions.Compiled)).Success)
                {
                    вывод.Add(s);
                    вывод.Add(new Строка("[взят монет]"));
                    ввод.Add("взят монет");
                }
                else if (s1.StartsWith("Вы направили свой путь") && пропуститьПеремещения > 0)
                {
                    // This branch must come before the direction branches. A confirmation for a
                    // move sent from the route uses up one skip and is not recorded. Example: End
                    // sends one step and the counter becomes 1; the server's "на север" lowers it
                    // to 0 and leaves the route as it was.
                    пропуститьПеремещения--;

                    вывод.Add(s);
                }
                else if (s1 == "Вы направили свой путь на север.")
                {
                    // A confirmed manual move adds that direction to the current route.
                    маршрут.Идти(Направление.Север);

                    вывод.Add(s);
                }
                else if (s1 == "Вы направили свой путь на юг.")
                {
                    маршрут.Идти(Направление.Юг);

                    вывод.Add(s);
                }
                else if (s1 == "Вы направили свой путь на запад.")
                {
                    маршрут.Идти(Направление.Запад);

                    вывод.Add(s);
                }
                else if (s1 == "Вы направили свой путь на восток.")
                {
                    маршрут.Идти(Направление.Восток);

                    вывод.Add(s);
                }
                else if (s1 == "Вы направили свой путь наверх.")
                {
                    маршрут.Идти(Направление.Верх);

                    вывод.Add(s);
                }
                else if (s1.IndexOf("взяли зуб вожака (x 6)") != -1 || s1.IndexOf("взяли зуб вожака (x 7)") != -1 || s1.IndexOf("взяли зуб вожака (x 8)") != -1 || s1.IndexOf("взяли зуб вожака (x 9)") != -1)
                {
                    вывод.Add(s);
                    // A tooth count of 6 to 9 sets a flag that the next trigger uses.
                    надоБроситьЗубы = true;
                }
                else if (s1.IndexOf("Молодой крестьянин бросил голову вожака") != -1 && читинг)
                {
                    вывод.Add(s);
                    // Runs only while читинг is on. It takes everything; if teeth were flagged, it
                    // steps south, drops them and comes back; it always ends by handing everything
                    // to крест.
                    ввод.Add("взя все");

                    if (надоБроситьЗубы)
                    {
                        ввод.Add("юг");
                        ввод.Add("брос все.зуб");
                        ввод.Add("север");
                        надоБроситьЗубы = false;
                    }

                    ввод.Add("дат все крест");
                }
                else if (s1 == "Вы направили свой путь вниз.")
                {
                    маршрут.Идти(Направление.Низ);

                    вывод.Add(s);
                }
                else
                {
                    вывод.Add(s);
                }
            }
        }

        // One put-away per batch: everything goes into the container, then the "возв" item is
        // taken back out.
        if (надоВзятьТруп && контейнер != "")
        {
            вывод.Add(new Строка("[поло все " + контейнер + "]"));
            вывод.Add(new Строка("[взя возв " + контейнер + "]"));
            ввод.Add("поло все " + контейнер);
            ввод.Add("взя возв " + контейнер);
        }

        if (вывод.Count > 0)
        {
            журнал.Записать(вывод.ToArray());

            элементВывода.Добавить(вывод.ToArray());
        }

        if (ввод.Count > 0)
        {
            соединение.Отправить(ввод.ToArray());
        }
    }

    /// <summary>
    /// Each check requires an exact modifier combination, so Shift+Home and plain Home are
    /// different bindings. The first match acts and returns true to swallow the key. With no match
    /// the method returns false and the key reaches the focused control. Most bindings go through
    /// ОбработатьВведенныйТекст, so aliases such as "р" still expand.
    /// </summary>
    virtual public bool ОбработатьНажатиеКлавиши(Клавиша клавиша, bool ctrl, bool alt, bool shift)
    {
        if (ctrl && !alt && !shift && клавиша == Клавиша.K)
        {
            // A time mark is written to the log before each connect.
            журнал.ЗаписатьВремя();

            // Ctrl+K connects to port 4000 on the local machine. The last two arguments are null
            // and 0 here.
            соединение.Установить("localhost", 4000, null, 0);

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.OpenBrack)
        {
            журнал.ЗаписатьВремя();

            // Ctrl+[ connects to the fixed remote host on the same port.
            соединение.Установить("hiervard.ru", 4000, null, 0);

            return true;
        }

        // Tab sends "сбросить", which is not an alias, so it goes out as typed.
        if (!ctrl && !alt && !shift && клавиша == Клавиша.Tab)
        {
            ОбработатьВведенныйТекст("сбросить");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.F1)
        {
            ОбработатьВведенныйТекст("пом");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Escape)
        {
            ОбработатьВведенныйТекст("р");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.F2)
        {
            ОбработатьВведенныйТекст("отст");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.J)
        {
            соединение.Разорвать();

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.PageUp)
        {
            // PageUp and PageDown scroll the main pane by ten in either direction.
            элементВывода.Прокрутить(-10);

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.PageDown)
        {
            элементВывода.Прокрутить(10);

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num8)
        {
            // The one-letter move plus any extra commands are split on '+' into separate commands.
            // With no extras, only the move is sent.
            ОбработатьВведенныйТекст(("n" + приДвижении).Split('+'));

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num2)
        {
            ОбработатьВведенныйТекст(("s" + приДвижении).Split('+'));

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num4)
        {
            ОбработатьВведенныйТекст(("w" + приДвижении).Split('+'));

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num6)
        {
            ОбработатьВведенныйТекст(("e" + приДвижении).Split('+'));

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num0)
        {
            ОбработатьВведенныйТекст("взя все все.труп");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.NumDiv)
        {
            // Numpad divide sends the spam macro split on '+', or nothing if none is set. The key
            // is swallowed either way.
            if (спам != "")
            {
                ОбработатьВведенныйТекст(спам.Split('+'));
            }

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num9)
        {
            ОбработатьВведенныйТекст(("u" + приДвижении).Split('+'));

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num3)
        {
            ОбработатьВведенныйТекст(("d" + приДвижении).Split('+'));

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num8)
        {
            // Ctrl+numpad sends a group message naming the tank and a direction letter, and does
            // not move the player.
            ОбработатьВведенныйТекст("гг " + танк + " -> N");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num2)
        {
            ОбработатьВведенныйТекст("гг " + танк + " -> S");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num4)
        {
            ОбработатьВведенныйТекст("гг " + танк + " -> W");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num6)
        {
            ОбработатьВведенныйТекст("гг " + танк + " -> E");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num9)
        {
            ОбработатьВведенныйТекст("гг " + танк + " -> U");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.Num3)
        {
            ОбработатьВведенныйТекст("гг " + танк + " -> D");

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D0)
        {
            // Ctrl+<n> runs macro n when the list has more than n entries; otherwise it prints a
            // notice straight to the main pane, bypassing the log.
            if (быстрыеТриггеры.Count < 1)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[0].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D1)
        {
            if (быстрыеТриггеры.Count < 2)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[1].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D2)
        {
            if (быстрыеТриггеры.Count < 3)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[2].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D3)
        {
            if (быстрыеТриггеры.Count < 4)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[3].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D4)
        {
            if (быстрыеТриггеры.Count < 5)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[4].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D5)
        {
            if (быстрыеТриггеры.Count < 6)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[5].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D6)
        {
            if (быстрыеТриггеры.Count < 7)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[6].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D7)
        {
            if (быстрыеТриггеры.Count < 8)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[7].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D8)
        {
            if (быстрыеТриггеры.Count < 9)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[8].Split('+'));
            }

            return true;
        }

        if (ctrl && !alt && !shift && клавиша == Клавиша.D9)
        {
            if (быстрыеТриггеры.Count < 10)
            {
                элементВывода.Добавить("#В этом месте триггер с таким номером не определен.");
            }
            else
            {
                ОбработатьВведенныйТекст(быстрыеТриггеры[9].Split('+'));
            }

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num7)
        {
            ОбработатьВведенныйТекст("см");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num5)
        {
            ОбработатьВведенныйТекст("огл");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.NumAdd)
        {
            ОбработатьВведенныйТекст("вст");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.NumSub)
        {
            ОбработатьВведенныйТекст("отд");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Num1)
        {
            ОбработатьВведенныйТекст("вых");

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.Home)
        {
            string s;

            // Home takes one step back along the route. A non-empty step adds one to the skip
            // counter before sending, so its confirmation is not recorded into the route again.
            s = маршрут.ИдтиНазад();

            if (s != "")
            {
                пропуститьПеремещения++;

                ОбработатьВведенныйТекст(s);
            }

            return true;
        }

        if (!ctrl && !alt && !shift && клавиша == Клавиша.End)
        {
            string s;

            s = маршрут.ИдтиВперед();

            if (s != "")
            {
                пропуститьПеремещения++;

                ОбработатьВведенныйТекст(s);
            }

            return true;
        }

        if (!ctrl && !alt && shift && клавиша == Клавиша.Home)
        {
            string[] sy;

            // Shift+Home and Shift+End send a whole run of steps. The skip counter is raised by
            // one per step sent, to match one confirmation line per move.
            sy = маршрут.БежатьНазад();

            if (sy.Length > 0)
            {
                пропуститьПеремещения += sy.Length;

                ОбработатьВведенныйТекст(sy);
            }

            return true;
        }

        if (!ctrl && !alt && shift && клавиша == Клавиша.End)
        {
            string[] sy;

            sy = маршрут.БежатьВперед();

            if (sy.Length > 0)
            {
                пропуститьПеремещения += sy.Length;

                ОбработатьВведенныйТекст(sy);
            }

            return true;
        }

        // An unbound key goes on to the focused control.
        return false;
    }

    /// <summary>
    /// Replaces every character Windows does not allow in a file name with '_'. Example: "меч/щит"
    /// becomes "меч_щит".
    /// </summary>
    private static string ИмяФайлаПредмета(string имя)
    {
        foreach (char c in Path.GetInvalidFileNameChars())
        {
            имя = имя.Replace(c, '_');
        }

        return имя;
    }

    /// <summary>
    /// Set when a line reports 6 to 9 teeth taken. The peasant trigger clears it after dropping
    /// them.
    /// </summary>
    bool надоБроситьЗубы = false;
    /// <summary>
    /// Turned on by "читда" and off by "читнет". It is not saved.
    /// </summary>
    bool читинг = false;

    /// <summary>
    /// Flat list of pairs, Latin name then Russian replacement, read two at a time, so it must have
    /// an even number of entries. A name that starts with a shorter listed name must come before
    /// it.
    /// </summary>
    string[] замены =
    {
        "Benedicere", "благословение",
        "Caecitas", "ослепление",
        "Decompositio Spiritusus", "распад души",
        "Ictus Elementorum", "удар элементов",
        "Inserticulum Magicus", "волшебный снаряд",
        "Invisibilis Totum", "массовая невидимость",
        "Invisibilis", "невидимость",
        "Invisum Videre", "видеть невидимое",
        "Magiam Submovere", "раскол магии",
        "Magiam Videre", "видеть магию",
        "Gregaria Protectio", "гзащита",
        "Contra Malum Protectio", "защита от зла",
        "Protectio", "защита",
        "Tenebricosus Consuetudinis", "темная сила",
        "Visis Auctio", "усиление",
        "Vises Exsugere", "выпить силы",
        "Somni Exsugere", "выпить сны",
        "Exsecratio Radicum", "проклятие корней",
        "Cultri Herbae", "травяные ножи",
        "Narcosis", "усыпление",
        "Inclinatio Videre", "видеть наклонности",
        "Sanctus", "святость",
        "Lampas", "сияние",
        "Scutum Flammeus", "щит огня",
        "Instauratio", "восстановление сил",
        "Radius Iridescentis", "радужный луч",
        "Investigatio Parva", "малый поиск",
        "Magicus Saggitus", "магические стрелы",
        "Nutrimentum Creare", "создать пищу",
        "Venenum Videre", "видеть яд",
        "Vulnuses Levia Sanare", "исцелить легкие раны",
        "Exanimo Dominare", "повелевать нежитью",
        "Oculus", "светоч",
        "Aqua Creare", "создать воду",
        "In Sublustris Nox Videre", "сумеречное зрение",
        "Silentium", "безмолвие",
        "Videre Omnia", "видеть все",
        "Explosio", "вспышка",
        "Artifactum Inserere", "зарядить артефакт",
        "Venenum Armis Struere", "зачаровать оружие",
        "Visem Haurire", "зачерпнуть силу",
        "Ascensio Totum", "массовая левитация",
        "Ascensio", "левитация",
        "Venenum Auferre", "нейтрализовать яд",
        "Mortuum Vitae Reddere", "поднять нежить",
        "Creperum Submovere", "развеять тьму",
        "Creperum", "тьма",
        "Vitam Sentire", "чувствовать жизнь",
        "Duritia Aquatic", "водная твердь",
        "Golem Argillaceus", "земляной голем",
        "Vulnuses Sanare", "исцелить раны",
        "Glacialis Tactus", "ледяное касание",
        "Murus Praestigarus", "морок",
        "Palmae Flammae", "огненные руки",
        "Vastatio", "опустошение",
        "Inferum Submittere", "подчинить нежить",
        "Potentiae Naturae", "силы природы",
        "Terror", "страх",
        "Temprestatem Dominare", "управлять погодой",
        "Universum Sentire", "чувствовать мир",
        "Impulsus Afficens", "шокирующий удар",
        "Flagrum Aquaticum", "водный бич",
        "Tremor Terrae", "дрожь земли",
        "Geminum Creare", "дубликация",
        "Salus Silvarum", "здоровье лесов",
        "Globus Coeni", "ком грязи",
        "Venerare", "напитать ядом",
        "Flagrum Flammeum", "огненная плеть",
        "Capere", "очаровать",
        "Translocatio", "перемещение",
        "In Glaciem Concrescere", "путы льда",
        "Guttulae Iridescentes", "радужные брызги",
        "Verbum Redindi Gregarium", "гслова возврата",
        "Verbum Redindi", "слова возврата",
        "Inferum Creare", "сотворить нежить",
        "Inferum Abdicare", "упокоить нежить",
        "Ventus", "ураган",
        "Globus Ignisum", "шар молний",
        "Scutum Tenebrae", "щит Тьмы",
        "Scutum Gelidum", "щит воды",
        "Scutum Aeris", "щит воздуха",
        "Scutum Terrae", "щит земли",
        "Spiritus Aquaticus", "водный дух",
        "Spiritus Aeris", "воздушный дух",
        "Inhabitare", "вселиться",
        "Spiritus Terrenus", "земной дух",
        "Lapideus Grando", "каменный град",
        "Hasta Pulveris", "копье праха",
        "Spiritus Flammeus", "огненный дух",
        "Torpor", "оцепенение",
        "Cognitio", "познание",
        "Mansio", "привал",
        "Comprimere", "придержать",
        "Venenosus Pulvis", "ядовитая пыль",
        "Gelicidium", "гололед",
        "Refrigeratio", "заморозка",
        "Acidum Aspergo", "кислотные брызги",
        "Persona Mers", "лик Смерти",
        "Globus Flammeus", "огненный шар",
        "Radices Aplectere", "расплести корни",
        "Verba Gelida", "слова льда",
        "Sitis Sanguinis", "слово крови",
        "Horror", "ужас",
        "Pestis", "чума",
        "Antis Pruina", "алмазный снег",
        "Portae Universorum", "врата миров",
        "Minuta Flammea Obsecratio", "малое огненное",
        "Dracem Conclamare", "призвать дракона",
        "Pulvis Tempestas", "пылевая буря",
        "Exsecratio", "проклятие",
        "Vomicam Auferre", "снять проклятье",
        "Globus Impotentiae", "аура слабости",
        "Tenebras Sanare", "исцелить слепоту",
        "Surdum Sanare", "исцелить глухоту",
        "Fragio Sanare", "исцелить перелом",
        "Bonum Advertere", "обратить добро",
        "Cerebellum Solidum", "башня стальной воли",
        "Symbolum Salvatoris", "знак Спасителя",
        "Ira Tonitrusus", "гнев грома",
        "Sanatio", "лечение",
        "Sacra Vox Fides", "слово Веры",
        "Oblectamentum", "умиротворение",
        "Multa Deorum", "кара Богов",
        "Pax", "мир",
        "Signum Tacitum", "знак тишины",
        "Conclamare", "призвать",
        "Gratia Pulla", "черная благодать",
        "Warminus Videre", "тепловое зрение"
    };

    /// <summary>
    /// Windows Forms needs a single-threaded apartment on the UI thread.
    /// </summary>
    [STAThread]
    static void Main()
    {
        // Shows the window and runs the message loop, which also drives PreFilterMessage, until
        // the window closes.
        Application.Run(new Окно());
    }
}
