/*
 * Keeps an append-only text log with one file per local calendar day in the Журналы folder. The
 * constructor opens the file and writes a start banner, ЗаписатьВремя adds a connection banner,
 * and each Записать overload writes one line per argument.
 */
using System.IO;
using System.Text;
using System;

// Класс занимается ведением журнала.
class Журнал
{
	StreamWriter streamWriter              = null;
	
	public Журнал()
	{
		// The name holds only the date, so every run on the same day writes to the same file.
		string имяФайла                    = DateTime.Now.ToString("yyyy-MM-dd") + ".txt";
		Encoding кодировка                 = Encoding.GetEncoding(1251);
		if (!Directory.Exists("Журналы"))
		{
			Directory.CreateDirectory("Журналы");
		}
		// Append mode keeps earlier runs' entries. AutoFlush writes each line out at once, since
		// nothing in the class closes the writer.
		streamWriter                       = new StreamWriter("Журналы/" + имяФайла, true, кодировка);
		streamWriter.AutoFlush             = true;
		streamWriter.WriteLine            ("##############################################");
		streamWriter.WriteLine            ("###### Запуск клиента: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " ######");
		streamWriter.WriteLine            ("##############################################");
	}
	
	// Записать
	public void Записать(params string[] строки)
	{
		foreach(string строка in строки)
			streamWriter.WriteLine(строка);
	}
	
	// Записать
	public void Записать(params Строка[] строки)
	{
		// Each Строка is written as the text its ToString returns.
		foreach(Строка строка in строки)
			streamWriter.WriteLine(строка.ToString());
	}
	
	// Записать время подключения
	public void ЗаписатьВремя()
	{
		streamWriter.WriteLine            ("*******************************************");
		streamWriter.WriteLine            ("****** Подключение: " + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + " ******");
		streamWriter.WriteLine            ("*******************************************");
	}
}
