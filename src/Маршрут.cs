///////////////////////////////////////////////////////////////////
// Класс Маршрут

using System.IO;
using System.Text;
using System.Collections.Generic;

// Класс, отвечающий за хранениее информации о маршруте.
class Маршрут : List<Направление> 
{
	/// <summary>
	/// This is the index of the next step to walk forward, always from 0 to Длина. Steps before it
	/// have already been walked.
	/// </summary>
	int текущаяПозиция                      = 0;
	
	// Сохраняем слепок маршрута в файл. Имя файла (без расширения .txt) передается параметром.
	public void Сохранить(string название)
	{
		if (!Directory.Exists("Маршруты"))
		{
			Directory.CreateDirectory("Маршруты");
		}
		
		// The file is overwritten, and the whole route is one line of letters. For example, north,
		// north, east is saved as "nne".
		StreamWriter sw = new StreamWriter("Маршруты/" + название + ".txt", false, Encoding.ASCII);
		sw.WriteLine(ToString());
		sw.Close();
	}
	
	// Преобразует маршрут в строковое представление
	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		foreach(Направление мн in this)
		{
			sb.Append(мн.ToString());
		}
		return sb.ToString();
	}
	
	// Длина маршрута в элементах
	public int Длина
	{
		get { return this.Count; }
	}
	
	// Перевернуть и развернуть маршрут
	public Маршрут Реверсировать()
	{
		// Order is flipped and each step inverted: "nne" becomes "wss". The new route's position
		// starts at 0.
		Маршрут hr = new Маршрут();
		for(int n = Длина-1; n >= 0; n--)
		{
			hr.Add(this[n].Реверсировать());
		}
		return hr;
	}
	
  	// Загрузка
	public static Маршрут Загрузить(string название)
	{
		Маршрут hr = new Маршрут();
		StreamReader sr = null;
		
		// A missing or unopenable file yields an empty route instead of an exception.
		try { sr = new StreamReader("Маршруты/" + название + ".txt", Encoding.ASCII); }
		catch { return hr; }
		string str = sr.ReadLine();
		sr.Close();
		
		if (str == null)
			return hr;
		
		// Only the first line is read, and unknown characters are skipped.
		foreach(char с in str)
		{
			if (с == 'n')
				hr.Add(Направление.Север);
			else
			if (с == 's')
				hr.Add(Направление.Юг);
			else
			if (с == 'w')
				hr.Add(Направление.Запад);
			else
			if (с == 'e')
				hr.Add(Направление.Восток);
			else
			if (с == 'u')
				hr.Add(Направление.Верх);
			else
			if (с == 'd')
				hr.Add(Направление.Низ);
		}
		return hr;
	}

  	// Идти в "направлении" хранящегося маршрута. Возвращает направление, в которое хотим идти
	public string ИдтиВперед()
	{
		string s1;
		// At the end of the route this returns "", which БежатьВперед treats as its stop signal. A
		// Нет step also yields "".
		if (текущаяПозиция == Длина)
			return "";
		
		s1 = this[текущаяПозиция].ToString();
		текущаяПозиция++;

		return s1;
	}

  	// Идти в направлении, противоположном тому, в каком шествовал наш герой. Возвращает направление, в которое хотим идти
	public string ИдтиНазад()
	{
		if(текущаяПозиция == 0)
			return "";

		// The position is decremented first, so the step just walked is the one returned,
		// inverted.
		текущаяПозиция--;
		return this[текущаяПозиция].Реверсировать().ToString();
	}
	
	// Возвращает массив шагов, в которые надо двигаться персонажу, чтобы со своего текущего значения движения выйти в конец
	public string[] БежатьВперед()
	{
		string dir;
		List<string> hr = new List<string>();
		while(true)
		{
			dir = ИдтиВперед();
			if (dir == "") break;
			hr.Add(dir);
		}
		return hr.ToArray();
	}

	// Возвращает массив шагов, в которые надо двигаться персонажу, чтобы со своего текущего значения движения выйти в начало
	public string[] БежатьНазад()
	{
		string dir;
		List<string> hr = new List<string>();
		while(true)
		{
			dir = ИдтиНазад();
			if (dir == "") break;
			hr.Add(dir);
		}
		return hr.ToArray();		
	}

	// Перетирает существующий маршрут.
	public void Очистить()
	{
		this.Clear();
		// The position is reset with the list so that it never exceeds Длина.
		текущаяПозиция = 0;
	}
	
	// Дополнить маршрут указанным направлением
	public void Идти(Направление направление)
	{
		// Если мы в серединке, то удаляем весь возврат - оставляем только идти вперед.
		while(! (текущаяПозиция == Длина)) this.RemoveAt(Длина - 1);
		// Steps after the position are dropped before adding, so new walking replaces the
		// stepped-back tail. Afterwards the position equals Длина.
		текущаяПозиция++;
		this.Add(направление);
	}
}
